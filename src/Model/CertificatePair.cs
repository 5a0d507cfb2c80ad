/*
 * Holds a portal public certificate and a tentacle private certificate together as one value, both
 * fixed at construction and then exposed read-only.
 */
using System.Security.Cryptography.X509Certificates;

namespace Octopus.Tools.Model
{
    public class CertificatePair
    {
        private readonly X509Certificate2 portalPublicCertificate;
        private readonly X509Certificate2 tentaclePrivateCertificate;

        /// <summary>
        /// No null checks are made, so either property may return null.
        /// </summary>
        public CertificatePair(X509Certificate2 portalPublicCertificate, X509Certificate2 tentaclePrivateCertificate)
        {
            this.portalPublicCertificate = portalPublicCertificate;
            this.tentaclePrivateCertificate = tentaclePrivateCertificate;
        }

        public X509Certificate2 PortalPublicCertificate
        {
            get { return portalPublicCertificate; }
        }

        public X509Certificate2 TentaclePrivateCertificate
        {
            get { return tentaclePrivateCertificate; }
        }
    }
}
