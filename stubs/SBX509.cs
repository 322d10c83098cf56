// Stand-in for SecureBlackbox's SBX509 unit (not served by any registry): only the members that
// LTDClient.Core calls, backed by System.Security.Cryptography.X509Certificates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SBRDN;
using SBX509Ext;

namespace SBX509
{
    /// <summary>
    /// Wraps X509Certificate2 in certificate, chain and name types, and reads subject and issuer
    /// names from their DER bytes through Der. IsIssuedBy first compares the certificate's raw
    /// issuer name with the candidate's raw subject name. It then walks the DER to cut out the
    /// signed part, the signature algorithm OID and the signature bits, and verifies them with the
    /// candidate's RSA key using PKCS#1 padding. Only the four RSA OIDs for SHA-1, SHA-256, SHA-384
    /// and SHA-512 are accepted; any other algorithm, a missing RSA key or a CryptographicException
    /// gives false. Der.Read takes a long length from as many following bytes as the low seven bits
    /// give: 0x82 0x01 0x00 counts 2 bytes and gives 256.
    /// </summary>
    public enum TSBCertificateValidity
    {
        cvOk,
        cvSelfSigned,
        cvInvalid
    }

    [Flags]
    public enum TSBCertificateValidationReason
    {
        vrNone = 0,
        vrNotYetValid = 1,
        vrExpired = 2
    }

    /// <summary>
    /// The name fields of a subject or an issuer, read from its distinguished name.
    /// </summary>
    public struct TName
    {
        public string CommonName;
        public string Organization;
        public string OrganizationUnit;
        public string Country;
        public string Locality;

        internal TName(TElRelativeDistinguishedName rdn)
        {
            CommonName = rdn.GetFirstStringValueByOID("2.5.4.3");
            Organization = rdn.GetFirstStringValueByOID("2.5.4.10");
            OrganizationUnit = rdn.GetFirstStringValueByOID("2.5.4.11");
            Country = rdn.GetFirstStringValueByOID("2.5.4.6");
            Locality = rdn.GetFirstStringValueByOID("2.5.4.7");
        }
    }

    /// <summary>
    /// An X.509 certificate, wrapping the system's X509Certificate2.
    /// </summary>
    public class TElX509Certificate
    {
        public TElX509Certificate(X509Certificate2 certificate)
        {
            SystemCertificate = certificate;
            SubjectRDN = new TElRelativeDistinguishedName(certificate.SubjectName.RawData);
            IssuerRDN = new TElRelativeDistinguishedName(certificate.IssuerName.RawData);
            Extensions = new TElCertificateExtensions(certificate);
        }

        public X509Certificate2 SystemCertificate { get; }

        public string StorageName { get; set; }

        public bool PrivateKeyExists => SystemCertificate.HasPrivateKey;

        public TElRelativeDistinguishedName SubjectRDN { get; }

        public TElRelativeDistinguishedName IssuerRDN { get; }

        public TName SubjectName => new TName(SubjectRDN);

        public TName IssuerName => new TName(IssuerRDN);

        public DateTime ValidFrom => SystemCertificate.NotBefore.ToUniversalTime();

        public DateTime ValidTo => SystemCertificate.NotAfter.ToUniversalTime();

        /// <summary>
        /// The serial number's bytes, most significant first, as the certificate holds them.
        /// </summary>
        public byte[] SerialNumber
        {
            get
            {
                var serial = SystemCertificate.GetSerialNumber();
                Array.Reverse(serial);
                return serial;
            }
        }

        public byte[] CertificateBinary => SystemCertificate.RawData;

        public TElCertificateExtensions Extensions { get; }

