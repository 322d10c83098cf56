/*
 * Wraps one certificate held either as a .NET X509Certificate2 or as a SecureBlackbox
 * TElX509Certificate and exposes a single set of read-only properties over it. Each constructor
 * fills one backing field and nulls the other. Every getter tests the X509 field first, then the
 * SecureBlackbox field, and falls back to an empty-string, MinValue, null or default result when
 * neither is set. Storage and InCertStore are fixed at construction. The HSM-related properties
 * read from the X509 field only when it is an HSMCertificate and otherwise return fixed defaults,
 * and CompareCertificates matches two proxies by serial number and issuer CN.
 */
using Constants;
using LTDClient.Core.ClassExtensions;
using LTDClient.Core.HSM;
using LTDClient.Core.Properties;
using System;
using System.Security.Cryptography.X509Certificates;

namespace LTDClient.Core
{
    /// <summary>
    /// Класс, реализующий работу с сертификатом. Содержит в себе объект X509Certificate2 или SBX509.TElX509Certificate.
    /// </summary>
    public class CertificateProxy
    {
        /// <summary>
        /// Хранилища сертификатов.
        /// </summary>
        public enum eStorage
        {
            /// <summary>
            /// As the zero value, Windows is what _storage holds when a constructor never assigns
            /// Storage, so it is the fallback for every certificate not detected as HSM or token.
            /// </summary>
            Windows = 0,
            Token,
            HSM
        }

        /// <summary>
        /// X509 сертификат - может быть null.
        /// </summary>
        private X509Certificate2 m_x509Certificate;
        /// <summary>
        /// SecureBlackbox сертификат - может быть null.
        /// </summary>
        private SBX509.TElX509Certificate m_sbCertificate;
        /// <summary>
        /// Хранилище сертификата.
        /// </summary>
        private eStorage _storage;
        /// <summary>
        /// В хранилище ли сертификат.
        /// </summary>
        private bool _inCertStore;
        /// <summary>
        /// Необязательные данные.
        /// </summary>
        private readonly object _optionalData;

        /// <summary>
        /// Конструктор для X509 сертификата.
        /// </summary>
        /// <param name="cert">X509 сертификат.</param>
        /// <param name="fromCertStore">В хранилище ли сертификат.</param>
        public CertificateProxy(X509Certificate2 cert, bool fromCertStore)
        {
            // Only one backing field is non-null per instance, and that is what steers every
            // getter below into the X509 branch for this constructor.
            m_x509Certificate = cert;
            m_sbCertificate = null;
            InCertStore = fromCertStore;

            // HSMCertificate is an X509Certificate2 subtype, so HSM certificates arrive through
            // this constructor; any other X509 certificate keeps the Windows default regardless of
            // fromCertStore.
            if (cert is HSMCertificate)
                Storage = eStorage.HSM;
        }

        /// <summary>
        /// Конструктор для SecureBlackbox сертификата.
        /// </summary>
        /// <param name="cert">SecureBlackbox сертификат.</param>
        public CertificateProxy(SBX509.TElX509Certificate cert, eStorage? forceStorage = null, object optionalData = null)
        {
            m_sbCertificate = cert;
            m_x509Certificate = null;

            // The SecureBlackbox path always reports the certificate as being in a store; no
            // parameter changes this.
            InCertStore = true;

            // Stored before the null and forceStorage checks, so optional data is kept even for a
            // null certificate or an early return.
            _optionalData = optionalData;

            // A null certificate leaves Storage at Windows and makes every getter fall through to
            // its empty result.
            if (cert != null)
            {
                // An explicit storage wins over hardware detection, and the early return skips the
                // token probe entirely.
                if (forceStorage != null)
                {
                    Storage = forceStorage.Value;
                    return;
                }

                // Token is chosen only when IsFromEToken is false and IsOnHardware is true; an
                // eToken certificate, or one not on hardware, stays Windows.
                if (!cert.IsFromEToken() && cert.IsOnHardware(out bool isEToken))
                {
                    // смарткарта
                    Storage = eStorage.Token;
                }
            }
        }

