/*
 * Converts a CertificatePair to one string and back again.
 */
using System.Security.Cryptography.X509Certificates;

namespace Octopus.Tools.Model
{
    public interface ICertificatePairEncoder
    {
        string Encode(CertificatePair pair);
        CertificatePair Decode(string data);
    }
}
