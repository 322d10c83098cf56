/*
 * Abstract base for signing tasks that gathers the signing settings from either the parent batch
 * or the task's own XML. For the timestamp parameters, the certificate, reason and locality, the
 * batch value is used when it has one. For the no-GUI flag, any batch decides. Setting
 * SigningCertID looks the certificate up and caches its storage in a static dictionary shared by
 * every instance and keyed by certificate ID. SigningCertChain and SigningCert read only from that
 * cache. UpdateSigningCertificateChain adds a storage supplied by the caller and rechecks no-GUI
 * compliance. That check needs both a signing certificate and an output.
 */
using SBCustomCertStorage;
using SBX509;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using LTDClient.Core.ClassExtensions;
using LTDClient.Core.Properties;
using static LTDClient.Core.Util;

namespace LTDClient.Core.CustomUrlScheme.WebAPI
{
    public abstract class WebAPISigningData : WebAPIData
    {
        /// <summary>
        /// Names of the &lt;timestamp&gt; element and its attributes, as read in the constructor.
        /// </summary>
        protected const string XML_NODE_TIMESTAMP = "timestamp";
        protected const string XML_ATTR_TIMESTAMP_URL = "url";
        protected const string XML_ATTR_TIMESTAMP_LOGIN = "login";
        protected const string XML_ATTR_TIMESTAMP_PASSWORD = "password";
        protected const string XML_ATTR_TIMESTAMP_REQUIRED = "required";
        protected const string XML_ATTR_TIMESTAMP_ALLOWED = "allowed";

        /// <summary>
        /// Holds the batch's own instance when inherited, so every task of that batch refers to one
        /// shared object.
        /// </summary>
        public WebAPITimestampParams TSParams;

        /// <summary>
        /// Static, so one cache serves every signing task for the life of the process. It is
        /// created on first use, and nothing here removes entries.
        /// </summary>
        private static Dictionary<string, TElMemoryCertStorage> mCertStorages;

        /// <summary>
        /// UpdateSigningCertificateChain writes this field directly, which skips the lookup by ID
        /// that the property setter would start.
        /// </summary>
        private string _SigningCertID;
        private bool m_SubstituteCertificateAllowed;
        private string m_Reason;
        private string m_Locality;

        public string SigningCertID
        {
            get { return this._SigningCertID; }
            // Every assignment starts a cache lookup. Blank IDs and IDs already cached return at
            // once.
            protected set
            {
                this._SigningCertID = value;
                UpdateCertificateStorage();
            }
        }

        public bool SubstituteCertificateAllowed
        {
            get { return m_SubstituteCertificateAllowed; }
            protected set { m_SubstituteCertificateAllowed = value; }
        }

