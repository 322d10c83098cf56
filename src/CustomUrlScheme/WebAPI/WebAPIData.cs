/*
 * Carries one signing job, described by an XML task element from the custom URL scheme, from
 * parsing through download, upload and status reporting. The constructor reads job-wide switches
 * (timeout, message boxes, certificate filter, detached window and skip login) and then the status
 * receiver. ParseInput and ParseOutput are protected and are not called in this class. Input,
 * output and status receiver values arrive Base64-encoded, and ParseIOType classifies each one as
 * a local path or a URL. Once SignedOutputFile and SigLogInfo.DetailedResult are set, Finish or
 * FinishAsync delivers the file, writes the status and calls ReleaseData as the last step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using LTDClient.Core.ClassExtensions;
using LTDClient.Core.Subclasses;
using Dalvavia.Generators;

namespace LTDClient.Core.CustomUrlScheme.WebAPI
{
    public abstract class WebAPIData
    {
        /// <summary>
        /// Says where an input, output or status receiver lives. Unknown is the default. For
        /// output, Unknown makes Finish ask the user for a save location. For input, ParseInput
        /// rejects it.
        /// </summary>
        public enum IOType
        {
            Unknown,
            Local,
            URL
        };

        /// <summary>
        /// The document kind that ParseInputFormat takes from the input's file-type attribute.
        /// CreateUploadErrorText uses it to choose between a document-upload and a data-upload
        /// error text.
        /// </summary>
        public enum IOFormat
        {
            Unknown,
            PDF,
            OFFICE,
            XML,
            ASiC,
            Other
        };

        /// <summary>
        /// An upload that returns this status marks the batch as to be stopped, and
        /// ShouldTerminateBatch compares UploadStatusCode against it. It is a client-error code, so
        /// HttpWebRequest throws a WebException for it. Finish and FinishAsync therefore read the
        /// value from the exception's response, not from Upload.
        /// </summary>
        public const Int32 BATCH_TERMINATING_UPLOAD_STATUS_CODE = 499;
        public const String PIN_CACHE_MODE_ELEMENT = "pinCache";
        public const String PIN_CACHE_MODE_ATTIRIBUTE = "mode";

        private XmlElement task;
        private Boolean isPartOfBatch;
        private String input;
        /// <summary>
        /// The three permission flags start true. In this class only the constructor
        /// (MessagesAllowed) and the NoGUICompliant setter (all three) change them.
        /// </summary>
        private Boolean messagesAllowed = true;
        private Boolean warningsAllowed = true;
        private Boolean errorsAllowed = true;
        private String output;
        private String statusReceiver;
        private IOType inputType;
        private IOType outputType;
        private IOType statusReceiverType;
        private IOFormat inputFormat;
        private String inputFormatRaw;
        private String inputContentType;
        /// <summary>
        /// Certificate selection rules. They come from the batch parent when it has a filter,
        /// otherwise from the task's own certificate-filter element. The field stays null when
        /// neither supplies one.
        /// </summary>
        private WebAPICertificateFilter certificateFilter;
        private String mID;
        private Boolean detachedWindow;
        /// <summary>
        /// Holds -1 when no HTTP status has been read yet, or when a failed upload produced no
        /// response. Otherwise it holds the status of the last upload attempt.
        /// </summary>
        private Int32 mUploadStatusCode = -1;
        private Boolean noGUIRequested;
        /// <summary>
        /// Starts true without passing through the NoGUICompliant setter, so this initial value
        /// does not switch off the visual flags.
        /// </summary>
        private Boolean noGUICompliant = true;
        /// <summary>
        /// AddNoGUIComplianceError creates this list, so it stays null until the first error is
        /// added.
        /// </summary>
        private List<String> noGUIComplianceErrors;
        private Boolean skipLoginRequested;

        /// <summary>
        /// Holds what preparation produced, and IsPrepared tests it for null. Nothing in this class
        /// assigns it.
        /// </summary>
        protected WebAPIBackgroundTaskResult mPrepareResult;

        /// <summary>
        /// Derived types implement these. Finish and FinishAsync call ReleaseData on every path,
        /// after the status has been written.
        /// </summary>
        public abstract void Download();
        public abstract WebAPIBackgroundTaskResult PrepareForProcessing();
        public abstract void ReleaseData();

        /// <summary>
        /// Path of the signed file to deliver. The constructor sets it to null. Finish, FinishAsync
        /// and SaveLocal read it as the source of the copy or upload.
        /// </summary>
        public String SignedOutputFile;
        /// <summary>
        /// Shared result record. DetailedResult drives HasResult and the status text sent by
        /// WriteStatus. SetOutputFile records where the signed file ended up.
        /// </summary>
        public WSSignatureLogInfo SigLogInfo;

        /// <summary>
        /// Connection timeout in milliseconds. Zero or less means no timeout is set on
        /// HttpWebRequest, so its default applies.
        /// </summary>
        private Int32 mServerConnectionTimeoutMillis = -1;

        /// <summary>
        /// Reads job-wide settings from the task in a fixed order, then parses the status receiver.
        /// A batch member (non-null parent) inherits three things from the parent: its timeout, its
        /// certificate filter when it has one, and a disabled message setting. A standalone task
        /// reads its timeout from the registry instead. Input and output are not parsed here.
        /// </summary>
        public WebAPIData(XmlElement task , Boolean isPartOfBatch , WebAPIBatchData parent)
        {
            Util.CheckInitialized();

            // The ID is assigned before any logging, because Log prefixes every line with it.
            ID = Dalvavia.Generators.ID.GenerateHex(4, false, true);

            Logger.Log("Initializing " + GetType().Name + " [" + ID, Logger.Verbosity.DEFAULT);
            this.Log(task.OuterXml);

            // Created up front so that HasResult and WriteStatus always have a record to read,
            // even for a task that sets nothing else.
            SigLogInfo = new WSSignatureLogInfo();

            this.task = task;
            this.isPartOfBatch = isPartOfBatch;

            SignedOutputFile = null;

            // With a null task, every task-driven setting keeps its field default, and
            // ParseStatusReceiver returns at once.
            if (this.task != null)
            {
                if (parent != null)
                {
                    mServerConnectionTimeoutMillis = parent.GetTimeout();
                }
                else
                {
                    TryReadGlobalTimeoutFromRegistry();
                }

                XmlNodeList tmp;
                // Messages follow the task's own no-message-box element unless the parent has
                // already disabled them. The element's presence alone turns them off. Example: the
                // parent allows messages and the task contains the element, so MessagesAllowed
                // becomes false. If the parent disallows messages, the child is false whatever its
                // task says.
                if (parent == null || parent.MessagesAllowed)
                {
                    tmp = this.task.GetElementsByTagName(HweiParamValue.WSSLIPS_PARAM_NO_MESSAGE_BOX);
                    MessagesAllowed = Util.IsNullOrEmpty(tmp);
                    if (!MessagesAllowed) this.Log("Messages not allowed!");
                }
                else
                {
                    this.Log("Taking message box setting from batch element");
                    MessagesAllowed = parent.MessagesAllowed;
                }

                // A parent filter wins over any filter in the task. When the task supplies its
                // own, only the first matching element is used.
                if (parent?.CertificateFilter != null)
                {
                    this.Log("Taking certificate filter from batch element!");
                    CertificateFilter = parent.CertificateFilter;
                }
                else
                {
                    tmp = task.GetElementsByTagName(HweiParamValue.WSSLIPS_PARAM_CERTIFICATE_FILTER);
                    if (!Util.IsNullOrEmpty(tmp))
                    {
                        CertificateFilter = new WebAPICertificateFilter(tmp[0] as XmlElement);
                    }
                }

                // The mere presence of the element switches on detached mode. The property is set
                // for batch members too; only the log text differs between the two cases.
                tmp = this.task.GetElementsByTagName(HweiParamValue.WSSLIPS_PARAM_DETACHED_WINDOW);
                DetachedWindow = !Util.IsNullOrEmpty(tmp);
                if (DetachedWindow)
                {
                    if (isPartOfBatch)
                    {
                        this.Log("The detached window setting is ignored from batch jobs - use it in the <BatchJob M=\"yourbatch.xml\" Detached=\"True\" />");
                    }
                    else
                    {
                        this.Log("Running in detached window mode! This means, that the application will not be minimized to the system tray after the file is signed and its window will not close upon successful signing/upload.");
                    }
                }

                // Skip login is also requested by the element's presence, regardless of its
                // content.
                tmp = this.task.GetElementsByTagName(HweiParamValue.WSSLIPS_PARAM_SKIP_LOGIN);
                skipLoginRequested = (tmp != null && tmp.Count > 0);
                if (skipLoginRequested) this.Log("Skipping login requested!");
            }

            // Called even for a null task, in which case it returns immediately.
            ParseStatusReceiver();
        }

        /// <summary>
        /// Tries the machine-wide registry key first. It falls back to the per-user key only when
        /// the machine value is not positive. Both lookups default to -1, so with neither value
        /// defined no request timeout is applied. Example: a machine value of 0 and a user value of
        /// 30000 gives 30000 ms.
        /// </summary>
        private void TryReadGlobalTimeoutFromRegistry()
        {
            mServerConnectionTimeoutMillis = (Int32) Util.Registry_GetValue_Safe(
                Constants.Registry.Keys.Machine.SIGNER, Constants.Registry.Names.TIMEOUT,
                defValue: -1, warnToLogIfNoDefinition: false);
            if (mServerConnectionTimeoutMillis > 0)
            {
                this.Log(string.Format("Taking global timeout value from registry: {0} ms",
                    mServerConnectionTimeoutMillis));
            }
            else
            {
                mServerConnectionTimeoutMillis = (Int32)Util.Registry_GetValue_Safe(
                    Constants.Registry.Keys.User.SIGNER, Constants.Registry.Names.TIMEOUT,
                    defValue: -1, warnToLogIfNoDefinition: false);
                if (mServerConnectionTimeoutMillis > 0)
                {
                    this.Log(string.Format("Taking global timeout value from user registry: {0} ms",
                        mServerConnectionTimeoutMillis));
                }
            }
        }

        public Boolean IsPartOfBatch
        {
            get
            {
                return isPartOfBatch;
            }

            private set
            {
                isPartOfBatch = value;
            }
        }

        /// <summary>
        /// Set only by ParseInput, which stores the decoded and then normalised location.
        /// </summary>
        public String Input
        {
            get
            {
                return input;
            }

            private set
            {
                input = value;
            }
        }

        public Boolean MessagesAllowed
        {
            get
            {
                return messagesAllowed;
            }

            private set
            {
                messagesAllowed = value;
            }
        }

        public Boolean WarningsAllowed
        {
            get
            {
                return warningsAllowed;
            }

            private set
            {
                warningsAllowed = value;
            }
        }

        public Boolean ErrorsAllowed
        {
            get
            {
                return errorsAllowed;
            }

            private set
            {
                errorsAllowed = value;
            }
        }

        /// <summary>
        /// Set only by ParseOutput. It stays null when the task has no output element.
        /// </summary>
        public String Output
        {
            get
            {
                return output;
            }

            private set
            {
                output = value;
            }
        }

        public String StatusReceiver
        {
            get
            {
                return statusReceiver;
            }

            private set
            {
                statusReceiver = value;
            }
        }

        public IOType InputType
        {
            get
            {
                return inputType;
            }

            private set
            {
                inputType = value;
            }
        }

        public IOType OutputType
        {
            get
            {
                return outputType;
            }

            private set
            {
                outputType = value;
            }
        }

        public IOType StatusReceiverType
        {
            get
            {
                return statusReceiverType;
            }

            private set
            {
                statusReceiverType = value;
            }
        }

        public IOFormat InputFormat
        {
            get
            {
                return inputFormat;
            }

            private set
            {
                inputFormat = value;
            }
        }

        public String InputFormatRaw
        {
            get
            {
                return inputFormatRaw;
            }

            private set
            {
                inputFormatRaw = value;
            }
        }

        /// <summary>
        /// Filled from the Content-Type response header by DownloadFromUrl. It stays null until a
        /// download has run.
        /// </summary>
        public String InputContentType
        {
            get
            {
                return inputContentType;
            }

            private set
            {
                inputContentType = value;
            }
        }

        public WebAPICertificateFilter CertificateFilter
        {
            get
            {
                return certificateFilter;
            }

            private set
            {
                certificateFilter = value;
            }
        }

        public String ID
        {
            get
            {
                return mID;
            }

            private set
            {
                mID = value;
            }
        }

        public Boolean DetachedWindow
        {
            get
            {
                return detachedWindow;
            }

            private set
            {
                detachedWindow = value;
            }
        }

        /// <summary>
        /// The setter is protected so that derived types can record a status. Here it is set by
        /// Upload on success, and by Finish or FinishAsync after a failed upload.
        /// </summary>
        public Int32 UploadStatusCode
        {
            get
            {
                return mUploadStatusCode;
            }

            protected set
            {
                mUploadStatusCode = value;
            }
        }

        /// <summary>
        /// True only when the last recorded status is 499. After a failed upload, Finish and
        /// FinishAsync use it to decide whether to offer a local save.
        /// </summary>
        public Boolean ShouldTerminateBatch => UploadStatusCode == WebAPIData.BATCH_TERMINATING_UPLOAD_STATUS_CODE;

        public Boolean NoGUIRequested
        {
            get
            {
                return noGUIRequested;
            }

            protected set
            {
                noGUIRequested = value;
            }
        }

        public Boolean NoGUICompliant
        {
            get
            {
                return noGUICompliant;
            }

            // Setting true forces detached mode and switches off messages, warnings and errors, so
            // error dialogs guarded by ErrorsAllowed are no longer shown. Setting false only
            // stores the flag and does not turn the visual flags back on.
            protected set
            {
                if (value)
                {
                    this.Log("Job is 'NoGUI' compliant, disabling all visual elements");
                    DetachedWindow = true;
                    MessagesAllowed = false;
                    WarningsAllowed = false;
                    ErrorsAllowed = false;
                }
                noGUICompliant = value;
            }
        }

        public List<String> NoGUIComplianceErrors
        {
            get
            {
                return noGUIComplianceErrors;
            }

            private set
            {
                noGUIComplianceErrors = value;
            }
        }

        public Boolean SkipLoginRequested
        {
            get
            {
                return skipLoginRequested;
            }

            private set
            {
                skipLoginRequested = value;
            }
        }

        /// <summary>
        /// Finish and FinishAsync deliver the signed file only when this returns true for OK.
        /// </summary>
        public Boolean HasResult(WebAPIDetailedResult value)
        {
            return SigLogInfo.DetailedResult.Equals(value);
        }

        /// <summary>
        /// Reads the first input child of the task, decodes it, classifies it, normalises it and,
        /// for non-batch jobs, parses its file type. Any failure inside, including invalid Base64
        /// or an Unknown type, is logged and rethrown as ArgumentException named after the input
        /// parameter. A missing element or an empty decoded value ends in ArgumentNullException
        /// instead. A null task returns without any checks.
        /// </summary>
        protected void ParseInput()
        {
            if (task == null)
            {
                return;
            }

            XmlElement tmp = task.GetFirstChildWithName(HweiParamValue.WSSLIPS_PARAM_INPUT);
            if (tmp != null)
            {
                try
                {
                    Input = Base64ToString(tmp.InnerText);
                    this.Log("Raw input from SiL: " + Input);
                    InputType = ParseIOType(tmp.GetAttribute(HweiParamValue.ATTRIBUTE_IO_TYPE), Input);
                    // An Unknown location can be neither fetched nor opened. It is raised as
                    // FormatException so the catch below converts it.
                    if (InputType == IOType.Unknown)
                    {
                        throw new FormatException(HweiParamValue.WSSLIPS_PARAM_INPUT);
                    }
                    this.Log("Determined input type: " + InputType);
                    if (InputType == IOType.Local)
                    {
                        // Environment variables are expanded first, so %TEMP% resolves to the
                        // current user's temporary folder.
                        Input = Environment.ExpandEnvironmentVariables(Input);
                        try
                        {
                            var inputUri = new Uri(Input);
                            if (!string.IsNullOrEmpty(inputUri?.LocalPath))
                            {
                                Input = inputUri.LocalPath;
                            }
                        }
                        catch (Exception) {}
                    }
                    else if (InputType == IOType.URL)
                    {
                        if (!string.IsNullOrEmpty(Input))
                        {
                            //Check if we dont have weeb prefix, if we dont set it to http+https, just for sure
                            if (!HasWebScheme(Input))
                            {
                                this.LogWarning("The scheme is not specified! Will default to http+https.");
                                Input = Common.HTTPS_SCHEME + Input;
                            }
                        }
                    }
                    this.Log("Final input: " + Input);
                    // Batch jobs skip file-type parsing here, so for them InputFormat stays
                    // Unknown and InputFormatRaw stays null.
                    if (this is WebAPIBatchData == false)
                    {
                        InputFormat = ParseInputFormat(tmp.GetAttribute(HweiParamValue.ATTRIBUTE_FILE_TYPE));
                        // The log reads InputFormatRaw, which ParseInputFormat has just stored.
                        this.Log(string.Format("Input contentType \"{0}\" parsed to: {1}",
                            InputFormatRaw, InputFormat));
                    }
                }
                catch (Exception e)
                {
                    LogError("Could not parse input file: " + e.Message);
                    throw new ArgumentException(HweiParamValue.WSSLIPS_PARAM_INPUT);
                }
            }
            // Also reached when the input element is absent, because Input then keeps its earlier
            // value, normally null.
            if (string.IsNullOrEmpty(Input))
            {
                throw new ArgumentNullException(HweiParamValue.WSSLIPS_PARAM_INPUT);
            }
        }

        /// <summary>
        /// True only for a non-empty string that has an http or https scheme, as judged by the
        /// string extensions.
        /// </summary>
        protected static Boolean HasWebScheme(String str)
        {
            return string.IsNullOrEmpty(str) == false && (str.HasHttpScheme() || str.HasHttpsScheme());
        }

        protected static Boolean HasFileScheme(String str)
        {
            return string.IsNullOrEmpty(str) == false && str.StartsWith("file", StringComparison.OrdinalIgnoreCase);
        }

        public IOType ParseIOType(String type, String io)
        {
            IOType result = IOType.Unknown;

            if (!string.IsNullOrEmpty(type))
            {
                if (type.Equals(HweiParamValue.ATTRIBUTE_IO_TYPE_LOCAL, StringComparison.OrdinalIgnoreCase))
                {
                    result = IOType.Local;
                }
                else if (type.Equals(HweiParamValue.ATTRIBUTE_IO_TYPE_URL, StringComparison.OrdinalIgnoreCase))
                {
                    result = IOType.URL;
                }
            }

            if (string.IsNullOrEmpty(io) == false)
            {
                if (HasWebScheme(io) || io.StartsWith(Common.SECURE_APP_URL_SCHEME, StringComparison.OrdinalIgnoreCase ))
                {
                    if (result != IOType.URL) result = IOType.URL;
                }
                else if (HasFileScheme(io) && result != IOType.Local)
                {
                    result = IOType.Local;
                }
            }

            return result;
        }

        /// <summary>
        /// Maps the file-type attribute case-insensitively and stores the raw text in
        /// InputFormatRaw, even when the result is Unknown. A missing, empty or whitespace-only
        /// attribute counts as PDF. A non-empty value that matches none of the known names gives
        /// Unknown.
        /// </summary>
        public IOFormat ParseInputFormat(String format)
        {
            var result = IOFormat.Unknown;
            InputFormatRaw = format;

            if (string.IsNullOrWhiteSpace(format) ||
                format.Equals(HweiParamValue.ATTRIBUTE_FILE_TYPE_PDF, StringComparison.OrdinalIgnoreCase))
            {
                result = IOFormat.PDF;
            }
            else if (format.Equals(HweiParamValue.ATTRIBUTE_FILE_TYPE_OTHER, StringComparison.OrdinalIgnoreCase))
            {
                result = IOFormat.Other;
            }
            else if (format.Equals(HweiParamValue.ATTRIBUTE_FILE_TYPE_CAMEL_OFFICE,
                StringComparison.OrdinalIgnoreCase))
            {
                result = IOFormat.OFFICE;
            }
            else if (format.Equals(HweiParamValue.ATTRIBUTE_FILE_TYPE_LOWER_XML, StringComparison.OrdinalIgnoreCase))
            {
                result = IOFormat.XML;
            }
            else if (format.Equals(HweiParamValue.ATTRIBUTE_FILE_TYPE_ASIC, StringComparison.OrdinalIgnoreCase))
            {
                result = IOFormat.ASiC;
            }

            return result;
        }

        /// <summary>
        /// Decodes and classifies output the same way ParseInput does input, but more leniently.
        /// Exceptions are only logged, an Unknown type is accepted, and Local values are expanded
        /// but not passed through Uri. bIsCritical decides whether a missing or empty result throws
        /// ArgumentNullException. When it is false, an absent output leaves OutputType Unknown, and
        /// Finish then asks the user where to save.
        /// </summary>
        protected void ParseOutput(Boolean bIsCritical)
        {
            if (task == null)
            {
                return;
            }

            XmlElement tmp = task.GetFirstChildWithName(HweiParamValue.WSSLIPS_PARAM_OUTPUT);
            if (tmp != null)
            {
                try
                {
                    Output = Base64ToString(tmp.InnerText);
                    this.Log("Raw output from SiL: " + Output);
                    OutputType = ParseIOType(tmp.GetAttribute(HweiParamValue.ATTRIBUTE_IO_TYPE), Output);
                    this.Log("Determined output type: " + OutputType);
                    if (OutputType == IOType.Local)
                    {
                        Output = Environment.ExpandEnvironmentVariables(Output);
                    }
                    else if (OutputType == IOType.URL)
                    {
                        // The same scheme defaulting as for input.
                        if (!HasWebScheme(Output))
                        {
                            this.LogWarning("The scheme is not specified! Will default to http+https.");
                            Output = Common.HTTPS_SCHEME + Output;
                        }
                    }
                }
                catch (Exception e)
                {
                    LogError("Could not parse input file: " + e.Message);
                }
            }
            if (String.IsNullOrEmpty(Output) && bIsCritical)
            {
                throw new ArgumentNullException(HweiParamValue.WSSLIPS_PARAM_OUTPUT);
            }
        }

        /// <summary>
        /// Expects Input to be an http or https URL, because DownloadFromUrl casts the created
        /// request to HttpWebRequest.
        /// </summary>
        protected Byte[] DownloadInput()
        {
            return DownloadFromUrl(Input);
        }

        /// <summary>
        /// Performs a GET and returns the whole body as a byte array. As a side effect it records
        /// the response Content-Type in InputContentType. The request carries the timeout when it
        /// is positive, proxy settings from Util.ApplyProxy, the app user agent, and the job ID in
        /// X-LTDC-ID. Errors are not caught here: a non-success status surfaces as WebException
        /// from GetResponse.
        /// </summary>
        protected Byte[] DownloadFromUrl(String url)
        {
            Byte[] result = null;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            if (mServerConnectionTimeoutMillis > 0)
            {
                this.Log(string.Format("Setting exposed GateServer connection timeout to {0} ms",
                    mServerConnectionTimeoutMillis));
                request.Timeout = mServerConnectionTimeoutMillis;
            }

            Util.ApplyProxy(request);

            request.UserAgent = Common.AppUserAgent;
            request.Headers.Add("X-LTDC-ID", ID);
            this.Log("GET " + url + "...");
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                if (response.Headers != null)
                {
                    InputContentType = response.Headers.Get("Content-Type");
                }
                using (MemoryStream stream = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(stream);
                    result = stream.ToArray();
                    this.Log("Downloaded " + ((result == null) ? 0 : result.Length) + " bytes!");
                    // Logs at most 20 leading bytes as hyphen-separated hex. A 7-byte body logs
                    // all 7; a 1 MB body logs 20.
                    Int32 length = Math.Min(20, result.Length);
                    this.Log(String.Format("First {0} bytes: {1}", length,
                        BitConverter.ToString(result, 0, length)));
                }
            }

            return result;
        }

        /// <summary>
        /// The timeout is converted to whole seconds by integer division. So 30000 ms becomes 30,
        /// 1500 becomes 1, and the -1 default becomes 0.
        /// </summary>
        public Stream OpenUrlStream(String url)
        {
            using (var client = new WebClientEx(url))
            {
                return client.OpenRead(mServerConnectionTimeoutMillis / 1000);
            }
        }

        /// <summary>
        /// PUTs the bytes to Output and records the response status in UploadStatusCode; the
        /// response body is read and discarded. The Remote-User header is added only when Output
        /// starts with the HWEI prefix and the current user signed in with one of the two listed
        /// login types. A non-success status throws WebException from GetResponse and leaves
        /// UploadStatusCode unchanged here.
        /// </summary>
        public void Upload(Byte[] data)
        {
            HttpWebRequest request = Util.CreateHttpWebRequest(Output, "PUT");

            if (mServerConnectionTimeoutMillis > 0)
            {
                Logger.Log(string.Format("Setting exposed GateServer connection timeout to {0} ms", mServerConnectionTimeoutMillis),
                    Logger.Verbosity.DEFAULT);
                request.Timeout = mServerConnectionTimeoutMillis;
            }

            if (Output.StartsWith(Common.HWEI_URL_PREFIX) && Common.UserData != null)
            {
                if (Common.UserData.Type == CurrentUserData.LoginType.Login602ID || Common.UserData.Type == CurrentUserData.LoginType.LoginSofa)
                {
                    request.Headers.Add("Remote-User", Common.UserData.UserName);
                }
            }
            request.Headers.Add("X-LTDC-ID", ID);
            Log(string.Format("PUT {0} bytes to {1}...", data.Length, Output));
            // The body is written and its stream closed before GetResponse is called.
            // HttpWebRequest needs that order to send a request body.
            using (Stream outputStream = request.GetRequestStream())
            {
                outputStream.Write(data, 0, data.Length);
            }
            Log("Reading the response...");
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                UploadStatusCode = (int) response.StatusCode;

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    String responseText = reader.ReadToEnd();
                    //text ignored
                }
            }
        }

        /// <summary>
        /// Reads the whole file into memory before uploading. Finish and FinishAsync pass
        /// SignedOutputFile here.
        /// </summary>
        public void Upload(String filePath)
        {
            Upload(System.IO.File.ReadAllBytes(filePath));
        }

        /// <summary>
        /// Reports the name of SigLogInfo.DetailedResult to the status receiver; for example,
        /// WebAPIDetailedResult.OK is sent as the text "OK". A URL receiver gets it as a UTF-8 PUT
        /// body, and a local receiver gets it as the whole file content. With an Unknown receiver
        /// type, including no receiver at all, nothing is written. Every exception is logged and
        /// swallowed, so a failing report never changes the job result or stops Finish.
        /// </summary>
        public void WriteStatus()
        {
            try
            {
                // res is used only for logging. The bodies written below read DetailedResult
                // directly.
                String res = (SigLogInfo?.DetailedResult ?? WebAPIDetailedResult.Unknown).ToString();

                if (StatusReceiverType == IOType.URL)
                {
                    using (WebClientEx wc = new WebClientEx(StatusReceiver))
                    {
                        //Lets attach some additional data for the receiver
                        //Remote user if its fwd from webapi, the status goes to it too and its one of HWEI users
                        if (Output != null)
                        {
                            // Remote-User is forwarded only when both the output and the status
                            // receiver start with the HWEI prefix and the login type is one of the
                            // two listed.
                            if (Output.StartsWith(Common.HWEI_URL_PREFIX) && StatusReceiver.StartsWith(Common.HWEI_URL_PREFIX) && Common.UserData != null)
                            {
                                if (Common.UserData.Type == CurrentUserData.LoginType.Login602ID || Common.UserData.Type == CurrentUserData.LoginType.LoginSofa)
                                {
                                    wc.Headers.Add("Remote-User", Common.UserData.UserName);
                                }
                            }
                        }
                        //Url to the document we signed
                        if (!string.IsNullOrEmpty(Input))
                        {
                            // X-LTDC-DOC carries the input location, in its normalised form when
                            // ParseInput has run.
                            wc.Headers.Add("X-LTDC-DOC", Input);
                        }
                        //WebAPI id
                        wc.Headers.Add("X-LTDC-ID", ID);
                        Log("PUT status " + res + " to " + StatusReceiver + "...");
                        String responseText = System.Text.Encoding.UTF8.GetString(wc.UploadData(StatusReceiver, "PUT",
                            System.Text.Encoding.UTF8.GetBytes(SigLogInfo.DetailedResult.ToString())));
                        Log("Status uploaded.");
                    }
                }
                else if (StatusReceiverType == IOType.Local)
                {
                    Log("Writing status " + res + " to " + StatusReceiver + "...");
                    System.IO.File.WriteAllText(StatusReceiver, SigLogInfo.DetailedResult.ToString());
                    Log("Status written.");
                }
            }
            catch (Exception e)
            {
                LogError("Could not set status: " + e.ToString());
            }
        }

        /// <summary>
        /// Decodes Base64 and reads the bytes as UTF-8; for example, "YWJj" gives "abc". Invalid
        /// Base64 throws FormatException. ParseInput turns that into ArgumentException, ParseOutput
        /// logs it, and ParseStatusReceiver ignores it.
        /// </summary>
        protected String Base64ToString(String base64)
        {            
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        /// <summary>
        /// PDF, OFFICE and XML inputs get the document-upload error text. ASiC, Other and Unknown
        /// get the data-upload text.
        /// </summary>
        private String CreateUploadErrorText()
        {
            String result = null;

            switch (InputFormat)
            {
                case IOFormat.PDF:
                case IOFormat.OFFICE:
                case IOFormat.XML:
                    result = Properties.Resources.Error_Document_Upload;
                    break;
                default:
                    result = Properties.Resources.Error_Data_Upload;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Delivers the signed file synchronously, choosing the way by OutputType, and only when
        /// the result is OK. Unknown asks the user for a location, Local copies over Output, and
        /// URL uploads. Any other result skips straight to WriteStatus and ReleaseData and still
        /// returns true. The method returns false when the copy or upload failed, even if the user
        /// then saved the file locally. Dialogs are shown modally over owner.
        /// </summary>
        public Boolean Finish(IWin32Window owner, string defaultName = null)
        {
            Boolean result = true;
            if (HasResult(WebAPIDetailedResult.OK))
            {
                string savedAs;

                if (OutputType == IOType.Unknown)
                {
                    Log("No output specified so user must choose save location...");
                    // A cancelled or failed save replaces the OK result with the save result. The
                    // output file is then recorded with an empty second argument instead of null.
                    var saveResult = SaveLocal(owner, SignedOutputFile, defaultName,out savedAs);

                    if (saveResult == WebAPIDetailedResult.OK)
                    {
                        SigLogInfo.SetOutputFile(savedAs, null);
                    }
                    else
                    {
                        SigLogInfo.DetailedResult = saveResult;
                        SigLogInfo.SetOutputFile(SignedOutputFile, "");
                    }
                        
                }
                else if (OutputType == IOType.Local)
                {
                    try
                    {
                        Log("Copying file to " + Output + "...");
                        // The third argument true overwrites an existing file at Output.
                        System.IO.File.Copy(SignedOutputFile, Output, true);
                        SigLogInfo.SetOutputFile(Output, null);
                        Log("File copied.");
                    }
                    catch (Exception e)
                    {
                        LogError("Could not copy output file as requested: " + e.ToString());
                        if (ErrorsAllowed)
                        {
                            DetailedMessage dm = new DetailedMessage(
                                string.Format(Properties.Resources.Error_SaveToDestination_Path, Output),
                                Util.CreateErrorTitle(), e.ToString(), DetailedMessage.DMButtons.OK,
                                MessageBoxIcon.Error);
                            DialogResult dr = dm.ShowDialog(owner);
                        }

                        // After a failed copy the user is always offered a save dialog, even when
                        // ErrorsAllowed suppressed the message above.
                        Log("User must choose save location...");
                        var saveResult = SaveLocal(owner, SignedOutputFile, defaultName, out savedAs);
                        if (saveResult == WebAPIDetailedResult.OK)
                        {
                            SigLogInfo.SetOutputFile(savedAs, null);
                        }
                        else
                        {
                            SigLogInfo.DetailedResult = saveResult;
                            SigLogInfo.SetOutputFile(SignedOutputFile, "");
                        }

                        result = false;
                    }
                }
                else if (OutputType == IOType.URL)
                {
                    try
                    {
                        Log("Sending file to " + Output + "...");
                        Upload(SignedOutputFile);

                        // Records the local signed file together with the file name taken from the
                        // Output URL.
                        SigLogInfo.SetOutputFile(SignedOutputFile, Util.ExtractFileName(Output, true, ""));
                    }
                    catch (Exception e)
                    {
                        String errorRtfText = "";
                        WebException webException = e as WebException;
                        if (webException != null)
                        {
                            // On an HTTP error, the code and description head the detail text and
                            // the response body follows. For example, a 500 Internal Server Error
                            // gives "500 Internal Server Error" plus the body. Without a response,
                            // UploadStatusCode becomes -1 and the detail falls back to the
                            // exception text.
                            HttpWebResponse httpResponse = webException.Response as HttpWebResponse;
                            if (httpResponse != null)
                            {
                                UploadStatusCode = (int) httpResponse.StatusCode;

                                errorRtfText += (int) httpResponse.StatusCode + " " + httpResponse.StatusDescription + "\n\n";
                                errorRtfText += new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                            }
                            else
                            {
                                // we can't access web response stream
                                UploadStatusCode = -1;
                            }
                        }
                        else
                        {
                            // we can't access web response stream
                            UploadStatusCode = -1;
                        }

                        if (String.IsNullOrEmpty(errorRtfText))
                        {
                            errorRtfText = e.ToString();
                        }

                        // The failure result is set before the terminate check, so the final
                        // WriteStatus reports FailedToUploadSignedDocument on both paths.
                        SigLogInfo.DetailedResult = WebAPIDetailedResult.FailedToUploadSignedDocument;
                        LogError("Could not upload output file as requested: " + e.ToString());
                        // A 499 ends the job without a save dialog. A batch member is shown
                        // Error_DocumentUpload_BatchNotActive, and a standalone job the usual
                        // upload error text.
                        if (ShouldTerminateBatch)
                        {
                            LogWarning("The upload was terminated due to batch termination trigger (code " +
                                       UploadStatusCode);

                            if (ErrorsAllowed)
                            {
                                var dialogResult = Util.ShowMessage(owner,
                                    IsPartOfBatch
                                        ? Properties.Resources.Error_DocumentUpload_BatchNotActive
                                        : CreateUploadErrorText(), Util.CreateErrorTitle(), MessageBoxButtons.OK,
                                    MessageBoxIcon.Error, false);
                            }
                        }
                        else
                        {
                            if (ErrorsAllowed)
                            {
                                DetailedMessage dm =
                                    new DetailedMessage(CreateUploadErrorText(), Util.CreateErrorTitle(),
                                        errorRtfText, DetailedMessage.DMButtons.OK, MessageBoxIcon.Error);
                                DialogResult dr = dm.ShowDialog(owner);                        
                            }

                            // Unlike the Unknown and Local branches, a cancelled save here keeps
                            // FailedToUploadSignedDocument as the result.
                            Log("User must choose save location...");
                            var saveResult = SaveLocal(owner, SignedOutputFile, defaultName, out savedAs);
                            if (saveResult == WebAPIDetailedResult.OK)
                            {
                                SigLogInfo.SetOutputFile(savedAs, null);
                            }
                            else
                            {
                                SigLogInfo.SetOutputFile(SignedOutputFile, "");
                            }
                        }

                        result = false;
                    }
                }
                else
                {
                    SigLogInfo.DetailedResult = WebAPIDetailedResult.NoOutputSpecified;
                    LogWarning("No output specified - signature is NOT ready!");
                }
            }
            // Runs on every path, so the status receiver learns the final result, including one
            // changed above by a cancelled save. ReleaseData comes last.
            WriteStatus();
            ReleaseData();
            return result;
        }

        /// <summary>
        /// Follows the same delivery rules as Finish but returns nothing. It signals completion
        /// through resultCallback, called on every path after WriteStatus and before ReleaseData.
        /// Unknown and Local outputs, and non-OK results, complete before the method returns. Only
        /// the URL upload runs on a BackgroundWorker, so its callback fires later. In the Unknown
        /// and Local branches, the save result, OK or not, is stored straight into DetailedResult.
        /// </summary>
        public void FinishAsync(Form owner, String defaultName, Action resultCallback)
        {
            if (HasResult(WebAPIDetailedResult.OK))
            {
                if (OutputType == IOType.Unknown)
                {
                    Log("No output specified so user must choose save location...");
                    SigLogInfo.DetailedResult = SaveLocal(owner, SignedOutputFile, defaultName,out var savedAs);
                    if (SigLogInfo.DetailedResult == WebAPIDetailedResult.OK)
                    {
                        SigLogInfo.SetOutputFile(savedAs, null);
                    }
                    else
                    {
                        SigLogInfo.SetOutputFile(SignedOutputFile, "");
                    }

                    WriteStatus();
                    resultCallback?.Invoke();
                    ReleaseData();
                }
                else if (OutputType == IOType.Local)
                {
                    try
                    {
                        Log("Copying file to " + Output + "...");
                        System.IO.File.Copy(SignedOutputFile, Output, true);
                        SigLogInfo.SetOutputFile(Output, null);
                    }
                    catch (Exception e)
                    {
                        LogError("Could not copy output file as requested: " + e.ToString());
                        if (ErrorsAllowed)
                        {
                            DetailedMessage dm = new DetailedMessage(
                                string.Format(Properties.Resources.Error_SaveToDestination_Path, Output),
                                Util.CreateErrorTitle(), e.ToString(), DetailedMessage.DMButtons.OK, MessageBoxIcon.Error);
                            DialogResult dr = dm.ShowDialog(owner);
                        }

                        Log("User must choose save location...");
                        
                        SigLogInfo.DetailedResult = SaveLocal(owner, SignedOutputFile, defaultName, out var savedAs);
                        if (SigLogInfo.DetailedResult == WebAPIDetailedResult.OK)
                        {
                            SigLogInfo.SetOutputFile(savedAs, null);
                        }
                        else
                        {
                            SigLogInfo.SetOutputFile(SignedOutputFile, "");
                        }
                    }
                    WriteStatus();
                    resultCallback?.Invoke();
                    ReleaseData();
                }
                else if (OutputType == IOType.URL)
                {
                    // DoWork runs off the UI thread and performs the upload and, on success, the
                    // status write. Exceptions are stored in e.Result instead of escaping, so the
                    // completion handler reads them from Result rather than from Error.
                    BackgroundWorker bgwFinish = new BackgroundWorker();
                    bgwFinish.DoWork += (sender, e) =>
                    {
                        try
                        {
                            Log("Sending file to " + Output + "...");
                            Upload(SignedOutputFile);
                            WriteStatus();
                            SigLogInfo.SetOutputFile(SignedOutputFile, Util.ExtractFileName(Output, true, ""));
                        }
                        catch (Exception ex)
                        {
                            e.Result = ex;
                        }
                    };
                    // When RunWorkerAsync is called from the UI thread, this handler runs back on
                    // that thread. That is where it ends the wait indicator and shows dialogs.
                    bgwFinish.RunWorkerCompleted += (sender, e) =>
                    {
                        if (owner is FormWithWait formWithWait)
                        {
                            formWithWait.EndWaiting();
                        }
                        else if (owner is Form form)
                        {
                            form.Cursor = Cursors.Default;
                        }

                        Exception ex = e.Result as Exception;
                        if (ex != null)
                        {
                            LogError("Could not upload output file as requested: " + ex.ToString());
                            SigLogInfo.DetailedResult = WebAPIDetailedResult.FailedToUploadSignedDocument;
                            // On failure the status is written here, before the dialogs and the
                            // save prompt. A later save by the user therefore does not change what
                            // the receiver got.
                            WriteStatus();

                            String errorRtfText = "";
                            // e.Result is the exception captured in DoWork. It is cast to
                            // WebException to reach the HTTP response, as in Finish.
                            WebException webException = e.Result as WebException;
                            if (webException != null)
                            {
                                HttpWebResponse httpResponse = webException.Response as HttpWebResponse;
                                if (httpResponse != null)
                                {
                                    UploadStatusCode = (int) httpResponse.StatusCode;

                                    errorRtfText = (int) httpResponse.StatusCode + " " +
                                                   httpResponse.StatusDescription + "\n\n";
                                    errorRtfText += new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                                }
                                else
                                {
                                    // we can't access web response stream
                                    UploadStatusCode = -1;
                                }
                            }
                            else
                            {
                                // we can't access web response stream
                                UploadStatusCode = -1;
                            }

                            if (String.IsNullOrEmpty(errorRtfText))
                            {
                                errorRtfText = ex.ToString();
                            }

                            // As in Finish, a 499 skips the save dialog, and batch members get the
                            // batch-specific message.
                            if (ShouldTerminateBatch)
                            {
                                LogWarning("The upload was terminated due to batch termination trigger (code " +
                                           UploadStatusCode);

                                if (ErrorsAllowed)
                                {
                                    var dialogResult = Util.ShowMessage(owner,
                                        IsPartOfBatch
                                            ? Properties.Resources.Error_DocumentUpload_BatchNotActive
                                            : CreateUploadErrorText(), Util.CreateErrorTitle(), MessageBoxButtons.OK,
                                        MessageBoxIcon.Error, false);
                                }
                            }
                            else
                            {
                                if (ErrorsAllowed)
                                {
                                    DetailedMessage dm =
                                        new DetailedMessage(CreateUploadErrorText(), Util.CreateErrorTitle(),
                                            errorRtfText, DetailedMessage.DMButtons.OK, MessageBoxIcon.Error);
                                    DialogResult dr = dm.ShowDialog(owner);
                                }

                                Log("User must choose save location...");
                                var saveResult = SaveLocal(owner, SignedOutputFile, defaultName, out var savedAs);
                                if (saveResult == WebAPIDetailedResult.OK)
                                {
                                    SigLogInfo.SetOutputFile(savedAs, null);
                                }
                                else
                                {
                                    SigLogInfo.SetOutputFile(SignedOutputFile, "");
                                }
                            }
                        }

                        resultCallback?.Invoke();
                        ReleaseData();
                    };

                    // The wait indicator starts before the worker, so the form shows progress for
                    // the whole upload, and the completion handler ends it first. A FormWithWait
                    // gets its own indicator; any other Form only gets the wait cursor.
                    if (owner is FormWithWait waitingForm)
                    {
                        waitingForm.BeginWaiting(Properties.Resources.WebAPI_Uploading_Document,
                            indeterminateProgress: true);
                    }
                    else if (owner is Form ownerForm)
                    {
                        ownerForm.Cursor = Cursors.WaitCursor;
                    }

                    bgwFinish.RunWorkerAsync();
                }
                else
                {
                    SigLogInfo.DetailedResult = WebAPIDetailedResult.NoOutputSpecified;
                    LogWarning("No output specified - signature is NOT ready!");
                    WriteStatus();
                    resultCallback?.Invoke();
                    ReleaseData();
                }
            }
            else
            {
                // Non-OK results are reported and released without touching any output.
                WriteStatus();
                resultCallback?.Invoke();
                ReleaseData();
            }
        }

        /// <summary>
        /// Lets the user pick a path and copies what there, overwriting any existing file. After
        /// each failed copy the dialog shows the error, whatever ErrorsAllowed says, and reopens.
        /// This repeats until a copy succeeds (OK, with savedAs set) or the user cancels
        /// (SaveDialogCanceled, with savedAs null). The finally block undoes the log indentation
        /// and logs the outcome on every exit, including the early return.
        /// </summary>
        public WebAPIDetailedResult SaveLocal(IWin32Window owner, String what, String defaultName, out String savedAs)
        {
            Log("SaveLocal('" + Util.StringValueOrNullStr(what) + "', '" + Util.StringValueOrNullStr(defaultName) +
                "') { BEGIN");
            Logger.Indent(1);
            savedAs = null;
            try
            {
                Util.CheckInitialized();
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.AddExtension = true;
                // The filter is a series of description and pattern pairs separated by bars. The
                // first entry combines .pdf, .p7s and .sbs under
                // Properties.Resources.FileDialog_All.
                saveFileDialog.Filter = Properties.Resources.FileDialog_All +
                                        "|*.pdf;*.p7s;*.sbs|PDF (*.pdf)|*.pdf|CMS/PKCS7 (*.p7s)|*.p7s|XADES (*.XML)|*.XML";
                saveFileDialog.Title = Util.CreateMsgBoxTitle(Properties.Resources.FileDialog_Title_SaveAs);
                // With a default name, the dialog proposes it and takes DefaultExt from
                // Util.ExtractExtension. AddExtension then appends that extension when the user
                // types a name without one.
                if (!string.IsNullOrEmpty(defaultName))
                {
                    saveFileDialog.DefaultExt = Util.ExtractExtension (defaultName, true);
                    saveFileDialog.FileName = defaultName;
                }
                while (saveFileDialog.ShowDialog(owner) == DialogResult.OK)
                {
                    try
                    {
                        System.IO.File.Copy(what, saveFileDialog.FileName, true);
                        Log("Saved file as '" + saveFileDialog.FileName + "'.");
                        savedAs = saveFileDialog.FileName;

                        return WebAPIDetailedResult.OK;
                    }
                    catch (Exception e)
                    {
                        LogError("Could not copy output file as requested ('" + saveFileDialog.FileName + "'):");
                        Log(e.ToString());
                        DetailedMessage dm = new DetailedMessage(
                            string.Format(Properties.Resources.Error_SaveToDestination_Extended,
                                                      saveFileDialog.FileName),
                                                  Util.CreateErrorTitle(), e.ToString(),
                                                  DetailedMessage.DMButtons.OK, MessageBoxIcon.Error);
                        DialogResult dr = dm.ShowDialog(owner);
                    }
                }
                LogWarning("Save disalog canceled!");
                savedAs = null;
                return WebAPIDetailedResult.SaveDialogCanceled;
            }
            finally
            {
                Logger.Unindent(1);
                Log("SaveLocal() -> \"" + Util.StringValueOrNullStr(savedAs) + "\" } END");
            }
        }

        /// <summary>
        /// Reads the optional status receiver element. Absence, whitespace-only text or a decoding
        /// error leaves StatusReceiverType Unknown, and WriteStatus then does nothing. Errors are
        /// ignored rather than rethrown, so a bad receiver never stops construction.
        /// </summary>
        protected void ParseStatusReceiver()
        {
            if (task == null)
            {
                return;
            }

            XmlElement tmp = task.GetFirstChildWithName(HweiParamValue.WSSLIPS_PARAM_STATUS_RECEIVER);
            if (tmp == null)
            {
                return;
            }
            try
            {
                StatusReceiver = Base64ToString(tmp.InnerText);
                Log("Raw status receiver from SiL: " + StatusReceiver);
                if (string.IsNullOrWhiteSpace(StatusReceiver) == false)
                {
                    StatusReceiverType = ParseIOType(tmp.GetAttribute(HweiParamValue.ATTRIBUTE_IO_TYPE), StatusReceiver);
                    Log("Determined status receiver type: " + StatusReceiverType);
                    if (StatusReceiverType == IOType.URL)
                    {
                        if (!HasWebScheme(StatusReceiver))
                        {
                            Log("The scheme is not specified! Will default to http+https.");
                            StatusReceiver = Common.HTTPS_SCHEME + StatusReceiver;
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Reports only whether a preparation result exists, not whether it succeeded.
        /// </summary>
        public Boolean IsPrepared()
        {
            return mPrepareResult != null;
        }

        /// <summary>
        /// Batch members read their parent's value through this in the constructor, so children
        /// share the parent's timeout, or -1 when there is none.
        /// </summary>
        public Int32 GetTimeout()
        {
            return mServerConnectionTimeoutMillis;
        }

        /// <summary>
        /// Every line is prefixed with the job ID in brackets, so lines from interleaved jobs can
        /// be told apart in one log.
        /// </summary>
        public void Log(String msg)
        {
            Logger.Log("[" + ID + "] " + msg, Logger.Verbosity.DEFAULT);
        }

        protected void LogWarning(String msg)
        {
            Logger.Log("Warning: [" + ID + "]: " + msg, Logger.Verbosity.DEFAULT);
        }

        protected void LogError(String msg)
        {
            Logger.Log("Error: [" + ID + "]: " + msg, Logger.Verbosity.DEFAULT);
        }

        /// <summary>
        /// Creates the list on first use, stores the reason, and logs it under the runtime type
        /// name.
        /// </summary>
        protected void AddNoGUIComplianceError(String error)
        {
            if (NoGUIComplianceErrors == null)
            {
                NoGUIComplianceErrors = new List<String>();
            }

            NoGUIComplianceErrors.Add(error);
            LogNoGUIComplianceError(error);
        }

        protected void LogNoGUIComplianceError(String reason)
        {
            LogError(GetType().Name + " not 'NoGUI' compliant: " + reason);
        }

        /// <summary>
        /// Leaves the list null if no error was ever added, so readers of NoGUIComplianceErrors
        /// must still check for null.
        /// </summary>
        protected void ClearNoGUIComplianceErrors()
        {
            if (NoGUIComplianceErrors != null)
            {
                NoGUIComplianceErrors.Clear();
            }
        }

        /// <summary>
        /// Derived types decide compliance. AddNoGUIComplianceError and ClearNoGUIComplianceErrors
        /// are available to them for recording the reasons.
        /// </summary>
        protected abstract Boolean CheckNoGUICompliance();
    }
}
