using System.Security.Cryptography.X509Certificates;
using SBX509;
using LTDClient.Core.HSMService;

namespace LTDClient.Core.HSM
{
    /// <summary>
    /// A certificate whose key is kept in the HSM signing service.
    /// </summary>
    public class HSMCertificate : X509Certificate2
    {
        public enum CertStatus
        {
            ENABLED,
            DISABLED,
            BLOCKED
        }

        public enum EAuthMode
        {
            PIN,
            KEY602
        }

        public HSMCertificate(byte[] rawData) : base(rawData)
        {
        }

        public CertStatus Status { get; set; }

        public string LocalizedStatus => Status.ToString();

        public string Alias { get; set; }

        public EAuthMode AuthMode { get; set; }

        public string ProviderName { get; set; }
    }

    public static class HSMWebServiceEx
    {
        public static TElX509Certificate GetTElX509Certificate(PKCS11CertInfo2 info)
        {
            return new TElX509Certificate(new X509Certificate2(info.Certificate));
        }
    }
}

namespace LTDClient.Core.HSMService
{
    /// <summary>
    /// The HSM web service's record of a certificate.
    /// </summary>
    public class PKCS11CertInfo2
    {
        public byte[] Certificate { get; set; }
    }
}
