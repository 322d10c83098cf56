/*
 * Builds the settings of one sign task from its XML element, then carries its input through
 * download and preparation. The base constructor reads the certificate, timestamp, reason,
 * locality and no-GUI settings. This constructor then calls ParseInput, reads the first <advanced>
 * element to pick the signature format and subtype, calls ParseOutput(false), and checks no-GUI
 * compliance when that is requested. Download puts the input bytes in mData, or keeps the
 * exception instead of throwing it. PrepareForProcessing rethrows that exception or turns the
 * input into a local file. For a non-local input, Download must therefore run before
 * PrepareForProcessing.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using SBCustomCertStorage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LTDClient.Core.Properties;

namespace LTDClient.Core.CustomUrlScheme.WebAPI
{
    public class WebAPISignData : WebAPISigningData
    {
        /// <summary>
        /// The kind of signature placed inside an ASiC container, chosen from the asicmeta
        /// attribute.
        /// </summary>
        public enum ASiCSignatureType
        {
            CAdES,
            XAdES,
            TimeStamp
        }

        public enum e_XAdESType
        {
            Detached,
            Enveloped,
            Enveloping
        }

        public enum e_CAdESType
        {
            Detached,
            Enveloping
        }

        public enum AdvancedSignatureType
        {
            None,
            CAdES,
            XAdES,
            ASiC_E,
            ASiC_S
        }

        /// <summary>
        /// Holds the bytes returned by DownloadInput. It is null until Download succeeds and again
        /// after ReleaseData.
        /// </summary>
        protected byte[] mData;

        /// <summary>
        /// An enum field starts at its first value, so this is Detached until an &lt;advanced
        /// type="xades"&gt; element sets it.
        /// </summary>
        private e_XAdESType m_XAdESType;
        /// <summary>
        /// Starts as None and stays None when there is no &lt;advanced&gt; element or its type
        /// matches no branch below.
        /// </summary>
        private AdvancedSignatureType m_AdvancedType;
        private ASiCSignatureType m_ASiCType;
        private e_CAdESType m_CAdESType = e_CAdESType.Enveloping;
        /// <summary>
        /// Holds a failure from Download so that PrepareForProcessing can report it in its result,
        /// rather than Download throwing to its caller.
        /// </summary>
        private Exception m_LastException;

        private WebAPIFileInput m_PreparedLocalDocument;

        /// <summary>
        /// Returns 0 both before any download and after ReleaseData has cleared the bytes.
        /// </summary>
        public int DataLength
        {
            get
            {
                if (mData != null)
                {
                    return mData.Length;
                }
                return 0;
            }
        }

        public e_XAdESType XAdESType
        {
            get { return m_XAdESType; }
            private set { m_XAdESType = value; }
        }

        public e_CAdESType CAdESType
        {
            get { return m_CAdESType; }
            private set { m_CAdESType = value; }
        }

        public AdvancedSignatureType AdvancedType
        {
            get { return m_AdvancedType; }
            private set { m_AdvancedType = value; }
        }

        public ASiCSignatureType ASiCType
        {
            get { return m_ASiCType; }
            private set { m_ASiCType = value; }
        }

        public WebAPIFileInput PreparedLocalDocument
        {
            get { return m_PreparedLocalDocument; }
            protected set { m_PreparedLocalDocument = value; }
        }

        public WebAPISignData(XmlElement task, bool isPartOfBatch, WebAPIBatchData parent)
                : base(task, isPartOfBatch, parent)
        {
            ParseInput();

            // GetElementsByTagName searches all descendants of the task, and only the first match
            // is used.
            XmlNodeList nodes = task.GetElementsByTagName("advanced");
            if (nodes != null)
            {
                if (nodes.Count > 0)
                {
                    string attrValue = null;

                    // The value is lower-cased, so "CAdES" or "ASiC.E" match the comparisons
                    // below. A missing type attribute gives an empty string, which matches no
                    // branch and leaves AdvancedType at None.
                    string advType = (((XmlElement)nodes[0]).GetAttribute("type") ?? string.Empty).ToLower();
                    if (advType.Equals("cades"))
                    {
                        AdvancedType = AdvancedSignatureType.CAdES;

                        // XmlElement.GetAttribute returns an empty string for a missing attribute,
                        // so this null check passes. A missing or unknown cadestype then falls to
                        // Enveloping, and only "detached" (any case) selects Detached.
                        attrValue = ((XmlElement)nodes[0]).GetAttribute("cadestype");
                        if (attrValue != null)
                        {
                            if (attrValue.Equals("detached", StringComparison.OrdinalIgnoreCase))
                            {
                                CAdESType = e_CAdESType.Detached;
                            }
                            else
                            {
                                CAdESType = e_CAdESType.Enveloping;
                            }
                        }
                    }
                    else if (advType.Equals("xades"))
                    {
                        AdvancedType = AdvancedSignatureType.XAdES;

                        // A missing or unrecognised xadestype reaches the last branch and gives
                        // Detached.
                        attrValue = ((XmlElement)nodes[0]).GetAttribute("xadestype");
                        if (attrValue != null)
                        {
                            if (attrValue.Equals("enveloped", StringComparison.OrdinalIgnoreCase))
                            {
                                XAdESType = e_XAdESType.Enveloped;
                            }
                            else if (attrValue.Equals("enveloping", StringComparison.OrdinalIgnoreCase))
                            {
                                XAdESType = e_XAdESType.Enveloping;
                            }
                            else
                            {
                                XAdESType = e_XAdESType.Detached;
                            }
                        }
                    }
                    else if (advType.StartsWith("asic"))
                    {
                        // The container's inner signature type is read before the container kind.
                        // A missing or unknown asicmeta gives CAdES.
                        attrValue = ((XmlElement)nodes[0]).GetAttribute("asicmeta");
                        if (attrValue != null)
                        {
                            if (attrValue.Equals("xades", StringComparison.OrdinalIgnoreCase))
                            {
                                ASiCType = ASiCSignatureType.XAdES;
                            }
                            else if (attrValue.Equals("timestamp", StringComparison.OrdinalIgnoreCase))
                            {
                                ASiCType = ASiCSignatureType.TimeStamp;
                            }
                            else
                            {
                                ASiCType = ASiCSignatureType.CAdES;
                            }
                        }

                        // The whole lower-cased type must match exactly. A value such as "asic"
                        // alone sets ASiCType above but leaves AdvancedType unchanged.
                        if (advType.Equals("asic.e"))
                        {
                            AdvancedType = AdvancedSignatureType.ASiC_E;
                        }
                        else if (advType.Equals("asic.s"))
                        {
                            AdvancedType = AdvancedSignatureType.ASiC_S;
                        }
                    }
                }
            }

            // Runs after the advanced settings are read and before the compliance check, so that
            // check can see the Output value.
            ParseOutput(false);

            // CheckNoGUICompliance stores its outcome in NoGUICompliant, so the return value is
            // not needed here.
            if (NoGUIRequested)
            {
                CheckNoGUICompliance();
            }
        }

        /// <summary>
        /// Never lets an exception escape. A failed download is kept in m_LastException, and mData
        /// keeps its previous value.
        /// </summary>
        public override void Download()
        {
            try
            {
                Log("Downloading input data.");
                this.mData = DownloadInput();
            }
            catch (Exception ex)
            {
                this.m_LastException = ex;
            }
        }

        /// <summary>
        /// A local input is signed where it is; downloaded data is written to a temporary file
        /// first. A failed download gives a failed result.
        /// </summary>
        public override WebAPIBackgroundTaskResult PrepareForProcessing()
        {
            try
            {
                // Rethrowing the stored download error sends it into the catch below, where it is
                // logged and wrapped like any other preparation error.
                if (m_LastException != null)
                {
                    throw m_LastException;
                }
                if (InputType == IOType.Local)
                {
                    // The path is used as given, and the name is its last part; for example,
                    // C:\docs\a.pdf gives a.pdf.
                    PreparedLocalDocument = new WebAPIFileInput(Input, System.IO.Path.GetFileName(Input));
                }
                else
                {
                    string name = Util.ExtractFileName(Input, true, "");
                    // A fresh GUID keeps temporary files from colliding, and the extension of the
                    // name taken from Input is kept. For example, a name ending in .pdf gives a
                    // GUID-named .pdf file.
                    string path = Util.GetTempFile(Util.CreateGUIDString(), Util.ExtractExtension(name));
                    // Needs mData from Download. A null array makes WriteAllBytes throw, and the
                    // catch turns that into a failed result.
                    System.IO.File.WriteAllBytes(path, mData);
                    PreparedLocalDocument = new WebAPIFileInput(path, name);
                }
                Log("Input prepared: " + PreparedLocalDocument.Path);
                // A result built with a null exception stands for success.
                mPrepareResult = new WebAPIBackgroundTaskResult(null);
            }
            catch (Exception ex)
            {
                LogError("Could not prepare input: " + ex.Message);
                mPrepareResult = new WebAPIBackgroundTaskResult(ex);
            }
            // The same result is also kept in mPrepareResult, so callers that discard the return
            // value can still read it there.
            return mPrepareResult;
        }

        /// <summary>
        /// Clears only the downloaded bytes. PreparedLocalDocument and any file it points to are
        /// left as they are.
        /// </summary>
        public override void ReleaseData()
        {
            if (mData != null)
            {
                Log("WebAPISignData data released.");
                mData = null;
            }
        }
    }
}
