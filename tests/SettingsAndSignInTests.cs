/*
 * Checks settings read from the registry and from small value types, and how the Microsoft Entra
 * sign-in through MSAL picks its client and uses its token cache file. The PIN cache settings are
 * written under the user's or the machine's key, loaded through PinCacheSettings.Load and then
 * removed, so each load sees only its own values. The sign-in tests build MSEntraAuth again, which
 * replaces the static PublicClientApp. When they end, they reset the registry settings or delete
 * the cache file they wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using LTDClient.Core.MSAL;
using Microsoft.Identity.Client;
using Microsoft.Win32;
using Xunit;

namespace LTDClient.Core.Tests
{
    public class SettingsAndSignInTests
    {
        /// <summary>
        /// Each value is written only when it is given, so a call with no key and no values loads
        /// from a registry with no LTDClient values. Both LTDClient trees are removed in finally,
        /// so values do not carry over from one call to the next, even when Load throws.
        /// </summary>
        private static PinCacheSettings PinCache(string key = null, int? lifetime = null, int? minimum = null, int? extra = null)
        {
            try
            {
                if (lifetime != null) Registry.SetValue(key, Constants.Registry.Values.ETOKEN.PINCACHE_LIFETIME, lifetime);
                if (minimum != null) Registry.SetValue(key, Constants.Registry.Values.ETOKEN.PINCACHE_MINIMUM_LIFETIME, minimum);
                if (extra != null) Registry.SetValue(key, Constants.Registry.Values.ETOKEN.PINCACHE_EXTRA_LIFETIME, extra);
                return PinCacheSettings.Load();
            }
            finally
            {
                // With false, a missing key is no error, since most calls write under only one of
                // the two trees.
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\LTDClient", false);
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\LTDClient", false);
            }
        }

        [Fact]
        public void PinCacheIsReadFromTheRegistry()
        {
            // The lifetime of 10 is below the minimum of 30 and is raised to 30. With no extra
            // lifetime, the maximum is 60.
            var user = PinCache(Constants.Registry.Keys.User.ETOKEN, 10, 30);
            Assert.True(user.Active && user.Enabled && !user.FromHKLM);
            Assert.Equal(30, user.LifeTime);
            Assert.Equal(60, user.MaximumLifeTime);

            // A lifetime of 0 under the machine key leaves the cache active but disabled and marks
            // the settings as coming from HKLM. With no values at all, the cache is not active.
            var machine = PinCache(Constants.Registry.Keys.Machine.ETOKEN, 0);
            Assert.True(machine.Active && !machine.Enabled && machine.FromHKLM);
            Assert.False(PinCache().Active);
        }

        [Fact]
        public void PinCacheLifetimeIsKeptInItsRange()
        {
            // A minimum of 90 is capped at the maximum of 60. A lifetime of 1 with a minimum of 2
            // is raised to the floor of 5.
            Assert.Equal(60, PinCache(Constants.Registry.Keys.User.ETOKEN, 1, 90).LifeTime);
            Assert.Equal(5, PinCache(Constants.Registry.Keys.User.ETOKEN, 1, 2).LifeTime);
            // An extra lifetime of 1 raises the maximum to 24 × 60 = 1440 minutes, so the minimum
            // of 90 is kept as it is.
            var extra = PinCache(Constants.Registry.Keys.Machine.ETOKEN, 1, 90, 1);
            Assert.Equal(24 * 60, extra.MaximumLifeTime);
            Assert.Equal(90, extra.LifeTime);

            // The machine's values win over the user's.
            Registry.SetValue(Constants.Registry.Keys.Machine.ETOKEN, Constants.Registry.Values.ETOKEN.PINCACHE_LIFETIME, 1);
            // The machine's lifetime of 1 is used and raised to 5. The user's minimum of 30 is not
            // applied, or LifeTime would be 30.
            var both = PinCache(Constants.Registry.Keys.User.ETOKEN, 0, 30);
            Assert.True(both.FromHKLM && both.Enabled);
            Assert.Equal(5, both.LifeTime);
        }

        [Fact]
        public void SmallTypesGiveTheirDefaultsAndNames()
        {
            // A missing key gives the value type's default: null for strings and 0 for ints.
            var dictionary = new DefaultingDictionary<string, string>();
            Assert.Null(dictionary["missing"]);
            dictionary["key"] = "value";
            Assert.Equal("value", dictionary["key"]);
            Assert.Equal(0, new DefaultingDictionary<string, int>()["missing"]);

            // ToString gives the name and the page, writing null for an unset name.
            Assert.Equal("Field1: page 3", new EmptySignatureFieldInfo { Name = "Field1", Page = 3 }.ToString());
            Assert.Equal("null: page 0", new EmptySignatureFieldInfo().ToString());

            Assert.Equal("AddPages", new AddPagesModification().ToString());
            Assert.Equal("Rotation Left", new RotationModification(RotationModification.eDirection.Left).ToString());
            Assert.True(new RotationModification(RotationModification.eDirection.Right).Inline);
        }

        /// <summary>
        /// Calls MSEntraAuth's private static GetScopes by reflection to read the scopes that the
        /// current settings choose.
        /// </summary>
        private static string[] Scopes() =>
            ((System.Collections.Generic.IEnumerable<string>)typeof(MSEntraAuth).GetMethod("GetScopes", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null)).ToArray();

        [Fact]
        public void SignInClientBelongsToTheEnvironmentOfTheSettings()
        {
            try
            {
                // Fresh settings give the production client. Setting Debug.UserEnv to Dev and
                // building MSEntraAuth again switches both the client ID and the API scope.
                Common.RegSettings = new RegistrySettings();
                new MSEntraAuth(null);
                Assert.Equal("<prod-client-id>", MSEntraAuth.PublicClientApp.AppConfig.ClientId);
                Assert.Equal(new[] { "api://<prod-api-app-id>/secusignWS" }, Scopes());

                Common.RegSettings.Debug = new RegistrySettings.DebugSettings { UserEnv = ServiceEnvironment.Dev };
                new MSEntraAuth(null);
                Assert.Equal("<dev-client-id>", MSEntraAuth.PublicClientApp.AppConfig.ClientId);
                Assert.Equal(new[] { "api://<dev-api-app-id>/secusignWS" }, Scopes());
            }
            finally
            {
                // Clears the static settings so that later tests do not run in the Dev
                // environment.
                Common.RegSettings = null;
            }
        }

        [Fact]
        public async Task TokenCacheFileIsSharedAcrossInstances()
        {
            // A token cache in MSAL's JSON format with one account and its refresh token, stored
            // under the production client ID, which default settings select.
            var cache = @"{""Account"":{""uid.utid-login.microsoftonline.com-utid"":{""home_account_id"":""uid.utid"",""environment"":""login.microsoftonline.com"","
                + @"""realm"":""utid"",""local_account_id"":""uid"",""username"":""ana@example.test"",""authority_type"":""MSSTS""}},"
                + @"""RefreshToken"":{""uid.utid-login.microsoftonline.com-refreshtoken-<prod-client-id>--"":{""home_account_id"":""uid.utid"","
                + @"""environment"":""login.microsoftonline.com"",""credential_type"":""RefreshToken"",""client_id"":""<prod-client-id>"",""secret"":""rt""}}}";
            Directory.CreateDirectory(Path.GetDirectoryName(MSALTokenCacheHelper.CacheFilePath));
            // The cache is encrypted with DPAPI for the current user before it is written to the
            // path that MSALTokenCacheHelper names.
            File.WriteAllBytes(MSALTokenCacheHelper.CacheFilePath, ProtectedData.Protect(Encoding.UTF8.GetBytes(cache), null, DataProtectionScope.CurrentUser));
            try
            {
                var auth = new MSEntraAuth(null);
                Assert.Equal("ana@example.test", (await MSEntraAuth.PublicClientApp.GetAccountsAsync()).Single().Username);
                await auth.ClearAllAccountsAsync();

                // A new instance reads the file again and finds no account, which shows that
                // clearing the accounts wrote the emptied cache back to the file.
                auth = new MSEntraAuth(null);
                Assert.Empty(await MSEntraAuth.PublicClientApp.GetAccountsAsync());
                await auth.ClearAllAccountsAsync();
            }
            finally
            {
                File.Delete(MSALTokenCacheHelper.CacheFilePath);
            }
        }

        [Fact]
        public async Task TokenIsNotHadWithoutAnAccountOrAWindow()
        {
            var auth = new MSEntraAuth(null);
            // With no account in the cache, the call throws MsalUiRequiredException and no access
            // token is kept.
            await Assert.ThrowsAsync<MsalUiRequiredException>(() => auth.AcquireSecusignSDKToken(true));
            Assert.False(auth.HasAccessToken);

            // An unreadable cache file shows whether the cache was touched.
            Directory.CreateDirectory(Path.GetDirectoryName(MSALTokenCacheHelper.CacheFilePath));
            File.WriteAllText(MSALTokenCacheHelper.CacheFilePath, "not a cache");
            try
            {
                await Assert.ThrowsAsync<InvalidOperationException>(() => auth.AcquireSecusignSDKToken(false));
                Assert.False(auth.HasAccessToken);
            }
            finally
            {
                File.Delete(MSALTokenCacheHelper.CacheFilePath);
            }
        }
    }
}
