using System.Xml;

namespace LTDClient.Core.CustomUrlScheme.WebAPI
{
    /// <summary>
    /// A getversion task: it answers with the library's version and needs no input.
    /// </summary>
    public class WebAPIGetVersionData : WebAPIData
    {
        public WebAPIGetVersionData(XmlElement task) : base(task, false, null)
        {
            ParseOutput(false);
        }

        public string Version => typeof(WebAPIGetVersionData).Assembly.GetName().Version.ToString();

        public override void Download()
        {
            // Nothing to download: the answer is the version.
        }

        public override WebAPIBackgroundTaskResult PrepareForProcessing()
        {
            mPrepareResult = new WebAPIBackgroundTaskResult(null);
            return mPrepareResult;
        }

        public override void ReleaseData()
        {
            // No data is held.
        }

        protected override bool CheckNoGUICompliance()
        {
            NoGUICompliant = true;
            return NoGUICompliant;
        }
    }
}