        /// <summary>
        /// Хранилище сертификата.
        /// </summary>
        public eStorage Storage
        {
            get
            {
                return _storage;
            }

            private set
            {
                _storage = value;
            }
        }

        /// <summary>
        /// Локализованная строковая интерпретация параметра <see cref="Storage"/>.
        /// </summary>
        public string LocalizedStorageString
        {
            get
            {
                // Any value other than HSM or Token, including the default, maps to the Windows
                // string.
                if (Storage == eStorage.HSM)
                    return Resources.CertProperties_Storage_HSM;
                if (Storage == eStorage.Token)
                    return Resources.CertProperties_Storage_Token;
                else
                    return Resources.CertProperties_Storage_Windows;
            }
        }

        /// <summary>
        /// Поле "Subject" сертификата.
        /// </summary>
        public string Subject
        {
            get
            {
                string result = null;

                // For a SecureBlackbox certificate the subject is obtained by converting to
                // X509Certificate2 on every call, so both branches yield the .NET
                // distinguished-name Name string.
                if (m_x509Certificate != null)
                    result = m_x509Certificate.SubjectName?.Name;
                else if (m_sbCertificate != null)
                    result = m_sbCertificate.ToX509Certificate2(false)?.SubjectName?.Name;

                return Util.StringOrEmpty(result);
            }
        }

        /// <summary>
        /// Поле "CN" из "Subject" сертификата.
        /// </summary>
        public string SubjectCN
        {
            get
            {
                string result = null;

                // Here the SecureBlackbox branch reads the common name straight from its parsed
                // SubjectName instead of converting as Subject does.
                if (m_x509Certificate != null)
                    result = m_x509Certificate.GetSubjectCommonName();
                else if (m_sbCertificate != null)
                    result = m_sbCertificate.SubjectName.CommonName;

                return Util.StringOrEmpty(result);
            }
        }

        /// <summary>
        /// Поле "Organization" из "Subject" сертификата.
        /// </summary>
        public string SubjectO
        {
            get
            {
                string result = null;

                if (m_x509Certificate != null)
                    result = m_x509Certificate.GetSubjectOrganization();
                else if (m_sbCertificate != null)
                {
                    SBX509.TName sn = m_sbCertificate.SubjectName;
                    result = sn.Organization;
                }

                return Util.StringOrEmpty(result);
            }
        }

        /// <summary>
        /// Поле "OU" из "Subject" сертификата.
        /// </summary>
        public string SubjectOU
        {
            get
            {
                string result = null;

                if (m_x509Certificate != null)
                    result = m_x509Certificate.GetSubjectOrganizationUnit();
                else if (m_sbCertificate != null)
                {
                    SBX509.TName sn = m_sbCertificate.SubjectName;
                    result = sn.OrganizationUnit;
                }

                return Util.StringOrEmpty(result);
            }
        }

        /// <summary>
        /// "Subject Alternative Name" у сертификата.
        /// </summary>
        public string SubjectAlternativeName
        {
            get
            {
                string result = null;

                // The two branches read different entries: the X509 branch asks for the UPN name,
                // while the SecureBlackbox branch scans for an RFC 822 (e-mail) name, so the
                // result depends on how the certificate was wrapped.
                if (m_x509Certificate != null)
                    result = m_x509Certificate.GetNameInfo(X509NameType.UpnName, false);
                else if (m_sbCertificate != null)
                {
                    // A missing extensions object or an absent SubjectAlternativeName extension
                    // leaves result null instead of throwing.
                    if (m_sbCertificate.Extensions?.SubjectAlternativeName?.Content != null)
                    {

                        SBX509Ext.TElGeneralName san = null;

                        // Stops at the first RFC 822 entry: for names [DNS entry, first e-mail
                        // entry, second e-mail entry] the first e-mail entry is returned; with no
                        // e-mail entry result stays null.
                        for (int i = 0; i < m_sbCertificate.Extensions.SubjectAlternativeName.Content.Count; i++)
                        {
                            san = m_sbCertificate.Extensions.SubjectAlternativeName.Content.get_Names(i);

                            if (san != null && san.NameType == SBX509Ext.TSBGeneralName.gnRFC822Name)
                            {
                                result = san.RFC822Name;
                                break;
                            }
                        }
                    }
                }

                return Util.StringOrEmpty(result);
            }
        }

