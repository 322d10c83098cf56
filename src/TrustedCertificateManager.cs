using System.Collections.Generic;
using SBWinCertStorage;

namespace LTDClient.Core
{
    public static class TrustedCertificateManager
    {
        /// <summary>
        /// The user's personal, intermediate and root stores, with the other people's, trusted
        /// people's and trusted publishers' stores when asked for.
        /// </summary>
        public static TElWinCertStorage GetCertStorage(bool includeAddressBook, bool includeTrustedPeople, bool includeTrustedPublisher)
        {
            var stores = new List<string> { "MY", "CA", "ROOT" };
            if (includeAddressBook)
            {
                stores.Add("ADDRESSBOOK");
            }
            if (includeTrustedPeople)
            {
                stores.Add("TRUSTEDPEOPLE");
            }
            if (includeTrustedPublisher)
            {
                stores.Add("TRUSTEDPUBLISHER");
            }
            return new TElWinCertStorage(stores.ToArray());
        }
    }
}
