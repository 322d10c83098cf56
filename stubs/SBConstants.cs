// Stand-in for SecureBlackbox's SBConstants unit (not served by any registry): the OIDs used.
namespace SBConstants
{
    public static class __Global
    {
        public const string SB_CERT_OID_GIVEN_NAME = "2.5.4.42";
        public const string SB_CERT_OID_SURNAME = "2.5.4.4";
    }
}
