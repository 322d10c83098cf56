/*
 * XML-serialised reply to a certificate choice, carrying the dialog outcome and, when a
 * certificate was chosen, its Base64 binary and ID.
 */
namespace LTDClient.Core.CustomUrlScheme.WebAPI
{
    using LTDClient.Core.ClassExtensions;
    using SBX509;
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    [XmlRoot("ChooseCertResponse", Namespace="", IsNullable=false)]
    public class WebAPIChooseCertResponseData
    {
        [XmlAttribute]
        public string Result;
        [XmlElement(IsNullable=false)]
        public string Certificate;
        [XmlElement(IsNullable=false)]
        public string CertID;

        public WebAPIChooseCertResponseData()
        {
        }

        public void Set(DialogResult dialogResult, TElX509Certificate certificate)
        {
            // Holds the enum member name, for example "OK" or "Cancel".
            this.Result = dialogResult.ToString();
            // When the certificate is null, the two elements keep their earlier values; while
            // null, XmlSerializer omits them.
            if (certificate != null)
            {
                this.Certificate = Convert.ToBase64String(certificate.CertificateBinary);
                this.CertID = certificate.CreateCertificateID();
            }
        }
    }
}
