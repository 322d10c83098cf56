/*
 * Shared enums, library-wide static state and small settings types. Common's static fields can be
 * set by any code and are null until assigned. RegistrySettings.Load reads a single registry value
 * and creates DebugSettings only when that value parses.
 */
using System;

namespace LTDClient.Core
{
    public enum ServiceEnvironment
    {
        Prod,
        Pre,
        Test,
        Dev
    }

    public enum SpecialMode
    {
        None,
        ZENSAVIK
    }

    public enum QualifiedCertificateType
    {
        Unknown,
        ESIGN,
        ESEAL,
        WEB
    }

    /// <summary>
    /// State shared by the whole library.
    /// </summary>
    public static class Common
    {
        public const string HTTPS_SCHEME = "https://";
        public const string SECURE_APP_URL_SCHEME = "ltdcs://";
        public const string HWEI_URL_PREFIX = "https://hwei.vendor.example/";
        /// <summary>
        /// Ends with the assembly version, read once when Common is first used.
        /// </summary>
        public static readonly string AppUserAgent = "LTDClient.Core/" + typeof(Common).Assembly.GetName().Version;

        /// <summary>
        /// The signed-in user, null while nobody is signed in.
        /// </summary>
        public static CurrentUserData UserData;

        public static RegistrySettings RegSettings;

        public static SpecialMode SpecMode = SpecialMode.None;
    }

    public class CurrentUserData
    {
        public enum LoginType
        {
            Login602ID,
            LoginSofa
        }

        public LoginType Type;
        public string UserName;
        public string SigImagePath;
        public string SignerSubscriptionMode;

        public string GetSignerSubscriptionMode()
        {
            return SignerSubscriptionMode;
        }
    }

    /// <summary>
    /// Settings read from the registry at start; Debug is null unless the signer key has a Debug
    /// subkey with a UserEnv value naming a ServiceEnvironment.
    /// </summary>
    public class RegistrySettings
    {
        public class DebugSettings
        {
            public ServiceEnvironment UserEnv;
        }

        public DebugSettings Debug;

        public static RegistrySettings Load()
        {
            var settings = new RegistrySettings();
            var userEnv = Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.SIGNER + @"\Debug", "UserEnv", null, false) as string;
            // Ignores case and fails on null, so a missing value leaves Debug null; a number
            // string also parses, e.g. "2" gives Test.
            if (Enum.TryParse(userEnv, true, out ServiceEnvironment env))
            {
                settings.Debug = new DebugSettings { UserEnv = env };
            }
            return settings;
        }
    }

    public class TSAParams
    {
        public string Url { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Powers of two so options combine by OR; a default value of zero allows nothing extra.
    /// </summary>
    [Flags]
    public enum CertSuitabilityOptions
    {
        None = 0,
        AllowMissingPrivateKey = 1,
        AllowFiddlerCertificates = 2,
        AllowSelfSigned = 4,
        AllowNotValid = 8,
        AllowAnyStore = 16
    }
}
