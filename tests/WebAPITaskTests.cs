using System;
using System.Text;
using System.Xml;
using LTDClient.Core.CustomUrlScheme.WebAPI;
using Xunit;

namespace LTDClient.Core.Tests
{
    public class WebAPITaskTests
    {
        internal static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        internal static XmlElement Xml(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void SignTaskReadsInputOutputAndAdvancedType()
        {
            var task = new WebAPITask(Xml("<task type='sign'><input type='local' contentType='xml'>" + B64("/tmp/in.xml") + "</input>"
                + "<output>" + B64("https://example.test/out") + "</output><advanced type='xades' xadestype='enveloped'/></task>"), false);

            var data = Assert.IsType<WebAPISignData>(task.Data);
            Assert.Equal("/tmp/in.xml", data.Input);
            Assert.Equal(WebAPIData.IOType.Local, data.InputType);
            Assert.Equal(WebAPIData.IOFormat.XML, data.InputFormat);
            Assert.Equal("https://example.test/out", data.Output);
            Assert.Equal(WebAPIData.IOType.URL, data.OutputType);
            Assert.Equal(WebAPISignData.AdvancedSignatureType.XAdES, data.AdvancedType);
            Assert.Equal(WebAPISignData.e_XAdESType.Enveloped, data.XAdESType);
        }
    }
}
