using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Identity.Client;

namespace LTDClient.Core.MSAL
{
    /// <summary>
    /// Keeps MSAL's token cache in a file of the user's, protected for the user, so silent
    /// sign-in works across runs.
    /// </summary>
    public static class MSALTokenCacheHelper
    {
        private static readonly object FileLock = new object();

        public static readonly string CacheFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LTDClient", "msal.cache");

        public static void Enable(ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(args =>
            {
                lock (FileLock)
                {
                    args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath)
                        ? ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath), null, DataProtectionScope.CurrentUser)
                        : null);
                }
            });
            tokenCache.SetAfterAccess(args =>
            {
                if (args.HasStateChanged)
                {
                    lock (FileLock)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(CacheFilePath));
                        File.WriteAllBytes(CacheFilePath,
                            ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, DataProtectionScope.CurrentUser));
                    }
                }
            });
        }
    }

    public class MSALInteractiveLoginCancelledException : Exception
    {
        public MSALInteractiveLoginCancelledException(Exception inner) : base(inner.Message, inner)
        {
        }
    }

    public class MSALInvalidClientException : Exception
    {
        public MSALInvalidClientException(Exception inner) : base(inner.Message, inner)
        {
        }
    }
}
