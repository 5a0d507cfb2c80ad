namespace Octopus.Tools.Model
{
    /// <summary>
    /// Holds the server's public certificate and the agent's certificate with its private key; both
    /// are stored as given, without null checks or copying.
    /// </summary>
    public class CertificatePair
    {
        private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 portalPublicCertificate;
        private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 tentaclePrivateCertificate;

        public CertificatePair(System.Security.Cryptography.X509Certificates.X509Certificate2 portalPublicCertificate, System.Security.Cryptography.X509Certificates.X509Certificate2 tentaclePrivateCertificate)
        {
            this.portalPublicCertificate = portalPublicCertificate;
            this.tentaclePrivateCertificate = tentaclePrivateCertificate;
        }

        /// <summary>
        /// Encode exports this one as a bare certificate, so any private key it carries is not
        /// written out.
        /// </summary>
        public System.Security.Cryptography.X509Certificates.X509Certificate2 PortalPublicCertificate
        {
            get { return portalPublicCertificate; }
        }

        /// <summary>
        /// Encode exports this one as PFX, so it must carry an exportable private key or the export
        /// fails.
        /// </summary>
        public System.Security.Cryptography.X509Certificates.X509Certificate2 TentaclePrivateCertificate
        {
            get { return tentaclePrivateCertificate; }
        }
    }
}
