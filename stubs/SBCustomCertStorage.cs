// Stand-in for SecureBlackbox's SBCustomCertStorage unit (not served by any registry): a
// certificate storage kept in memory.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using SBX509;

namespace SBCustomCertStorage
{
    public class TElMemoryCertStorage
    {
        private readonly List<TElX509Certificate> m_Certificates = new List<TElX509Certificate>();

        /// <summary>
        /// Adds the certificate and returns its index; without copyPrivateKey a copy without the
        /// private key is kept.
        /// </summary>
        public int Add(TElX509Certificate certificate, bool copyPrivateKey)
        {
            m_Certificates.Add(copyPrivateKey
                ? certificate
                : new TElX509Certificate(new X509Certificate2(certificate.CertificateBinary)) { StorageName = certificate.StorageName });
            return m_Certificates.Count - 1;
        }

        public bool Contains(TElX509Certificate certificate)
        {
            return m_Certificates.Any(c => c.CertificateBinary.SequenceEqual(certificate.CertificateBinary));
        }

        public int Count => m_Certificates.Count;

        public TElX509Certificate get_Certificates(int index)
        {
            return m_Certificates[index];
        }
    }
}
