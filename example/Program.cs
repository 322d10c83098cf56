using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using LTDClient.Core.CustomUrlScheme.WebAPI;
using Newtonsoft.Json;

namespace LTDClient.Core.Example
{
    /// <summary>
    /// The caller's part of a choosecert task: reads the task from the XML file named on the
    /// command line, lets the user choose a certificate, and hands the response to the task's
    /// output and status receiver.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var document = new XmlDocument();
            document.Load(args[0]);
            var data = (WebAPIChooseCertData)new WebAPITask(document.DocumentElement, false).Data;
            using (var dialog = new CertDlg(new CertDlg.CertDlgOptions { WebAPIFilter = data.CertificateFilter }))
            {
                var result = dialog.ShowDialog();
                var response = new WebAPIChooseCertResponseData();
                response.Set(result, result == DialogResult.OK ? dialog.SelectedCertificate : null);

                data.SignedOutputFile = Path.GetTempFileName();
                using (var writer = File.CreateText(data.SignedOutputFile))
                {
                    if (data.OutputInJSON)
                    {
                        writer.Write(JsonConvert.SerializeObject(response));
                    }
                    else
                    {
                        new XmlSerializer(typeof(WebAPIChooseCertResponseData)).Serialize(writer, response);
                    }
                }
                data.SigLogInfo.DetailedResult = WebAPIDetailedResult.OK;
                data.Finish(dialog);
            }
        }
    }
}
