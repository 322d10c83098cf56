/*
 * Builds a certificate filter from an XML element and tests X.509 certificates against it. The
 * constructor reads the certificate kind, an HSM flag, and the first Subject, Issuer and Serial
 * elements. EvaluateCertificate then checks kind, subject, issuer and serial in that order,
 * logging and returning false at the first mismatch. Subject and issuer rules share the nested
 * RequiredEntity base: its constructor reads name attributes, and its protected
 * EvaluateCertificate compares them with either the subject or the issuer name of the certificate.
 * GetAsDetailedText joins the entity descriptions and the serial into readable text built from
 * localized resource strings.
 */
namespace LTDClient.Core.CustomUrlScheme.WebAPI
{
    using static LTDClient.Core.CertDlg;
    using LTDClient.Core.ClassExtensions;
    using LTDClient.Core.Properties;
    using SBConstants;
    using SBRDN;
    using SBX509;
    using System;
    using System.Text;
    using System.Xml;

    public class WebAPICertificateFilter
    {
        /// <summary>
        /// Stays at the enum's default value unless the CertificateKind attribute matches one of
        /// the recognised spellings.
        /// </summary>
        private CertDlgOptions.CertificateType _CertificateType;
        private string _RequiredSerial;
        public WebAPICertificateFilter.RequiredIssuer Issuer;
        /// <summary>
        /// Defaults to true and changes only when the HSMAllowed attribute parses as a boolean.
        /// </summary>
        private bool _HSMAllowed = true;
        public WebAPICertificateFilter.RequiredSubject Subject;

        /// <summary>
        /// A null node leaves every setting at its default: the default kind, HSMAllowed true, and
        /// no subject, issuer or serial requirement.
        /// </summary>
        public WebAPICertificateFilter(XmlElement node)
        {
            XmlNodeList elementsByTagName;
            if (node == null)
            {
                return;
            }
            // XmlElement.GetAttribute returns an empty string for a missing attribute, which
            // matches no branch below. The comparisons are case-sensitive and accept either the
            // digit or the name, so "2" and "QualifiedSigning" give the same kind, but "public"
            // sets nothing.
            string attribute = node.GetAttribute("CertificateKind");
            if (attribute != null)
            {
                if (attribute.Equals("1") || attribute.Equals("Public"))
                {
                    this.CertificateType = CertDlgOptions.CertificateType.Public;
                }
                else if (attribute.Equals("2") || attribute.Equals("QualifiedSigning"))
                {
                    this.CertificateType = CertDlgOptions.CertificateType.QualifiedSigning;
                }
                else if (attribute.Equals("3") || attribute.Equals("QualifiedSeal"))
                {
                    this.CertificateType = CertDlgOptions.CertificateType.QualifiedSeal;
                }
            }
            attribute = node.GetAttribute("HSMAllowed");
            // bool.TryParse accepts "true" or "false" in any letter case; a value such as "yes"
            // fails to parse and leaves the flag at true.
            if (attribute != null && bool.TryParse(attribute, out bool hsmAllowed))
            {
                this.HSMAllowed = hsmAllowed;
            }
            // GetElementsByTagName searches every descendant, not only direct children, so the
            // first Subject found anywhere below the node in document order is used and any later
            // ones are ignored.
            elementsByTagName = node.GetElementsByTagName("Subject");
            if (elementsByTagName != null && elementsByTagName.Count > 0)
            {
                this.Subject = new RequiredSubject((XmlElement)elementsByTagName[0]);
            }
            elementsByTagName = node.GetElementsByTagName("Issuer");
            if (elementsByTagName != null && elementsByTagName.Count > 0)
            {
                this.Issuer = new RequiredIssuer((XmlElement)elementsByTagName[0]);
            }
            elementsByTagName = node.GetElementsByTagName("Serial");
            if (elementsByTagName != null && elementsByTagName.Count > 0)
            {
                // InnerText is stored untrimmed, so surrounding whitespace or line breaks in the
                // XML stop it from matching the computed serial.
                this.RequiredSerial = ((XmlElement)elementsByTagName[0]).InnerText;
            }
        }

        public CertDlgOptions.CertificateType CertificateType
        {
            get
            {
                return this._CertificateType;
            }
            private set
            {
                this._CertificateType = value;
            }
        }