        /// <summary>
        /// Null while no certificate ID is set or no storage was found for it.
        /// </summary>
        public TElMemoryCertStorage SigningCertChain
        {
            get
            {
                if (mCertStorages != null && SigningCertID != null)
                {
                    TElMemoryCertStorage certStorage;
                    if (mCertStorages.TryGetValue(SigningCertID, out certStorage))
                    {
                        return certStorage;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Takes the first certificate of the cached chain as the signing certificate. It is null
        /// when there is no chain or the chain is empty.
        /// </summary>
        public TElX509Certificate SigningCert
        {
            get
            {
                TElMemoryCertStorage certStorage = this.SigningCertChain;
                if (certStorage != null)
                {
                    if (certStorage.Count > 0)
                    {
                        return certStorage.get_Certificates(0);
                    }
                }

                return null;
            }
        }

        public string Reason { get => m_Reason; protected set => m_Reason = value; }

        public string Locality { get => m_Locality; protected set => m_Locality = value; }

        /// <summary>
        /// True only when a timestamp URL is set and not blank; a URL of " " gives false.
        /// </summary>
        public bool IsOverridingTimeStamp
        {
            get
            {
                if (TSParams != null)
                {
                    return !string.IsNullOrWhiteSpace(TSParams.Url);
                }
                return false;
            }
        }

        public bool TimeStampRequired
        {
            get
            {
                if (TSParams != null)
                {
                    return TSParams.Required;
                }
                return false;
            }
        }

        /// <summary>
        /// With no timestamp parameters at all, timestamping counts as allowed.
        /// </summary>
        public bool TimeStampAllowed
        {
            get
            {
                return (TSParams == null || TSParams.Allowed);
            }
        }

        public WebAPISigningData(XmlElement task, bool isPartOfBatch, WebAPIBatchData batch)
                : base(task, isPartOfBatch, batch)
        {
            // Assigning null to SigningCertID runs UpdateCertificateStorage, which returns at once
            // for a blank ID.
            Reason = Locality = SigningCertID = null;

            XmlNodeList nodes = null;

            // Batch timestamp parameters replace the task's own <timestamp> element, which is then
            // not read.
            if (batch != null && batch.TSParams != null)
            {
                Log("Using batch TS params.");
                TSParams = batch.TSParams;
            }
            else
            {
                nodes = task.GetElementsByTagName(XML_NODE_TIMESTAMP);
                if (nodes != null)
                {
                    if (nodes.Count > 0)
                    {
                        XmlElement timestamp = (XmlElement)nodes[0];

                        bool timestampRequired = false;
                        // A missing attribute yields an empty string, so the parse fails and is
                        // logged. bool.TryParse leaves false on failure, so required then stays
                        // false.
                        string timestampRequiredValue = timestamp.GetAttribute(XML_ATTR_TIMESTAMP_REQUIRED);
                        if (timestampRequiredValue != null)
                        {
                            if (!bool.TryParse(timestampRequiredValue, out timestampRequired))
                            {
                                Log("Wrong or missing value in <timestamp> XML tag attribute '" + XML_ATTR_TIMESTAMP_REQUIRED + "': " + timestampRequiredValue + ".");
                            }
                        }
                        Log("Timestamp required: " + timestampRequired.ToString());

                        // Allowed defaults to true. A failed parse writes false only into
                        // boolAllowedValue, so a missing or malformed value keeps true.
                        bool allowed = true;
                        string allowedValue = timestamp.GetAttribute(XML_ATTR_TIMESTAMP_ALLOWED);
                        if (bool.TryParse(allowedValue, out bool boolAllowedValue))
                        {
                            allowed = boolAllowedValue;
                        }
                        else
                        {
                            Log("Wrong or missing value in <timestamp> XML tag attribute '" + XML_ATTR_TIMESTAMP_ALLOWED + "': " + allowedValue + ".");
                        }
                        Log("Timestamp allowed: " + allowed.ToString());

                        // Missing url, login or password attributes are passed on as empty
                        // strings.
                        TSParams = new WebAPITimestampParams(timestamp.GetAttribute(XML_ATTR_TIMESTAMP_URL),
                                    timestamp.GetAttribute(XML_ATTR_TIMESTAMP_LOGIN),
                                    timestamp.GetAttribute(XML_ATTR_TIMESTAMP_PASSWORD),
                                    timestampRequired,
                                    allowed);
                    }
                }
            }

            // A batch certificate ID is used only when it is not blank, and the batch's
            // substitution flag comes with it.
            if (batch != null && !string.IsNullOrWhiteSpace(batch.SigningCertID))
            {
                Log("SigningCertID inherited from batch data: " + batch.SigningCertID + ".");
                SigningCertID = batch.SigningCertID;
                SubstituteCertificateAllowed = batch.SubstituteCertificateAllowed;
            }
            else
            {
                nodes = task.GetElementsByTagName("certificate");
                if (nodes != null && nodes.Count > 0)
                {
                    XmlElement elementCertificate = (XmlElement)nodes[0];

                    // Goes through the property setter, so the certificate storage is looked up
                    // here. A missing id attribute gives an empty string, and no lookup happens.
                    SigningCertID = elementCertificate.GetAttribute("id");

                    bool allowSubstitutedCert;
                    // Substitution changes only when the attribute parses as a boolean. Otherwise
                    // it keeps its default of false.
                    if (bool.TryParse(elementCertificate.GetAttribute("substituteallowed"), out allowSubstitutedCert))
                    {
                        SubstituteCertificateAllowed = allowSubstitutedCert;
                    }

                    Log($"Certificate ID is set to {Util.StringValueOrNullStr(SigningCertID)}; substitution is {SubstituteCertificateAllowed}");
                }
            }

            // Unlike the certificate check, any non-null batch reason wins, an empty one included.
            if (batch != null && batch.Reason != null)
            {
                Log("Reason inherited from batch: " + batch.Reason + ".");
                Reason = batch.Reason;
            }
            else
            {
                nodes = task.GetElementsByTagName("reason");
                if (nodes != null)
                {
                    if (nodes.Count > 0)
                    {
                        XmlElement elementReason = (XmlElement)nodes[0];
                        // The reason is the element's whole InnerText, including any whitespace
                        // around it.
                        Reason = elementReason.InnerText;
                        Log("Reason set to: " + Reason + ".");
                    }
                }
            }

            if (batch != null && batch.Locality != null)
            {
                Log("Locality inherited from batch: " + batch.Locality + ".");
                Locality = batch.Locality;
            }
            else
            {
                nodes = task.GetElementsByTagName("locality");
                if (nodes != null && nodes.Count > 0)
                {
                    XmlElement elementLoc = (XmlElement)nodes[0];
                    Locality = elementLoc.InnerText;
                    Log("Locality set to " + Locality + ".");
                }
            }

            // Any batch decides the no-GUI flag, whatever the task's own <noGUI> says.
            if (batch != null)
            {
                Log("NoGUIRequested inherited from the batch.");
                this.NoGUIRequested = batch.NoGUIRequested;
            }
            else
            {
                nodes = task.GetElementsByTagName("noGUI");
                // The mere presence of a <noGUI> element turns no-GUI on; its content and
                // attributes are not read.
                this.NoGUIRequested = (nodes != null && nodes.Count > 0);
                if (NoGUIRequested)
                {
                    Log("NoGUIRequested read from <noGUI> tag.");
                }
            }
        }

        /// <summary>
        /// Looks each ID up at most once while it succeeds. A failed lookup is not cached, so the
        /// same ID is searched again the next time it is assigned.
        /// </summary>
        private void UpdateCertificateStorage()
        {
            if (string.IsNullOrWhiteSpace(_SigningCertID))
            {
                return;
            }

            if (mCertStorages == null)
            {
                mCertStorages = new Dictionary<string, TElMemoryCertStorage>();
            }

            if (mCertStorages.ContainsKey(_SigningCertID))
            {
                return;
            }

            Log("Trying to find the cert storage associated with the user specified certificate - " + _SigningCertID + ".");

            // The storage returned by CertDlg.FindLocalCertificateById is cached only when it is
            // not null.
            TElMemoryCertStorage certStorage = CertDlg.FindLocalCertificateById(_SigningCertID, true);

            if (certStorage != null)
            {
                mCertStorages.Add(SigningCertID, certStorage);
            }
        }

        /// <summary>
        /// Lets a caller set the chain directly. The ID comes from the first certificate, and
        /// nothing changes for a null or empty storage.
        /// </summary>
        public void UpdateSigningCertificateChain(TElMemoryCertStorage certStorage)
        {
            if (certStorage == null || certStorage.Count == 0)
            {
                return;
            }

            _SigningCertID = certStorage.get_Certificates(0).CreateCertificateID();

            if (mCertStorages == null)
            {
                mCertStorages = new Dictionary<string, TElMemoryCertStorage>();
            }

            // When this ID is already cached, the cached storage stays in use, the passed one is
            // ignored, and compliance is not rechecked.
            if (mCertStorages.ContainsKey(_SigningCertID))
            {
                return;
            }

            Log($"Will use the cert storage consisting of {certStorage.Count} certificate(s) for signing, {certStorage.JoinToString()}.");

            mCertStorages.Add(_SigningCertID, certStorage);

            // SigningCert can now resolve through the cache, so the no-GUI state is evaluated
            // again.
            CheckNoGUICompliance();
        }

        /// <summary>
        /// Returns false when no GUI is requested. Previous errors are cleared, then at most one is
        /// added. The certificate is checked before the output, so when both are missing only the
        /// certificate error is reported. A batch always passes.
        /// </summary>
        protected override bool CheckNoGUICompliance()
        {
            bool result = false;

            try
            {
                if (NoGUIRequested)
                {
                    ClearNoGUIComplianceErrors();

                    if (this is WebAPIBatchData)
                    {
                        result = true;
                    }
                    else if (SigningCert == null)
                    {
                        AddNoGUIComplianceError(Resources.Error_WebAPI_NoGUICompliance_SigningCertificateNotSet);
                    }
                    else if (string.IsNullOrEmpty(Output))
                    {
                        AddNoGUIComplianceError(Resources.Error_WebAPI_NoGUICompliance_OutputNotSet);
                    }
                    else
                    {
                        result = true;
                    }
                }

                return result;
            }
            finally
            {
                // The finally block updates NoGUICompliant on every exit. If an exception escapes,
                // it is set to false.
                NoGUICompliant = result;
            }
        }

        /// <summary>
        /// Picks the batch-wide message when this task belongs to a batch or is one, and returns
        /// the answer from the Yes/No box.
        /// </summary>
        public DialogResult DisplayCertificateSubstitutionDialog(Form form)
        {
            string errorMessage = (this.IsPartOfBatch || this is WebAPIBatchData)
                ? Resources.Error_WebAPI_CertificateNotFound_SelectDifferent_WholeBatch
                : Resources.Error_WebAPI_CertificateNotFound_SelectDifferent_SingleDocument;

            return Util.ShowMessage(form, errorMessage, Resources.Error, MessageBoxButtons.YesNo, MessageBoxIcon.Error);
        }
    }
}
