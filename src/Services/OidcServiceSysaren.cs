/*
 * Builds one OidcClient in the constructor from configuration values and a fixed client id, and
 * reuses it for every sign-in. RequestAuthenticationAsync runs the login through the injected
 * browser. It accepts the result only if it has no error and carries at least one claim, then
 * stores the user through the account service before raising AuthSucceeded. A rejected result
 * raises AuthFailed, while an exception is shown to the user as a connection alert and raises no
 * event.
 */
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using System;
using System.Linq;
using System.Threading.Tasks;
using SYSAREN.Mobile.Constants;

namespace SYSAREN.Mobile.Services
{
    /// <summary>
    /// Signs in against the SYSAREN identity server with OpenID Connect through the given browser.
    /// </summary>
    public class OidcServiceSysaren : IAuthenticationServiceSysaren
    {
        private readonly OidcClient _oidcClient;
        private readonly ISysarenAccountManagementService _accountManagement;
        private readonly IPageHelpers _pageHelpers;

        public event EventHandler AuthSucceeded;
        public event EventHandler<string> AuthFailed;

        public OidcServiceSysaren(
            IBrowser browser,
            ISysarenAccountManagementService accountManagement, 
            IPageHelpers pageHelpers)
        {
            _accountManagement = accountManagement;
            _pageHelpers = pageHelpers;

            var options = new OidcClientOptions
            {
                Authority = AppSingleton.Configuration.SysarenApiAuthorizeUrl,
                ClientId = "tcpmobileclient",
                Scope = AppSingleton.Configuration.SysarenApiScope,
                RedirectUri = AppSingleton.Configuration.SysarenApiRedirectUrl,
                Browser = browser
            };

            _oidcClient = new OidcClient(options);
        }

        public async Task RequestAuthenticationAsync()
        {
            try
            {
                var request = new LoginRequest();

                var result = await _oidcClient.LoginAsync(request);

                // A login that succeeds but has an empty claim set is also rejected; the account
                // service reads email and names from those claims.
                if (result == null || result.IsError || result.User?.Claims == null || !result.User.Claims.Any())
                {
                    // this can also be triggered if user remains on SYSAREN login page after 
                    //   secondary authentication completed
                    AuthFailed?.Invoke(this, result.Error);
                    return;
                }

                // return a user
                _accountManagement.SetUserAccountAsync(result, AuthProvider.SysarenAccount).Wait();

                // signal that authentication succeeded
                AuthSucceeded?.Invoke(this, null);
            }
            catch (InvalidOperationException ex)
            {
                // Both catch blocks show the same alert with the exception's message appended;
                // callers waiting on AuthFailed are not notified in either case.
                await _pageHelpers.DisplayAlertAsync("Connection Error", "Unable to connect to the SYSAREN service.  Check connection and try again. " + ex.Message);
            }
            catch (Exception ex)
            {
                await _pageHelpers.DisplayAlertAsync("Connection Error", "Unable to connect to the SYSAREN service.  Check connection and try again. " + ex.Message);
            }
        }
    }
}