        public string RequiredSerial
        {
            get
            {
                return this._RequiredSerial;
            }
            private set
            {
                this._RequiredSerial = value;
            }
        }

        public bool HSMAllowed
        {
            get
            {
                return this._HSMAllowed;
            }
            private set
            {
                this._HSMAllowed = value;
            }
        }

        /// <summary>
        /// Each check below runs only if its requirement is set, so a filter with no requirements
        /// accepts any non-null certificate whose kind passes.
        /// </summary>
        public bool EvaluateCertificate(TElX509Certificate cert)
        {
            if (cert == null)
            {
                return false;
            }
            // A kind other than these three cases skips the kind check entirely.
            switch (this.CertificateType)
            {
                case CertDlgOptions.CertificateType.Public:
                    if (!cert.IsPublic())
                    {
                        Logger.Log("Certificate '" + cert.SubjectName.CommonName + "' with S/N '" + Util.BytesToHex(cert.SerialNumber, true, false) + "' is not Public.", Logger.Verbosity.DEFAULT);
                        return false;
                    }
                    break;
                case CertDlgOptions.CertificateType.QualifiedSigning:
                    if (!cert.IsQcSign())
                    {
                        Logger.Log("Certificate '" + cert.SubjectName.CommonName + "' with S/N '" + Util.BytesToHex(cert.SerialNumber, true, false) + "' is not Qualified for Signing.", Logger.Verbosity.DEFAULT);
                        return false;
                    }
                    break;
                case CertDlgOptions.CertificateType.QualifiedSeal:
                    if (!cert.IsQcSeal())
                    {
                        Logger.Log("Certificate '" + cert.SubjectName.CommonName + "' with S/N '" + Util.BytesToHex(cert.SerialNumber, true, false) + "' is not Qualified for Seal.", Logger.Verbosity.DEFAULT);
                        return false;
                    }
                    break;
            }
            // Subject and issuer entities log their own mismatch reason before returning false, so
            // nothing is logged here.
            if (this.Subject != null)
            {
                if (!this.Subject.EvaluateCertificate(cert))
                {
                    return false;
                }
            }
            if (this.Issuer != null && !this.Issuer.EvaluateCertificate(cert))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(this.RequiredSerial))
            {
                // BitConverter gives uppercase hex pairs joined by dashes; for serial bytes 0x0A,
                // 0x1B this yields "0A-1B" and then "0A1B". The comparison below is ordinal and
                // case-sensitive, so the required serial must be written in uppercase with no
                // separators.
                string serial = BitConverter.ToString(cert.SerialNumber).Replace("-", "");
                if (!this.RequiredSerial.Equals(serial))
                {
                    Logger.Log("Certificate '" + cert.SubjectName.CommonName + "' has a wrong Serial Number " + serial + ". Required Serial is " + this.RequiredSerial, Logger.Verbosity.DEFAULT);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns an empty string when no subject, issuer or serial is set. The certificate kind
        /// and HSM flag are not part of the text.
        /// </summary>
        public string GetAsDetailedText()
        {
            StringBuilder builder = new StringBuilder();
            string subject = this.Subject?.GetAsDetailedString();
            if (!string.IsNullOrWhiteSpace(subject))
            {
                // Each section is a resource header line followed by the multi-line entity
                // description.
                builder.AppendLine(Resources.WebAPICertFilter_Detail_Subject).AppendLine(subject);
            }
            string issuer = this.Issuer?.GetAsDetailedString();
            if (!string.IsNullOrWhiteSpace(issuer))
            {
                builder.AppendLine(Resources.WebAPICertFilter_Detail_Issuer).AppendLine(issuer);
            }
            if (!string.IsNullOrWhiteSpace(this.RequiredSerial))
            {
                builder.AppendLine(string.Format(Resources.WebAPICertFilter_Detail_SerialNumber, this.RequiredSerial));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Holds the name components required of one distinguished name. Subclasses choose only
        /// whether the subject or the issuer name is tested.
        /// </summary>
        public abstract class RequiredEntity
        {
            public abstract bool EvaluateCertificate(TElX509Certificate cert);
            /// <summary>
            /// Each field holds the raw attribute text; an empty or null value means no requirement
            /// on that component.
            /// </summary>
            private string c;
            private string cn;
            private string gn;
            private string l;
            private string o;
            private string ou;
            private string sn;

            /// <summary>
            /// A null entity leaves every field null, and both evaluation and description treat
            /// null the same as empty.
            /// </summary>
            public RequiredEntity(XmlElement entity)
            {
                if (entity == null)
                {
                    return;
                }
                this.C = entity.GetAttribute("C");
                this.CN = entity.GetAttribute("CN");
                this.GN = entity.GetAttribute("GN");
                // GivenName is read only when GN is missing or empty, so GN wins if both
                // attributes are present.
                if (string.IsNullOrEmpty(this.GN))
                {
                    this.GN = entity.GetAttribute("GivenName");
                }
                this.L = entity.GetAttribute("L");
                this.O = entity.GetAttribute("O");
                this.OU = entity.GetAttribute("OU");
                this.SN = entity.GetAttribute("SN");
            }

            public string C
            {
                get
                {
                    return this.c;
                }
                private set
                {
                    this.c = value;
                }
            }

            public string CN
            {
                get
                {
                    return this.cn;
                }
                private set
                {
                    this.cn = value;
                }
            }

            public string GN
            {
                get
                {
                    return this.gn;
                }
                private set
                {
                    this.gn = value;
                }
            }

            public string L
            {
                get
                {
                    return this.l;
                }
                private set
                {
                    this.l = value;
                }
            }

            public string O
            {
                get
                {
                    return this.o;
                }
                private set
                {
                    this.o = value;
                }
            }

            public string OU
            {
                get
                {
                    return this.ou;
                }
                private set
                {
                    this.ou = value;
                }
            }

            public string SN
            {
                get
                {
                    return this.sn;
                }
                private set
                {
                    this.sn = value;
                }
            }

            /// <summary>
            /// evalSubject set to true tests the subject name, and false tests the issuer name. The
            /// components are checked in a fixed order, and the first one that fails is logged with
            /// the given label and returns false.
            /// </summary>
            protected bool EvaluateCertificate(TElX509Certificate cert, bool evalSubject)
            {
                if (cert == null)
                {
                    return false;
                }
                // If the name or RDN is null, every component read from it is null, so any
                // requirement that is set fails.
                TName? name = evalSubject ? cert.SubjectName : cert.IssuerName;
                TElRelativeDistinguishedName rdn = evalSubject ? cert.SubjectRDN : cert.IssuerRDN;
                string type = evalSubject ? "Subject" : "Issuer";
                // Country is the only component compared as a whole value, through
                // EqualsIgnoreCase, rather than as a substring.
                if (!string.IsNullOrEmpty(this.C))
                {
                    string country = name?.Country;
                    if ((country == null) || !country.EqualsIgnoreCase(this.C))
                    {
                        Logger.Log(string.Format("{0} '{1}' has a wrong C '{2}'. Required C is '{3}'.", type, name?.CommonName, country, this.C), Logger.Verbosity.DEFAULT);
                        return false;
                    }
                }
                if (!string.IsNullOrEmpty(this.CN))
                {
                    string commonName = name?.CommonName;
                    // Both sides are lowercased and compared as a substring, so a required CN of
                    // "smith" matches "John SMITH Jr". ToLower uses the current culture.
                    if ((commonName == null) || !commonName.ToLower().Contains(this.CN.ToLower()))
                    {
                        Logger.Log(string.Format("{0} has a wrong CN '{1}'. Required CN contains '{2}'.", type, commonName, this.CN), Logger.Verbosity.DEFAULT);
                        return false;
                    }
                }
                if (!string.IsNullOrEmpty(this.GN))
                {
                    // Given name and surname come from the RDN by OID, and only the first value
                    // for that OID is compared.
                    string givenName = rdn?.GetFirstStringValueByOID(__Global.SB_CERT_OID_GIVEN_NAME);
                    if ((givenName == null) || !givenName.ToLower().Contains(this.GN.ToLower()))
                    {
                        Logger.Log(string.Format("{0} '{1}' has a wrong GN '{2}'. Required GN are(is) '{3}'.", type, name?.CommonName, givenName, this.GN), Logger.Verbosity.DEFAULT);
                        return false;
                    }
                }
                if (!string.IsNullOrEmpty(this.L))
                {
                    string locality = name?.Locality;
                    if ((locality == null) || !locality.ToLower().Contains(this.L.ToLower()))
                    {
                        Logger.Log(string.Format("{0} '{1}' has a wrong L '{2}'. Required L is '{3}'.", type, name?.CommonName, locality, this.L), Logger.Verbosity.DEFAULT);
                        return false;
                    }
                }
                if (!string.IsNullOrEmpty(this.O))
                {
                    string organization = name?.Organization;
                    if ((organization == null) || !organization.ToLower().Contains(this.O.ToLower()))
                    {
                        Logger.Log(string.Format("{0} '{1}' has a wrong O '{2}'. Required O is '{3}'.", type, name?.CommonName, organization, this.O), Logger.Verbosity.DEFAULT);
                        return false;
                    }
                }
                if (!string.IsNullOrEmpty(this.OU))
                {
                    string organizationUnit = name?.OrganizationUnit;
                    if ((organizationUnit == null) || !organizationUnit.ToLower().Contains(this.OU.ToLower()))
                    {
                        Logger.Log(string.Format("{0} '{1}' has a wrong OU '{2}'. Required OU is '{3}'.", type, name?.CommonName, organizationUnit, this.OU), Logger.Verbosity.DEFAULT);
                        return false;
                    }
                }

                // Surname is checked last, so reaching here with no SN requirement means every
                // earlier set component has matched.
                if (string.IsNullOrEmpty(this.SN))
                {
                    return true;
                }

                var surname = rdn?.GetFirstStringValueByOID(__Global.SB_CERT_OID_SURNAME);
                if ((surname != null) && surname.ToLower().Contains(this.SN.ToLower()))
                {
                    return true;
                }

                Logger.Log(string.Format("{0} '{1}' has a wrong SN '{2}'. Required SN is '{3}'.", type, name?.CommonName, surname, this.SN), Logger.Verbosity.DEFAULT);
                return false;
            }

            /// <summary>
            /// Lines are built in the order C, CN, GN, SN, L, O, OU, which differs from the
            /// evaluation order. Components that are empty or only whitespace are left out,
            /// although EvaluateCertificate still tests a whitespace-only value.
            /// </summary>
            public string GetAsDetailedString()
            {
                StringBuilder builder = new StringBuilder();
                if (!string.IsNullOrWhiteSpace(this.C))
                {
                    builder.AppendFormat(Resources.WebAPICertFilter_Detail_C, this.C).AppendLine();
                }
                if (!string.IsNullOrWhiteSpace(this.CN))
                {
                    builder.AppendFormat(Resources.WebAPICertFilter_Detail_CN, this.CN).AppendLine();
                }
                if (!string.IsNullOrWhiteSpace(this.GN))
                {
                    builder.AppendFormat(Resources.WebAPICertFilter_Detail_GN, this.GN).AppendLine();
                }
                if (!string.IsNullOrWhiteSpace(this.SN))
                {
                    builder.AppendFormat(Resources.WebAPICertFilter_Detail_SN, this.SN).AppendLine();
                }
                if (!string.IsNullOrWhiteSpace(this.L))
                {
                    builder.AppendFormat(Resources.WebAPICertFilter_Detail_L, this.L).AppendLine();
                }
                if (!string.IsNullOrWhiteSpace(this.O))
                {
                    builder.AppendFormat(Resources.WebAPICertFilter_Detail_O, this.O).AppendLine();
                }
                if (!string.IsNullOrWhiteSpace(this.OU))
                {
                    builder.AppendFormat(Resources.WebAPICertFilter_Detail_OU, this.OU).AppendLine();
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Tests its requirements against the certificate's issuer name by passing false to the
        /// shared check.
        /// </summary>
        public class RequiredIssuer : RequiredEntity
        {
            public RequiredIssuer(XmlElement issuer)
                : base(issuer)
            {
            }

            public override bool EvaluateCertificate(TElX509Certificate cert)
            {
                return base.EvaluateCertificate(cert, false);
            }
        }

        /// <summary>
        /// Tests its requirements against the certificate's subject name by passing true to the
        /// shared check.
        /// </summary>
        public class RequiredSubject : RequiredEntity
        {
            public RequiredSubject(XmlElement subject)
                : base(subject)
            {
            }

            public override bool EvaluateCertificate(TElX509Certificate cert)
            {
                return base.EvaluateCertificate(cert, true);
            }
        }
    }
}