        /// <summary>
        /// Поле "CN" из "Issuer" сертификата.
        /// </summary>
        public string IssuerCN
        {
            get
            {
                string result = null;

                if (m_x509Certificate != null)
                    result = m_x509Certificate.GetIssuerCommonName();
                else if (m_sbCertificate != null)
                {
                    SBX509.TName idn = m_sbCertificate.IssuerName;
                    result = idn.CommonName;
                }

                return Util.StringOrEmpty(result);
            }
        }

        /// <summary>
        /// Поле "Organization" из "Issuer" сертификата.
        /// </summary>
        public string IssuerO
        {
            get
            {
                string result = null;

                if (m_x509Certificate != null)
                    result = m_x509Certificate.GetIssuerOrganization();
                else if (m_sbCertificate != null)
                {
                    SBX509.TName idn = m_sbCertificate.IssuerName;
                    result = idn.Organization;
                }

                return Util.StringOrEmpty(result);
            }
        }

        /// <summary>
        /// Поле "OU" из "Issuer" сертификата.
        /// </summary>
        public string IssuerOU
        {
            get
            {
                string result = null;

                if (m_x509Certificate != null)
                    result = m_x509Certificate.GetIssuerOrganizationUnit();
                else if (m_sbCertificate != null)
                    result = m_sbCertificate.IssuerName.OrganizationUnit;

                return Util.StringOrEmpty(result);
            }
        }

        /// <summary>
        /// Hexadecimal-форма серийного номера.
        /// </summary>
        public string SerialHEX
        {
            get
            {
                string result = null;

                // The X509 branch takes the hexadecimal serial from X509Certificate2.SerialNumber;
                // the SecureBlackbox bytes are rendered in array order, e.g. {0x0A, 0x1B} gives
                // "0A-1B" and then "0A1B" once the dashes are removed.
                if (m_x509Certificate != null)
                    result = m_x509Certificate.SerialNumber;
                else if (m_sbCertificate != null)
                    result = BitConverter.ToString(m_sbCertificate.SerialNumber).Replace("-", "");

                return Util.StringOrEmpty(result);
            }
        }

        /// <summary>
        /// Дата начала действия сертификата.
        /// </summary>
        public DateTime NotBefore
        {
            get
            {
                // X509Certificate2.NotBefore is in local time, so ValidFrom is converted with
                // ToLocalTime to keep both branches comparable with DateTime.Now in IsValid; with
                // no certificate MinValue is returned.
                if (m_x509Certificate != null)
                    return m_x509Certificate.NotBefore;
                else if (m_sbCertificate != null)
                    return m_sbCertificate.ValidFrom.ToLocalTime();
                else
                    return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Дата окончания действия сертификата.
        /// </summary>
        public DateTime NotAfter
        {
            get
            {
                // Same local-time conversion as NotBefore; MinValue when no certificate is
                // wrapped, which makes IsValid false.
                if (m_x509Certificate != null)
                    return m_x509Certificate.NotAfter;
                else if (m_sbCertificate != null)
                    return m_sbCertificate.ValidTo.ToLocalTime();
                else
                    return DateTime.MinValue;
            }
        }

        /// <summary>
        /// В срок ли действия сертификат.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Now is read once so both bounds are checked against the same instant.
                DateTime now = DateTime.Now;

                // Valid means NotBefore <= now < NotAfter: the start instant counts as valid, the
                // end instant does not; with no certificate NotAfter is MinValue, so the result is
                // false.
                return NotBefore.CompareTo(now) <= 0 && NotAfter.CompareTo(now) > 0;
            }
        }

        /// <summary>
        /// Статус HSM-сертификата либо <see cref="HSMCertificate.CertStatus.ENABLED"/> для всех остальных сертификатов.
        /// </summary>
        public HSMCertificate.CertStatus Status
        {
            get
            {
                // Every non-HSM certificate, and a proxy with no certificate, reports ENABLED.
                return (m_x509Certificate as HSMCertificate)?.Status ?? HSMCertificate.CertStatus.ENABLED;
            }
        }

