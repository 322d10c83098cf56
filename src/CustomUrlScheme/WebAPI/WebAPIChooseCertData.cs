/*
 * Describes a WebAPI task that lets the user choose a certificate. The constructor reads the
 * output format and an optional revocation-check override from child elements of the task element.
 * The download, preparation and release steps have empty bodies, and the task always reports that
 * it cannot run without a GUI.
 */
namespace LTDClient.Core.CustomUrlScheme.WebAPI
{
    using LTDClient.Core.ClassExtensions;
    using System;
    using System.Xml;

    public class WebAPIChooseCertData : WebAPIData
    {
        private RevocationCheckSettingsOverride _RevocationCheckSettings;
        private bool _OutputInJSON;

        public WebAPIChooseCertData(XmlElement task, bool isPartOfBatch, WebAPIBatchData parent) : base(task, isPartOfBatch, parent)
        {
            // Called before the task's own child elements are read.
            base.ParseOutput(true);
            XmlElement chooseCertProperties = task.GetFirstChildWithName("ChooseCertProperties");
            if (chooseCertProperties != null)
            {
                string outputFormat = chooseCertProperties.GetAttribute("outputFormat");
                // Only the text "JSON" in any letter case turns this on. A missing
                // ChooseCertProperties element or any other format leaves it false.
                this.OutputInJSON = "JSON".Equals(outputFormat, StringComparison.OrdinalIgnoreCase);
            }
            XmlElement revocationChecking = task.GetFirstChildWithName("RevocationChecling");
            if (revocationChecking != null)
            {
                this.RevocationCheckSettings = new RevocationCheckSettingsOverride(revocationChecking);
            }
        }

        public override void Download()
        {
        }

        /// <summary>
        /// Returns null; there is no preparation result for this task.
        /// </summary>
        public override WebAPIBackgroundTaskResult PrepareForProcessing()
        {
            return null;
        }

        public override void ReleaseData()
        {
        }

        public RevocationCheckSettingsOverride RevocationCheckSettings
        {
            get
            {
                return this._RevocationCheckSettings;
            }
            private set
            {
                this._RevocationCheckSettings = value;
            }
        }

        public bool OutputInJSON
        {
            get
            {
                return this._OutputInJSON;
            }
            private set
            {
                this._OutputInJSON = value;
            }
        }

        /// <summary>
        /// Always sets and returns false, regardless of the task's content.
        /// </summary>
        protected override bool CheckNoGUICompliance()
        {
            this.NoGUICompliant = false;
            return this.NoGUICompliant;
        }
    }
}
