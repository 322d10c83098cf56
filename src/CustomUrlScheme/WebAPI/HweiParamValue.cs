namespace LTDClient.Core.CustomUrlScheme.WebAPI
{
    /// <summary>
    /// Element and attribute names of a web-API task.
    /// </summary>
    public static class HweiParamValue
    {
        public const string WSSLIPS_PARAM_NO_MESSAGE_BOX = "noMessageBox";
        public const string WSSLIPS_PARAM_CERTIFICATE_FILTER = "certificateFilter";
        public const string WSSLIPS_PARAM_DETACHED_WINDOW = "detachedWindow";
        public const string WSSLIPS_PARAM_SKIP_LOGIN = "skipLogin";
        public const string WSSLIPS_PARAM_INPUT = "input";
        public const string WSSLIPS_PARAM_OUTPUT = "output";
        public const string WSSLIPS_PARAM_STATUS_RECEIVER = "statusReceiver";
        public const string ATTRIBUTE_IO_TYPE = "type";
        public const string ATTRIBUTE_IO_TYPE_LOCAL = "local";
        public const string ATTRIBUTE_IO_TYPE_URL = "url";
        public const string ATTRIBUTE_FILE_TYPE = "contentType";
        public const string ATTRIBUTE_FILE_TYPE_PDF = "pdf";
        public const string ATTRIBUTE_FILE_TYPE_OTHER = "other";
        public const string ATTRIBUTE_FILE_TYPE_CAMEL_OFFICE = "Office";
        public const string ATTRIBUTE_FILE_TYPE_LOWER_XML = "xml";
        public const string ATTRIBUTE_FILE_TYPE_ASIC = "asic";
    }
}