        /// <summary>
        /// Локализованная строковая интерпретация параметра <see cref="Status"/> либо <see cref="String.Empty"/> для всех остальных сертификатов.
        /// </summary>
        public string StatusString
        {
            get
            {
                if (m_x509Certificate is HSMCertificate c)
                    return c.LocalizedStatus;

                return string.Empty;
            }
        }

        /// <summary>
        /// ID HSM-сертификата либо <see cref="String.Empty"/> для всех остальных сертификатов.
        /// </summary>
        public string HSMID
        {
            get
            {
                // An HSM certificate with a null or empty Alias yields an empty string, the same
                // as a non-HSM certificate.
                if (m_x509Certificate is HSMCertificate c && !string.IsNullOrEmpty(c.Alias))
                    return c.Alias;

                return string.Empty;
            }
        }

        /// <summary>
        /// Тип авторизации для работы с HSM-сертификатом либо <see cref="HSMCertificate.EAuthMode.PIN"/> для всех остальных сертификатов.
        /// </summary>
        public HSMCertificate.EAuthMode AuthMode
        {
            get
            {
                if (m_x509Certificate is HSMCertificate c)
                    return c.AuthMode;

                return HSMCertificate.EAuthMode.PIN;
            }
        }

        /// <summary>
        /// Локализованная строковая интерпретация параметра <see cref="AuthMode"/> либо <see cref="Resources.Unknown_Masculinum"/> для всех остальных сертификатов.
        /// </summary>
        public string AuthModeString
        {
            get
            {
                if (m_x509Certificate is HSMCertificate c)
                {
                    // Only KEY602 and PIN have strings; any other HSM mode, and every non-HSM
                    // certificate, falls through to the unknown string, even though AuthMode
                    // reports PIN for non-HSM certificates.
                    if (c.AuthMode == HSMCertificate.EAuthMode.KEY602)
                        return Resources.HSM_AuthMode_602Key;
                    else if (c.AuthMode == HSMCertificate.EAuthMode.PIN)
                        return Resources.HSM_AuthMode_PIN;
                }

                return Resources.Unknown_Masculinum;
            }
        }

        /// <summary>
        /// Тип квалифицированного сертификата.
        /// </summary>
        public QualifiedCertificateType? QCType
        {
            get
            {
                // Null is what QCTypeString shows as not qualified, while a proxy with no
                // certificate gets Unknown, so it shows the unknown string rather than the
                // not-qualified one.
                if (m_x509Certificate != null)
                    return m_x509Certificate.GetQCType();
                else if (m_sbCertificate != null)
                    return m_sbCertificate.GetQualifiedCertificateType();
                else
                    return QualifiedCertificateType.Unknown;
            }
        }

        /// <summary>
        /// Локализованная строковая интерпретация параметра <see cref="QCType"/>.
        /// </summary>
        public string QCTypeString
        {
            get
            {
                QualifiedCertificateType? type = QCType;

                if (type == null)
                    return Resources.NotAQualifiedCertificate;

                // object.Equals boxes both sides, so a non-null nullable compares by enum value;
                // the null case is already handled above.
                if (Equals(QualifiedCertificateType.ESIGN, type))
                    return Resources.QualifiedCertType_Sign;

                if (Equals(QualifiedCertificateType.ESEAL, type))
                    return Resources.QualifiedCertType_Seal;

                if (Equals(QualifiedCertificateType.WEB, type))
                    return Resources.QualifiedCertType_Web;

                return Resources.Unknown_Masculinum;
            }
        }

        /// <summary>
        /// Квалифицированный ли сертификат.
        /// </summary>
        public bool IsQualified
        {
            get
            {
                // Delegates to the extension for whichever certificate is set; false when neither
                // is.
                if (m_x509Certificate != null)
                    return m_x509Certificate.IsQualified();
                else
                    return m_sbCertificate != null && m_sbCertificate.IsQualified();
            }
        }

