/*
 * Converts a certificate pair to one comma-joined text line and back. Encode base64-encodes each
 * certificate's export and joins them; Decode splits, base64-decodes and reloads each half.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Octopus.Tools.Model
{
    public class CertificatePairEncoder : ICertificatePairEncoder
    {
        public string Encode(CertificatePair pair)
        {
            string publicCertificateText = Convert.ToBase64String(pair.PortalPublicCertificate.Export(X509ContentType.Cert));
            // Pfx export carries the private key and is written without a password.
            string privateCertificateText = Convert.ToBase64String(pair.TentaclePrivateCertificate.Export(X509ContentType.Pfx));
            return publicCertificateText + "," + privateCertificateText;
        }

        public CertificatePair Decode(string data)
        {
            string[] parts = data.Split(',');
            // Base64 text never contains a comma, so Encode's output always splits into exactly
            // two parts.
            if (parts.Length != 2)
            {
                throw new FormatException("Invalid certificate pair format - expected two base64 encoded strings seperated by a comma");
            }
            var publicCertificateData = Convert.FromBase64String(parts[0]);
            var publicCertificate = new X509Certificate2(publicCertificateData);
            var privateKeyData = Convert.FromBase64String(parts[1]);
            // The null password matches Encode's password-less Pfx export; Exportable lets this
            // key be exported again later.
            var privateKey = new X509Certificate2(privateKeyData, (string)null, X509KeyStorageFlags.Exportable);
            return new CertificatePair(publicCertificate, privateKey);
        }
    }
}
