/*
 * Checks how a task element's XML is read into typed data: which data class each task type yields,
 * how inputs, outputs, formats, advanced signature types and flags are parsed, which defaults
 * apply and which errors are thrown. The other test classes import the static helpers B64, Xml,
 * Read and Input to build task XML, and values inside elements go as Base64 of UTF-8 text. Read
 * does not fetch inputs unless it is asked to, so the paths and URLs used here need not exist.
 */
using System;
using System.Text;
using System.Xml;
using LTDClient.Core.ClassExtensions;
using LTDClient.Core.CustomUrlScheme.WebAPI;
using LTDClient.Core.Properties;
using SBCustomCertStorage;
using Xunit;

namespace LTDClient.Core.Tests
{
    public class WebAPITaskTests
    {
        internal static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// Returns the root element; malformed XML makes LoadXml throw.
        /// </summary>
        internal static XmlElement Xml(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        /// <summary>
        /// Wraps the body in a task element of the given type and returns the data the task read,
        /// or null for a type it does not know.
        /// </summary>
        internal static WebAPIData Read(string type, string body, bool loadDataImmediately = false) =>
            new WebAPITask(Xml("<task type='" + type + "'>" + body + "</task>"), loadDataImmediately).Data;

        /// <summary>
        /// Defaults to a local input; pass "" to let the path's scheme decide the type.
        /// </summary>
        internal static string Input(string path, string attributes = "type='local'") => "<input " + attributes + ">" + B64(path) + "</input>";

        [Fact]
        public void SignTaskHoldsEachValueOfItsXml()
        {
            // Type 'SIGN' in capitals still gives sign data; the output has no type attribute and
            // is read as a URL from its https scheme.
            var data = Assert.IsType<WebAPISignData>(Read("SIGN", Input("/tmp/in.xml", "type='local' contentType='xml'")
                + "<output>" + B64("https://example.test/out") + "</output><statusReceiver type='local'>" + B64("/tmp/status.txt") + "</statusReceiver>"
                + "<advanced type='xades' xadestype='enveloped'/><timestamp url='http://tsa.test' login='u' password='p' required='true' allowed='false'/>"
                + "<certificate id='ABC' substituteallowed='true'/><reason>Approval</reason><locality>Zagreb</locality>"
                + "<noMessageBox/><detachedWindow/><skipLogin/><certificateFilter CertificateKind='2'/>"));

            Assert.Equal("/tmp/in.xml", data.Input);
            Assert.Equal(WebAPIData.IOType.Local, data.InputType);
            Assert.Equal(WebAPIData.IOFormat.XML, data.InputFormat);
            Assert.Equal("https://example.test/out", data.Output);
            Assert.Equal(WebAPIData.IOType.URL, data.OutputType);
            Assert.Equal("/tmp/status.txt", data.StatusReceiver);
            Assert.Equal(WebAPIData.IOType.Local, data.StatusReceiverType);
            Assert.Equal(WebAPISignData.AdvancedSignatureType.XAdES, data.AdvancedType);
            Assert.Equal(WebAPISignData.e_XAdESType.Enveloped, data.XAdESType);
            Assert.Equal("http://tsa.test", data.TSParams.Url);
            Assert.Equal("u", data.TSParams.User);
            Assert.Equal("p", data.TSParams.Password);
            Assert.True(data.TimeStampRequired);
            Assert.False(data.TimeStampAllowed);
            Assert.Equal("ABC", data.SigningCertID);
            Assert.True(data.SubstituteCertificateAllowed);
            Assert.Equal("Approval", data.Reason);
            Assert.Equal("Zagreb", data.Locality);
            // <noMessageBox/> turns messages off without requesting no-GUI mode.
            Assert.False(data.NoGUIRequested);
            Assert.False(data.MessagesAllowed);
            Assert.True(data.DetachedWindow);
            Assert.True(data.SkipLoginRequested);
            Assert.Equal(CertDlg.CertDlgOptions.CertificateType.QualifiedSigning, data.CertificateFilter.CertificateType);
        }

        [Theory]
        [InlineData("type='local'", "/tmp/a.pdf", WebAPIData.IOType.Local, "/tmp/a.pdf")]
        [InlineData("", "http://host.test/a.pdf", WebAPIData.IOType.URL, "http://host.test/a.pdf")]
        [InlineData("type='url'", "host.test/a.pdf", WebAPIData.IOType.URL, "https://host.test/a.pdf")]
        [InlineData("", "file:///tmp/b.pdf", WebAPIData.IOType.Local, "/tmp/b.pdf")]
        [InlineData("type='LOCAL'", "%LTDC_TEST_DIR%/c.pdf", WebAPIData.IOType.Local, "/tmp/ltdc/c.pdf")]
        public void InputTypeComesFromTheAttributeOrTheScheme(string attributes, string input, WebAPIData.IOType type, string resolved)
        {
            // This is set in every case and stays in the process after the test.
            Environment.SetEnvironmentVariable("LTDC_TEST_DIR", "/tmp/ltdc");
            var data = Read("sign", Input(input, attributes));
            Assert.Equal(type, data.InputType);
            Assert.Equal(resolved, data.Input);
        }

        /// <summary>
        /// An empty content type means PDF and case is ignored; an unknown one such as 'docx' gives
        /// Unknown, unlike the explicit 'other'.
        /// </summary>
        [Theory]
        [InlineData("", WebAPIData.IOFormat.PDF)]
        [InlineData("office", WebAPIData.IOFormat.OFFICE)]
        [InlineData("XML", WebAPIData.IOFormat.XML)]
        [InlineData("asic", WebAPIData.IOFormat.ASiC)]
        [InlineData("other", WebAPIData.IOFormat.Other)]
        [InlineData("docx", WebAPIData.IOFormat.Unknown)]
        public void InputFormatIsParsedIgnoringCase(string contentType, WebAPIData.IOFormat format)
        {
            Assert.Equal(format, Read("sign", Input("/tmp/a", "type='local' contentType='" + contentType + "'")).InputFormat);
        }

        /// <summary>
        /// Without a variant attribute, CAdES defaults to Enveloping, XAdES to Detached and ASiC.S
        /// to CAdES; the type name is read ignoring case.
        /// </summary>
        [Theory]
        [InlineData("<advanced type='cades' cadestype='detached'/>", WebAPISignData.AdvancedSignatureType.CAdES, "Detached")]
        [InlineData("<advanced type='CAdES'/>", WebAPISignData.AdvancedSignatureType.CAdES, "Enveloping")]
        [InlineData("<advanced type='xades' xadestype='enveloping'/>", WebAPISignData.AdvancedSignatureType.XAdES, "Enveloping")]
        [InlineData("<advanced type='xades'/>", WebAPISignData.AdvancedSignatureType.XAdES, "Detached")]
        [InlineData("<advanced type='asic.e' asicmeta='xades'/>", WebAPISignData.AdvancedSignatureType.ASiC_E, "XAdES")]
        [InlineData("<advanced type='asic.s' asicmeta='timestamp'/>", WebAPISignData.AdvancedSignatureType.ASiC_S, "TimeStamp")]
        [InlineData("<advanced type='asic.s'/>", WebAPISignData.AdvancedSignatureType.ASiC_S, "CAdES")]
        [InlineData("", WebAPISignData.AdvancedSignatureType.None, "")]
        public void AdvancedTypeAndItsVariant(string advanced, WebAPISignData.AdvancedSignatureType type, string variant)
        {
            var data = (WebAPISignData)Read("sign", Input("/tmp/a.pdf") + advanced);
            Assert.Equal(type, data.AdvancedType);
            // Reads the variant property that belongs to the type: the ASiC types share ASiCType,
            // and a task with no advanced element is compared with "".
            var read = type == WebAPISignData.AdvancedSignatureType.CAdES ? data.CAdESType.ToString()
                : type == WebAPISignData.AdvancedSignatureType.XAdES ? data.XAdESType.ToString()
                : type == WebAPISignData.AdvancedSignatureType.None ? "" : data.ASiCType.ToString();
            Assert.Equal(variant, read);
        }

        [Fact]
        public void SignTaskWithoutOutputOrTimestampKeepsTheDefaults()
        {
            var data = (WebAPISignData)Read("sign", Input("/tmp/a.pdf") + "<noGUI/>");
            Assert.Null(data.Output);
            Assert.Equal(WebAPIData.IOType.Unknown, data.OutputType);
            // Without a timestamp element the task does not override the timestamp, which stays
            // allowed and not required.
            Assert.False(data.IsOverridingTimeStamp);
            Assert.False(data.TimeStampRequired);
            Assert.True(data.TimeStampAllowed);
            Assert.True(data.NoGUIRequested);
        }

        [Fact]
        public void ChooseCertTaskReadsItsFormatAndRevocationSettings()
        {
            // A local helper that builds a choosecert task with an output, the given output format
            // and the given revocation attributes.
            WebAPIChooseCertData ChooseCert(string format, string revocation) => Assert.IsType<WebAPIChooseCertData>(Read("choosecert", "<output>"
                + B64("/tmp/chosen.xml") + "</output><ChooseCertProperties outputFormat='" + format + "'/><RevocationChecling " + revocation + "/>"));

            // The failure warning is read only when the check is allowed.
            var data = ChooseCert("json", "allow='false' allowFailureWarning='false'");
            Assert.Equal("/tmp/chosen.xml", data.Output);
            Assert.True(data.OutputInJSON);
            Assert.False(data.RevocationCheckSettings.Allow);
            Assert.True(data.RevocationCheckSettings.AllowFailureWarning);

            // 'yes' counts as allowed, and 'False' is read ignoring case.
            data = ChooseCert("xml", "allow='yes' allowFailureWarning='False'");
            Assert.False(data.OutputInJSON);
            Assert.True(data.RevocationCheckSettings.Allow);
            Assert.False(data.RevocationCheckSettings.AllowFailureWarning);

            var none = ChooseCert("xml", "").RevocationCheckSettings;
            // With neither attribute, both settings default to true.
            Assert.True(none.Allow && none.AllowFailureWarning);
        }

        [Fact]
        public void ChooseCertTaskWithoutOutputFails()
        {
            // Reading fails at once when the output element is missing.
            var ex = Assert.Throws<ArgumentNullException>(() => Read("choosecert", "<ChooseCertProperties/>"));
            Assert.Equal("output", ex.ParamName);
        }

        [Fact]
        public void VisualAndGetVersionTasksGetTheirClasses()
        {
            var visual = Assert.IsType<WebAPIVisualData>(Read("visual", Input("/tmp/v.pdf") + "<reason>Seen</reason>"));
            Assert.Equal("/tmp/v.pdf", visual.Input);
            Assert.Equal("Seen", visual.Reason);

            var version = Assert.IsType<WebAPIGetVersionData>(Read("getversion", "<output>" + B64("/tmp/version.txt") + "</output>"));
            // The version reported is that of the assembly holding WebAPITask.
            Assert.Equal(typeof(WebAPITask).Assembly.GetName().Version.ToString(), version.Version);
            Assert.Equal("/tmp/version.txt", version.Output);
        }

        [Fact]
        public void TaskErrorsAreReported()
        {
            // A task without a type attribute throws, naming 'type'.
            Assert.Equal("type", Assert.Throws<ArgumentNullException>(() => new WebAPITask(Xml("<task/>"), false)).ParamName);
            Assert.Null(Read("unknown", Input("/tmp/a.pdf")));
            // A sign task without an input throws ArgumentNullException for 'input'; a relative
            // path whose type is left to the scheme throws ArgumentException with the message
            // 'input'.
            Assert.Equal("input", Assert.Throws<ArgumentNullException>(() => Read("sign", "<output>" + B64("/tmp/o") + "</output>")).ParamName);
            Assert.Equal("input", Assert.Throws<ArgumentException>(() => Read("sign", Input("relative/a.pdf", ""))).Message);
        }

        [Fact]
        public void NoGUISignTaskNeedsACertificateAndAnOutput()
        {
            // A task with a certificate id read before must not break the next one without it.
            Read("sign", Input("/tmp/a.pdf") + "<certificate id='NOT-IN-ANY-STORE'/>");

            // Without a certificate the only compliance error is the missing certificate, even
            // though the output is also missing.
            var data = (WebAPISignData)Read("sign", Input("/tmp/a.pdf") + "<noGUI/>");
            Assert.False(data.NoGUICompliant);
            Assert.Equal(new[] { Resources.Error_WebAPI_NoGUICompliance_SigningCertificateNotSet }, data.NoGUIComplianceErrors);

            var chain = new TElMemoryCertStorage();
            chain.Add(TestCerts.El("plain"), false);
            // Once a chain is given the certificate error goes away, and the missing output is
            // reported.
            data.UpdateSigningCertificateChain(chain);
            Assert.False(data.NoGUICompliant);
            Assert.Equal(new[] { Resources.Error_WebAPI_NoGUICompliance_OutputNotSet }, data.NoGUIComplianceErrors);

            // Compliant as it is read: its certificate is in the store and it has an output.
            Assert.True(CertificateTests.Stores.Value);
            data = (WebAPISignData)Read("sign", Input("/tmp/a.pdf") + "<noGUI/><output>" + B64("/tmp/out.pdf") + "</output>"
                + "<certificate id='" + TestCerts.El("ana").CreateCertificateID() + "'/>");
            Assert.True(data.NoGUICompliant);
            // A compliant no-GUI task turns off errors, messages and warnings, and uses a detached
            // window.
            Assert.False(data.ErrorsAllowed || data.MessagesAllowed || data.WarningsAllowed);
            Assert.True(data.DetachedWindow);
        }
    }
}
