/*
 * Gets an access token through MSAL for one API scope. The client id and scope come from the
 * environment in the debug registry settings, and Prod is used when there are none. The
 * constructor stores the parent window and then builds a shared public client app whose user token
 * cache is handed to MSALTokenCacheHelper. AcquireSecusignSDKToken first picks an account, then
 * tries silent acquisition, and falls back to an interactive dialog unless the caller asked for
 * silent only. Any failure is logged, clears HasAccessToken, and is rethrown, with cancel and
 * invalid-client errors mapped to their own exception types.
 */
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LTDClient.Core.MSAL
{

    public class MSEntraAuth
    {
        private const string _ClientId = "<prod-client-id>";
        private const string _ClientIdPre = "<pre-client-id>";
        private const string _ClientIdTest = "<test-client-id>";
        private const string _ClientIdDev = "<dev-client-id>";

        private static readonly IEnumerable<string> _scopesDev = new List<string> { "api://<dev-api-app-id>/secusignWS" };
        private static readonly IEnumerable<string> _scopesPre = new List<string> { "api://<pre-api-app-id>/secusignWS" };
        private static readonly IEnumerable<string> _scopesTest = new List<string> { "api://<test-api-app-id>/secusignWS" };
        private static readonly IEnumerable<string> _scopesProd = new List<string> { "api://<prod-api-app-id>/secusignWS" };

        /// <summary>
        /// Static, so each new MSEntraAuth rebuilds and replaces the app for every instance; the
        /// window callback then belongs to whichever instance built it last.
        /// </summary>
        public static IPublicClientApplication PublicClientApp { get; private set; }
        public IAccount mCurrentAccount;
        public IWin32Window mParentWindow;
        public AuthenticationResult AuthResult { get; private set; }
        private bool m_HasAccessToken;
        public bool HasAccessToken { get => m_HasAccessToken; private set => m_HasAccessToken = value; }
        /// <summary>
        /// Starts true, so an instance's first silent call forces a server refresh instead of
        /// returning a cached token. It turns false only after a silent success, so interactive or
        /// failed attempts keep forcing it next time.
        /// </summary>
        private bool mRefreshToken = true;
        public MSEntraAuth(IWin32Window parent)
        {
            SetParent(parent);
            BuildMSAL();
        }
        /// <summary>
        /// Reads the same setting as GetClientId, so scopes and client id always come from the same
        /// environment. A null RegSettings or Debug, or any value not matched below, falls to Prod.
        /// </summary>
        private static IEnumerable<string> GetScopes()
        {
            var env = ServiceEnvironment.Prod;
            if (Common.RegSettings?.Debug != null)
            {
                env = Common.RegSettings.Debug.UserEnv;
            }
            switch (env)
            {
                case ServiceEnvironment.Pre:
                    Logger.DebugLog($"Login with env '{env}'");
                    return _scopesPre;
                case ServiceEnvironment.Test:
                    Logger.DebugLog($"Login with env '{env}'");
                    return _scopesTest;
                case ServiceEnvironment.Dev:
                    Logger.DebugLog($"Login with env '{env}'");
                    return _scopesDev;
                default:
                    Logger.DebugLog($"Login with env '{env}'");
                    return _scopesProd;
            }

        }
        private static string GetClientId()
        {
            var env = ServiceEnvironment.Prod;
            if (Common.RegSettings?.Debug != null)
            {
                env = Common.RegSettings.Debug.UserEnv;
            }
            switch (env)
            {
                case ServiceEnvironment.Pre:
                    Logger.DebugLog($"Login with env '{env}'");
                    return _ClientIdPre;
                case ServiceEnvironment.Test:
                    Logger.DebugLog($"Login with env '{env}'");
                    return _ClientIdTest;
                case ServiceEnvironment.Dev:
                    Logger.DebugLog($"Login with env '{env}'");
                    return _ClientIdDev;
                default:
                    Logger.DebugLog($"Login with env '{env}'");
                    return _ClientId;
            }

        }
        /// <summary>
        /// The authority accepts work accounts from multiple organisations, and the true argument
        /// turns on authority validation. The parent-window lambda is read each time a window is
        /// needed, so a later SetParent changes the dialog owner.
        /// </summary>
        private void BuildMSAL()
        {
            var clientId = GetClientId();
            Logger.DebugLog("msEntraClientId loaded: " + clientId);
            var options = new PublicClientApplicationOptions
            {
                ClientId = clientId,
            };
            PublicClientApp = PublicClientApplicationBuilder.CreateWithApplicationOptions(options)
                                                            .WithAuthority(AadAuthorityAudience.AzureAdMultipleOrgs, true)
                                                            .WithDefaultRedirectUri()
                                                            .WithParentActivityOrWindow(() => this.mParentWindow?.Handle)
                                                            .Build();

            // Runs right after Build and before any account lookup, so GetAccountsAsync and silent
            // calls see tokens the helper restores.
            MSALTokenCacheHelper.Enable(PublicClientApp.UserTokenCache);

        }
        public void SetParent(IWin32Window parent)
        {
            mParentWindow = parent;
        }

        public void SetAccount(IAccount account)
        {
            mCurrentAccount = account;
        }
        /// <summary>
        /// Clears the current account first and then removes every cached account from the token
        /// cache. The next silent call then finds no account and needs the interactive path.
        /// </summary>
        public async Task ClearAllAccountsAsync()
        {
            mCurrentAccount = null;
            var accounts = await GetAllAccountsAsync();
            foreach (var account in accounts)
            {
                await PublicClientApp.RemoveAsync(account);
            }
            accounts = await GetAllAccountsAsync();
        }
        private async Task<List<IAccount>> GetAllAccountsAsync()
        {
            var allAccounts = new List<IAccount>();
            allAccounts.AddRange(await PublicClientApp.GetAccountsAsync());
            return allAccounts;
        }
        public async Task<AuthenticationResult> AcquireSecusignSDKToken(bool onlySilent, IAccount account = null)
        {
            Logger.Log($"Login with onlySilent '{onlySilent}'");
            Logger.Indent();
            try
            {
                // Interactive login needs an owner window, so a non-silent call without one fails
                // before MSAL is touched.
                if (!onlySilent && mParentWindow == null)
                {
                    Logger.Log("msLogin with ParentWindow NULL");
                    throw new InvalidOperationException("not silent with parentWindow NULL");
                }
                // Account order: the argument, then the current account, then the first cached
                // account.
                account ??= mCurrentAccount;
                if (account == null)
                {
                    try
                    {
                        var accounts = await GetAllAccountsAsync();
                        account = accounts.FirstOrDefault();
                        if (account == null)
                        {
                            Logger.Log("No eMail cached, can't get current Account");
                        }
                        else
                        {
                            // At this point mCurrentAccount is always null, so the cached account
                            // found here is kept for later calls.
                            mCurrentAccount ??= account;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Log($"CurrentAccount failed {e}");
                        throw;
                    }

                }

                var scopes = GetScopes();
                Logger.DebugLog("Loaded scopes : " + string.Join(" - ", scopes));
                try
                {
                    Logger.Log($"Is RefreshToken ? '{mRefreshToken}'");
                    // When account is still null, MSAL raises MsalUiRequiredException, which leads
                    // into the interactive branch below.
                    AuthResult = await PublicClientApp.AcquireTokenSilent(scopes, account).WithForceRefresh(mRefreshToken).ExecuteAsync();
                    mRefreshToken = false;
                    Logger.Log("msLogin DONE");
                }
                catch (MsalUiRequiredException)
                {
                    if (!onlySilent)
                    {
                        Logger.Log("msLogin with InvalidGrant");
                        // Invoke runs the lambda on the form's UI thread so the dialog starts
                        // there; the Task it returns is then awaited here. Non-form owners start
                        // the dialog on the calling thread.
                        if (mParentWindow is Form frm)
                        {
                            AuthResult = await (Task<AuthenticationResult>)frm.Invoke(new Func<Task<AuthenticationResult>>(() =>
                                PublicClientApp.AcquireTokenInteractive(scopes)
                                             .WithAccount(account)
                                             .WithParentActivityOrWindow(mParentWindow?.Handle)
                                             .WithExtraScopesToConsent(new List<string>())
                                             .ExecuteAsync()));
                        }
                        else
                        {
                            AuthResult = await PublicClientApp.AcquireTokenInteractive(scopes)
                                                       .WithAccount(account)
                                                       .WithParentActivityOrWindow(mParentWindow?.Handle)
                                                       .WithExtraScopesToConsent(new List<string>())
                                                       .ExecuteAsync();
                        }
                    }
                    else
                    {
                        // This rethrow skips the sibling catch below and goes straight to the
                        // outer handler, where HasAccessToken is cleared.
                        throw;
                    }
                }
                catch (Exception e)
                {
                    // Errors from the silent call other than MsalUiRequiredException are logged
                    // here too and then rethrown to the outer handler.
                    Logger.Log($"Can't acquire token '{e}'");
                    throw;
                }
                Logger.Log("msLogin DONE");
                // Set only after either path has stored an AuthResult.
                HasAccessToken = true;
                return AuthResult;
            }
            catch (Exception e)
            {
                // Every failure ends here, including the window precondition and the account
                // lookup.
                Logger.Log($"TryToLogin Exception '{e}'");
                Logger.Log($"TryToLogin Exception '{e.HResult}'");
                HasAccessToken = false;
                // For example, when the user closes the dialog, MSAL reports the error code
                // "authentication_canceled"; the caller gets
                // MSALInteractiveLoginCancelledException wrapping the original error.
                if (e is MsalClientException msalClient && "authentication_canceled".Equals(msalClient.ErrorCode))
                {
                    Logger.Log("MSLogin was Cancelled by User From dialog");
                    throw new MSALInteractiveLoginCancelledException(e);
                }
                // An "invalid_client" service error usually means the client id does not match the
                // registered app for the chosen environment.
                if (e is MsalServiceException msalService && "invalid_client".Equals(msalService.ErrorCode))
                {
                    Logger.Log("MSLogin was invalid_client");
                    throw new MSALInvalidClientException(e);
                }
                // A failure with the HResult of an operation cancelled by the user (ERROR_CANCELLED)
                // is also treated as a cancel from the dialog.
                if (e.HResult == unchecked((int)0x800704C7))
                {
                    Logger.Log("MSLogin was Cancelled by User From dialog");
                    throw new MSALInteractiveLoginCancelledException(e);
                }
                // Other errors are rethrown unchanged, which keeps the original stack trace.
                throw;
            }
            finally
            {
                // Runs on every outcome, so it always balances the Indent made at entry.
                Logger.Unindent();
                Logger.Log("TryToLogin Exit");
            }
        }
    }
}
