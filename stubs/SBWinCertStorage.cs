// Stand-in for SecureBlackbox's SBWinCertStorage unit (not served by any registry): the named
// system certificate stores of the current user, read through X509Store.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SBX509;

namespace SBWinCertStorage
{
    public class TElWinCertStorage
    {
        private static readonly Dictionary<string, StoreName> SystemStoreNames = new Dictionary<string, StoreName>(StringComparer.OrdinalIgnoreCase)
        {
            { "MY", StoreName.My },
            { "CA", StoreName.CertificateAuthority },
            { "ROOT", StoreName.Root },
            { "ADDRESSBOOK", StoreName.AddressBook },
            { "TRUSTEDPEOPLE", StoreName.TrustedPeople },
            { "TRUSTEDPUBLISHER", StoreName.TrustedPublisher }
        };

        private readonly List<TElX509Certificate> m_Certificates = new List<TElX509Certificate>();

        /// <summary>
        /// Loads the certificates of the named stores ("MY", "CA", "ROOT"...); each one's
        /// StorageName is the name of its store.
        /// </summary>
        public TElWinCertStorage(params string[] systemStores)
        {
            foreach (var name in systemStores)
            {
                using (var store = new X509Store(SystemStoreNames[name], StoreLocation.CurrentUser))
                {
                    try
                    {
                        store.Open(OpenFlags.ReadOnly);
                    }
                    catch (CryptographicException)
                    {
                        continue;
                    }
                    foreach (var certificate in store.Certificates)
                    {
                        m_Certificates.Add(new TElX509Certificate(certificate) { StorageName = name.ToUpperInvariant() });
                    }
                }
            }
        }

        public int Count => m_Certificates.Count;

        public TElX509Certificate this[int index] => m_Certificates[index];

        /// <summary>
        /// The certificate followed by its issuers found in this storage, up to a self-signed one.
        /// </summary>
        public TElX509CertificateChain BuildChain(TElX509Certificate certificate)
        {
            var chain = new TElX509CertificateChain();
            var current = certificate;
            while (current != null)
            {
                chain.Add(current);
                if (current.IsIssuedBy(current) || chain.Count > m_Certificates.Count)
                {
                    break;
                }
                current = m_Certificates.Find(c => current.IsIssuedBy(c));
            }
            return chain;
        }
    }
}
