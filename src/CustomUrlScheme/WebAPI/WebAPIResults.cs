using System;

namespace LTDClient.Core.CustomUrlScheme.WebAPI
{
    public enum WebAPIDetailedResult
    {
        Unknown,
        OK,
        FailedToUploadSignedDocument,
        NoOutputSpecified,
        SaveDialogCanceled,
        BatchFailedToProcess,
        BatchResultDone,
        BatchResultDoneWithErrors
    }

    /// <summary>
    /// The outcome of preparing a task's input: success, or the error.
    /// </summary>
    public class WebAPIBackgroundTaskResult
    {
        public WebAPIBackgroundTaskResult(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }

        public bool Success => Error == null;
    }

    /// <summary>
    /// What became of a signature: its result and where the output went.
    /// </summary>
    public class WSSignatureLogInfo
    {
        public WebAPIDetailedResult DetailedResult { get; set; } = WebAPIDetailedResult.Unknown;

        public string OutputFilePath { get; private set; }

        public string OutputFileName { get; private set; }

        public void SetOutputFile(string path, string name)
        {
            OutputFilePath = path;
            OutputFileName = name;
        }
    }

    public enum ePinCacheMode
    {
        InstanceBased,
        BatchBased
    }

    public enum eBatchConfirmationMode
    {
        None,
        FirstOnly_UseFirst,
        FirstOnly_AskUser
    }
}
