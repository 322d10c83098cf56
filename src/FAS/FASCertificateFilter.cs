using System.Collections.Generic;
using LTDClient.Core.ClassExtensions;
using SBX509;

namespace LTDClient.Core.FAS.CertificateFilter
{
    /// <summary>
    /// The certificates assigned to the user: a certificate resolves when its id is one of them.
    /// </summary>
    public class FASCertificateFilter
    {
        public HashSet<string> AssignedCertificateIDs { get; } = new HashSet<string>();

        public bool Resolve(ref TElX509Certificate cert)
        {
            return AssignedCertificateIDs.Contains(cert.CreateCertificateID());
        }
    }
}
