/*
 * Wraps one XML <task> element. It reads the element's type attribute, case-insensitively, and
 * creates the matching WebAPIData subclass in Data. When asked to load at once, it either starts
 * the download for URL input or prepares any other input immediately. A type matching none of the
 * five known values leaves Data null without an error.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using LTDClient.Core.CustomUrlScheme.WebAPI;

namespace LTDClient.Core.CustomUrlScheme.WebAPI
{
    public class WebAPITask : CUSTask
    {
        public const string TYPE_SIGN = "sign";
        public const string TYPE_VISUAL = "visual";
        public const string TYPE_BATCH = "batch";
        public const string TYPE_CHOOSECERT = "choosecert";
        public const string TYPE_GETVERSION = "getversion";

        public const string PREFIX = "/webapi";
        public const string PARAM_VISUAL = "/webapi_visual";
        public const string PARAM_SIGN = "/webapi_sign";
        public const string PARAM_BATCH = "/webapi_batch";
        public const string PARAM_CHOOSECERT = "/webapi_choosecert";

        /// <summary>
        /// Holds the attribute value exactly as written, with its original casing.
        /// </summary>
        public string Type;

        public WebAPIData Data;

        private bool m_IsPartOfBatch = false;

        public WebAPITask(XmlElement task, bool loadDataImmediately, bool isPartOfBatch = false, WebAPIBatchData parent = null)
        {
            m_IsPartOfBatch = isPartOfBatch;
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            Type = task.GetAttribute("type");
            // GetAttribute returns an empty string for a missing attribute, so this also rejects a
            // task with no type.
            if (string.IsNullOrEmpty(Type))
            {
                throw new ArgumentNullException("type");
            }

            // The comparisons use the current culture and ignore case, so "Sign" selects
            // WebAPISignData.
            if (Type.Equals(WebAPITask.TYPE_VISUAL, StringComparison.CurrentCultureIgnoreCase))
            {
                Data = new WebAPIVisualData(task, isPartOfBatch, parent);
            }
            else if (Type.Equals(WebAPITask.TYPE_SIGN, StringComparison.CurrentCultureIgnoreCase))
            {
                Data = new WebAPISignData(task, isPartOfBatch, parent);
            }
            else if (Type.Equals(WebAPITask.TYPE_BATCH, StringComparison.CurrentCultureIgnoreCase))
            {
                Data = new WebAPIBatchData(task, isPartOfBatch, parent);
            }
            else if (Type.Equals(WebAPITask.TYPE_CHOOSECERT, StringComparison.CurrentCultureIgnoreCase))
            {
                Data = new WebAPIChooseCertData(task, isPartOfBatch, parent);
            }
            else if (Type.Equals(WebAPITask.TYPE_GETVERSION, StringComparison.CurrentCultureIgnoreCase))
            {
                // The version query is built from the task element alone and gets no batch
                // information.
                Data = new WebAPIGetVersionData(task);
            }

            // When this is false, the caller must run Download or PrepareForProcessing on Data
            // itself.
            if (loadDataImmediately && Data != null)
            {
                // Immediately trigger data downloading if required
                if (Data.InputType == WebAPIData.IOType.URL)
                {
                    this.Data.Download();
                }
                else
                {// If the data are provided inline, decode them immediately
                    // The result is not used here. WebAPISignData also keeps it in mPrepareResult.
                    WebAPIBackgroundTaskResult prepareResult = this.Data.PrepareForProcessing();
                }
            }
        }

        /// <summary>
        /// Returns the flag passed to the constructor.
        /// </summary>
        public bool IsPartOfBatch()
        {
            return m_IsPartOfBatch;
        }
    }
}
