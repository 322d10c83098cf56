// Stand-in for SecureBlackbox's SBX509Ext unit (not served by any registry): the subject
// alternative names of a certificate, read from its extension (2.5.29.17).
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using SBX509;

namespace SBX509Ext
{
    /// <summary>
    /// Reads a certificate's subject alternative name extension into general names: entries tagged
    /// 0x81 keep their text as RFC822 names, all others become gnOther; without the extension
    /// SubjectAlternativeName stays null.
    /// </summary>
    public enum TSBGeneralName
    {
        gnOther,
        gnRFC822Name
    }

    public class TElGeneralName
    {
        public TSBGeneralName NameType { get; internal set; }

        public string RFC822Name { get; internal set; }
    }

    public class TElGeneralNames
    {
        private readonly List<TElGeneralName> m_Names = new List<TElGeneralName>();

        internal TElGeneralNames(byte[] data)
        {
            Der.Read(data, 0, out _, out int start, out int length);
            foreach (var name in Der.Children(data, start, length))
            {
                // [1] IA5String: an e-mail address.
                m_Names.Add(name.tag == 0x81
                    ? new TElGeneralName { NameType = TSBGeneralName.gnRFC822Name, RFC822Name = Der.Text(name.tag, data, name.start, name.length) }
                    : new TElGeneralName { NameType = TSBGeneralName.gnOther });
            }
        }

        public int Count => m_Names.Count;

        public TElGeneralName get_Names(int index)
        {
            return m_Names[index];
        }
    }

    public class TElSubjectAlternativeNameExtension
    {
        public TElGeneralNames Content { get; internal set; }
    }

    public class TElCertificateExtensions
    {
        internal TElCertificateExtensions(X509Certificate2 certificate)
        {
            var extension = certificate.Extensions["2.5.29.17"];
            if (extension != null)
            {
                SubjectAlternativeName = new TElSubjectAlternativeNameExtension { Content = new TElGeneralNames(extension.RawData) };
            }
        }

        /// <summary>
        /// Null when the certificate has no subject alternative names.
        /// </summary>
        public TElSubjectAlternativeNameExtension SubjectAlternativeName { get; }
    }
}
