/*
 * Extension methods that read facts from SBX509 certificates and from .NET X509Certificate2
 * objects. Qualified status comes from the qcStatements extension of the system certificate: its
 * raw bytes are turned into BitConverter's dash-separated hex text and searched for fixed
 * patterns. IsQualified, IsQcSign and IsQcSeal all derive from that one search. Provider name and
 * hardware location come from the private key's CSP container and are null when it cannot be read.
 * Each X509Certificate2 method wraps its argument in a new TElX509Certificate and calls the
 * matching method.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SBCustomCertStorage;
using SBX509;

namespace LTDClient.Core.ClassExtensions
{
    public static class TElX509CertificateExtension
    {
        // DER of the qcStatements entries (extension 1.3.6.1.5.5.7.1.3) as BitConverter writes
        // them: QcCompliance 0.4.0.1862.1.1 and QcType 0.4.0.1862.1.6 followed by its last arc
        // (1 esign, 2 eseal, 3 web).
        private const string QC_STATEMENTS_OID = "1.3.6.1.5.5.7.1.3";
        private const string QC_COMPLIANCE = "06-06-04-00-8E-46-01-01";
        /// <summary>
        /// Ends on the first hex digit of the last byte, so appending the second digit picks the
        /// type: QC_TYPE + "1" matches text ending -06-01.
        /// </summary>
        private const string QC_TYPE = "06-07-04-00-8E-46-01-06-0";

        /// <summary>
        /// A certificate is public when a CA issued it, that is, when it is not self-signed.
        /// </summary>
        public static bool IsPublic(this TElX509Certificate cert)
        {
            return !cert.IsIssuedBy(cert);
        }

        /// <summary>
        /// Null for a certificate that is not qualified; the QcType of one that is.
        /// </summary>
        public static QualifiedCertificateType? GetQualifiedCertificateType(this TElX509Certificate cert)
        {
            var extension = cert.SystemCertificate.Extensions[QC_STATEMENTS_OID];
            // A missing extension gives an empty string, which contains no pattern, so the result
            // is null rather than an exception.
            var statements = extension == null ? "" : BitConverter.ToString(extension.RawData);
            if (!statements.Contains(QC_COMPLIANCE))
            {
                return null;
            }
            // Tests run in the order 1, 2, 3, so if several QcTypes appear, the first match wins.
            // A compliant certificate with none of the three gets Unknown, which still counts as
            // qualified.
            if (statements.Contains(QC_TYPE + "1"))
            {
                return QualifiedCertificateType.ESIGN;
            }
            if (statements.Contains(QC_TYPE + "2"))
            {
                return QualifiedCertificateType.ESEAL;
            }
            if (statements.Contains(QC_TYPE + "3"))
            {
                return QualifiedCertificateType.WEB;
            }
            return QualifiedCertificateType.Unknown;
        }

        /// <summary>
        /// Also true for Unknown and WEB, not only for signing and seal certificates.
        /// </summary>
        public static bool IsQualified(this TElX509Certificate cert)
        {
            return cert.GetQualifiedCertificateType() != null;
        }

        public static bool IsQcSign(this TElX509Certificate cert)
        {
            return cert.GetQualifiedCertificateType() == QualifiedCertificateType.ESIGN;
        }

        public static bool IsQcSeal(this TElX509Certificate cert)
        {
            return cert.GetQualifiedCertificateType() == QualifiedCertificateType.ESEAL;
        }

        private static CspKeyContainerInfo GetKeyContainerInfo(TElX509Certificate cert)
        {
            try
            {
                // PrivateKeyExists is checked first so the key is not touched when there is none.
                // A key that is not a CSP key (such as a CNG key) gives null through the as cast,
                // and a CryptographicException while reading the key gives null as well.
                return cert.PrivateKeyExists ? (cert.SystemCertificate.PrivateKey as ICspAsymmetricAlgorithm)?.CspKeyContainerInfo : null;
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        public static string GetCryptoProviderName(this TElX509Certificate cert)
        {
            return GetKeyContainerInfo(cert)?.ProviderName;
        }

        public static bool IsFromEToken(this TElX509Certificate cert)
        {
            // Case-insensitive substring search; a null provider makes the comparison null >= 0,
            // which is false.
            return cert.GetCryptoProviderName()?.IndexOf("eToken", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Whether the private key lives on a device (smart card, token).
        /// </summary>
        public static bool IsOnHardware(this TElX509Certificate cert, out bool isEToken)
        {
            // isEToken and the result each read the key container separately; a missing or
            // unreadable key gives false for both.
            isEToken = cert.IsFromEToken();
            return GetKeyContainerInfo(cert)?.HardwareDevice ?? false;
        }

        public static X509Certificate2 ToX509Certificate2(this TElX509Certificate cert, bool withPrivateKey)
        {
            // With the key, the existing SystemCertificate object is returned. Without it, a new
            // object is built from the DER bytes alone and so carries no private key.
            return withPrivateKey ? cert.SystemCertificate : new X509Certificate2(cert.CertificateBinary);
        }

        /// <summary>
        /// Same form as CreateCertificateID but using SHA-1, so the two hashes of one certificate
        /// differ.
        /// </summary>
        public static string GetSHA1AsHexString(this TElX509Certificate cert)
        {
            using (var sha1 = SHA1.Create())
            {
                return Util.BytesToHex(sha1.ComputeHash(cert.CertificateBinary), true, false);
            }
        }

        /// <summary>
        /// The id by which a web page names the certificate: the SHA-256 hash of its DER form.
        /// </summary>
        public static string CreateCertificateID(this TElX509Certificate cert)
        {
            using (var sha256 = SHA256.Create())
            {
                return Util.BytesToHex(sha256.ComputeHash(cert.CertificateBinary), true, false);
            }
        }

        public static string GetSerialNumberString(this TElX509Certificate cert)
        {
            return Util.BytesToHex(cert.SerialNumber, true, false);
        }

        public static string JoinToString(this TElMemoryCertStorage storage)
        {
            // Joins subject common names in storage order, e.g. certificates named A and B give
            // "A, B"; an empty storage gives an empty string.
            return string.Join(", ", Enumerable.Range(0, storage.Count).Select(i => storage.get_Certificates(i).SubjectName.CommonName));
        }
    }

    public static class X509Certificate2Extension
    {
        public static string GetSubjectCommonName(this X509Certificate2 cert) => new TElX509Certificate(cert).SubjectName.CommonName;

        public static string GetSubjectOrganization(this X509Certificate2 cert) => new TElX509Certificate(cert).SubjectName.Organization;

        public static string GetSubjectOrganizationUnit(this X509Certificate2 cert) => new TElX509Certificate(cert).SubjectName.OrganizationUnit;

        public static string GetIssuerCommonName(this X509Certificate2 cert) => new TElX509Certificate(cert).IssuerName.CommonName;

        public static string GetIssuerOrganization(this X509Certificate2 cert) => new TElX509Certificate(cert).IssuerName.Organization;

        public static string GetIssuerOrganizationUnit(this X509Certificate2 cert) => new TElX509Certificate(cert).IssuerName.OrganizationUnit;

        public static QualifiedCertificateType? GetQCType(this X509Certificate2 cert) => new TElX509Certificate(cert).GetQualifiedCertificateType();

        public static bool IsQualified(this X509Certificate2 cert) => new TElX509Certificate(cert).IsQualified();

        public static bool IsQcSign(this X509Certificate2 cert) => new TElX509Certificate(cert).IsQcSign();

        public static bool IsQcSeal(this X509Certificate2 cert) => new TElX509Certificate(cert).IsQcSeal();

        public static string GetProviderName(this X509Certificate2 cert) => new TElX509Certificate(cert).GetCryptoProviderName();
    }
}