        /// <summary>
        /// True when issuer's subject is this certificate's issuer and issuer's RSA key verifies
        /// this certificate's signature.
        /// </summary>
        public bool IsIssuedBy(TElX509Certificate issuer)
        {
            if (!SystemCertificate.IssuerName.RawData.SequenceEqual(issuer.SystemCertificate.SubjectName.RawData))
            {
                return false;
            }
            var data = CertificateBinary;
            Der.Read(data, 0, out _, out int start, out _);
            int tbsStart = start;
            int next = Der.Read(data, tbsStart, out _, out _, out _);
            int tbsLength = next - tbsStart;
            next = Der.Read(data, next, out _, out int algStart, out _);
            Der.Read(data, algStart, out _, out int oidStart, out int oidLength);
            Der.Read(data, next, out _, out int sigStart, out int sigLength);
            HashAlgorithmName hash;
            switch (Der.Oid(data, oidStart, oidLength))
            {
                case "1.2.840.113549.1.1.5": hash = HashAlgorithmName.SHA1; break;
                case "1.2.840.113549.1.1.11": hash = HashAlgorithmName.SHA256; break;
                case "1.2.840.113549.1.1.12": hash = HashAlgorithmName.SHA384; break;
                case "1.2.840.113549.1.1.13": hash = HashAlgorithmName.SHA512; break;
                default: return false;
            }
            var tbs = new byte[tbsLength];
            Array.Copy(data, tbsStart, tbs, 0, tbsLength);
            // The first byte of the bit string counts its unused bits.
            var signature = new byte[sigLength - 1];
            Array.Copy(data, sigStart + 1, signature, 0, signature.Length);
            try
            {
                var key = issuer.SystemCertificate.GetRSAPublicKey();
                return key != null && key.VerifyData(tbs, signature, hash, RSASignaturePadding.Pkcs1);
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// A certificate followed by its issuers, as far as they were found.
    /// </summary>
    public class TElX509CertificateChain
    {
        private readonly List<TElX509Certificate> m_Certificates = new List<TElX509Certificate>();

        internal void Add(TElX509Certificate certificate)
        {
            m_Certificates.Add(certificate);
        }

        public int Count => m_Certificates.Count;

        public TElX509Certificate get_Certificates(int index)
        {
            return m_Certificates[index];
        }
    }

    /// <summary>
    /// Reads DER, the encoding of certificates and their parts.
    /// </summary>
    internal static class Der
    {
        /// <summary>
        /// Reads the element at pos: its tag and where its contents start and how long they are;
        /// returns the position after the element.
        /// </summary>
        internal static int Read(byte[] data, int pos, out byte tag, out int start, out int length)
        {
            tag = data[pos++];
            int len = data[pos++];
            if ((len & 0x80) != 0)
            {
                int count = len & 0x7F;
                len = 0;
                while (count-- > 0)
                {
                    len = (len << 8) | data[pos++];
                }
            }
            start = pos;
            length = len;
            return pos + len;
        }

        internal static IEnumerable<(byte tag, int start, int length)> Children(byte[] data, int start, int length)
        {
            for (int pos = start; pos < start + length;)
            {
                pos = Read(data, pos, out byte tag, out int childStart, out int childLength);
                yield return (tag, childStart, childLength);
            }
        }

        internal static string Oid(byte[] data, int start, int length)
        {
            var result = new StringBuilder();
            long value = 0;
            for (int i = start; i < start + length; i++)
            {
                value = (value << 7) | (uint)(data[i] & 0x7F);
                if ((data[i] & 0x80) == 0)
                {
                    if (result.Length == 0)
                    {
                        long first = Math.Min(value / 40, 2);
                        result.Append(first).Append('.').Append(value - first * 40);
                    }
                    else
                    {
                        result.Append('.').Append(value);
                    }
                    value = 0;
                }
            }
            return result.ToString();
        }

        internal static string Text(byte tag, byte[] data, int start, int length)
        {
            switch (tag)
            {
                case 0x1E:
                    return Encoding.BigEndianUnicode.GetString(data, start, length);
                case 0x14:
                    return Encoding.GetEncoding(28591).GetString(data, start, length);
                default:
                    return Encoding.UTF8.GetString(data, start, length);
            }
        }
    }
}
