namespace Constants
{
    /// <summary>
    /// Registry keys (full paths with their hive, as Registry.GetValue takes them) and value names.
    /// </summary>
    public static class Registry
    {
        public static class Keys
        {
            public static class Machine
            {
                public const string SIGNER = @"HKEY_LOCAL_MACHINE\SOFTWARE\LTDClient\Signer";
                public const string ETOKEN = @"HKEY_LOCAL_MACHINE\SOFTWARE\LTDClient\eToken";
            }

            public static class User
            {
                public const string SIGNER = @"HKEY_CURRENT_USER\SOFTWARE\LTDClient\Signer";
                public const string ETOKEN = @"HKEY_CURRENT_USER\SOFTWARE\LTDClient\eToken";
            }
        }

        public static class Names
        {
            public const string TIMEOUT = "Timeout";
        }

        public static class ValueNames
        {
            public const string SIGNER_PREFERRED_PARALLEL_DOWNLOADS_CAPACITY = "PreferredParallelDownloadsCapacity";
        }

        public static class Values
        {
            public static class ETOKEN
            {
                public const string PINCACHE_LIFETIME = "PinCacheLifetime";
                public const string PINCACHE_MINIMUM_LIFETIME = "PinCacheMinimumLifetime";
                public const string PINCACHE_EXTRA_LIFETIME = "PinCacheExtraLifetime";
            }
        }
    }

    /// <summary>
    /// Element and attribute names of a batch task.
    /// </summary>
    public static class BatchXmlTags
    {
        public const string CACHE_TAG = "cache";
        public const string IMAGE_TAG = "image";
        public const string FIELD_TAG = "field";
        public const string VISUAL_TEXT_TAG = "visualText";
        public const string VISUAL_PARAMS_TAG = "visualParams";
        public const string CFSO_FIRST_SIGNATURE_ATTRIBUTES_TAG = "cfsoFirstSignatureAttributes";
        public const string CONFIRMATION_TAG = "confirmation";
        public const string CONFIRMATION_MODE_ATTR = "mode";
        public const string CONFIRMATION_PER_BATCH_VAL = "perBatch";
    }
}

namespace Constants.CustomUrlScheme.WebAPI
{
    /// <summary>
    /// The batch list: its task elements and the task types a batch runs.
    /// </summary>
    public static class WebAPIData
    {
        public const string EXECUTE_TAG = "execute";
        public const string TYPE_DEFAULT = LTDClient.Core.CustomUrlScheme.WebAPI.WebAPITask.TYPE_SIGN;
        public const string TYPE_INTERNAL = LTDClient.Core.CustomUrlScheme.WebAPI.WebAPITask.TYPE_VISUAL;
    }
}
