using System;
using System.IO;
using Octopus.Tools.Model;
using Xunit;

namespace Octopus.Tools.Tests
{
    public class CertificatePairEncoderTests
    {
        // A test-only pair made with openssl: "public certificate (DER),PFX without a password", both base64.
        static readonly string Pair = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "certificate-pair.txt")).Trim();

        [Fact]
        public void DecodeReadsThePublicAndThePrivateCertificate()
        {
            var pair = new CertificatePairEncoder().Decode(Pair);

            Assert.False(pair.PortalPublicCertificate.HasPrivateKey);
            Assert.True(pair.TentaclePrivateCertificate.HasPrivateKey);
            Assert.Equal(pair.PortalPublicCertificate.Thumbprint, pair.TentaclePrivateCertificate.Thumbprint);
        }

        // Mono can't read back a PFX that it exported without a password, so no round trip here.
        [Fact]
        public void EncodeWritesTheTwoCertificatesSplitByOneComma()
        {
            var encoder = new CertificatePairEncoder();
            var pair = encoder.Decode(Pair);

            var parts = encoder.Encode(pair).Split(',');

            Assert.Equal(2, parts.Length);
            Assert.Equal(Pair.Split(',')[0], parts[0]);
            Assert.NotEmpty(Convert.FromBase64String(parts[1]));
        }

        [Fact]
        public void DecodeRejectsTextWithoutExactlyOneComma()
        {
            var encoder = new CertificatePairEncoder();

            Assert.Throws<FormatException>(() => encoder.Decode(Pair.Replace(",", "")));
            Assert.Throws<FormatException>(() => encoder.Decode(Pair + "," + Pair.Split(',')[0]));
        }
    }
}