        /// <summary>
        /// Each branch delegates to the IsQcSign extension of its certificate type; a proxy with no
        /// certificate returns false.
        /// </summary>
        public bool IsQcSign
        {
            get
            {
                if (m_x509Certificate != null)
                    return m_x509Certificate.IsQcSign();
                else
                    if (m_sbCertificate != null)
                    return m_sbCertificate.IsQcSign();
                else
                    return false;
            }
        }

        /// <summary>
        /// Mirrors IsQcSign with the seal check; false when no certificate is wrapped.
        /// </summary>
        public bool IsQcSeal
        {
            get
            {
                if (m_x509Certificate != null)
                    return m_x509Certificate.IsQcSeal();
                else
                    if (m_sbCertificate != null)
                    return m_sbCertificate.IsQcSeal();
                else
                    return false;
            }
        }

        /// <summary>
        /// В хранилище ли сертификат.
        /// </summary>
        public bool InCertStore
        {
            get
            {
                return _inCertStore;
            }

            private set
            {
                _inCertStore = value;
            }
        }

        /// <summary>
        /// Имя провайдера.
        /// </summary>
        public string ProviderName
        {
            get
            {
                // The HSMCertificate test has to come first: an HSMCertificate also passes the
                // plain non-null test and would otherwise get GetProviderName instead of its own
                // ProviderName.
                if (m_x509Certificate is HSMCertificate cert)
                    return cert.ProviderName;
                else if (m_x509Certificate != null)
                    return m_x509Certificate.GetProviderName();
                else if (m_sbCertificate != null)
                    return m_sbCertificate.GetCryptoProviderName();
                else
                    return null;
            }
        }

        /// <summary>
        /// Необязательные данные, которые просили сохранить.
        /// </summary>
        public object OptionalData
        {
            // Only the SecureBlackbox constructor sets this; proxies built from an
            // X509Certificate2 always return null.
            get
            {
                return _optionalData;
            }
        }

        /// <summary>
        /// Возвращает сертификат.
        /// </summary>
        public object GetCertificate()
        {
            // Returns the object as is, so callers must type-test it against X509Certificate2 and
            // TElX509Certificate; null when neither is set.
            if (m_x509Certificate != null)
                return m_x509Certificate;
            else
                if (m_sbCertificate != null)
                return m_sbCertificate;
            else
                return null;
        }

        /// <summary>
        /// Возвращает байт-данные, представляющие сертификат.
        /// </summary>
        public byte[] GetCertificateBytes()
        {
            // The X509 branch returns RawData, the SecureBlackbox branch CertificateBinary; null
            // when no certificate is wrapped.
            if (m_x509Certificate != null)
                return m_x509Certificate.RawData;
            else
                if (m_sbCertificate != null)
                return m_sbCertificate.CertificateBinary;
            else
                return null;
        }

        /// <summary>
        /// Возвращает отпечаток сертификата.
        /// </summary>
        public string Thumbprint
        {
            get
            {
                // The X509 branch returns the SHA-1 hash as hex via GetCertHashString; null when
                // no certificate is wrapped.
                if (m_x509Certificate != null)
                    return m_x509Certificate.GetCertHashString();
                else
                    if (m_sbCertificate != null)
                    return m_sbCertificate.GetSHA1AsHexString();
                else
                    return null;
            }
        }

        /// <summary>
        /// Сравнивает два сертификата.
        /// </summary>
        /// <param name="other">Объект для сравнения.</param>
        /// <returns>True в случае равенства.</returns>
        public bool CompareCertificates(CertificateProxy other)
        {
            // A null argument never matches, so comparing with null does not throw.
            if (other == null)
                return false;

            string serial = SerialHEX;
            string issuer = IssuerCN;

            // Both the serial and the issuer CN must be non-null for a match; otherwise the result
            // is false even when comparing an instance with itself.
            if (serial == null || issuer == null)
                return false;

            // Serial and issuer CN are compared through EqualsIgnoreCase; the thumbprint and the
            // rest of the subject are not consulted, so two certificates sharing serial and issuer
            // CN count as equal.
            if (serial.EqualsIgnoreCase(other.SerialHEX) && issuer.EqualsIgnoreCase(other.IssuerCN))
                return true;
            else
                return false;
        }
    }
}
