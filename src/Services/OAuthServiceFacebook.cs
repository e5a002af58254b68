/*
 * Runs a Facebook sign-in through the system web authenticator and, on success, stores the user
 * through the account management service. The constructor builds the start URL from the configured
 * OAuth client id plus "/Facebook" and picks a callback URL for the platform.
 * RequestAuthenticationAsync reports its outcome through the AuthSucceeded and AuthFailed events.
 * Exceptions from its sign-in steps become AuthFailed with the exception's message.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Linq;
using System.Net.Http.Headers;
using SYSAREN.Mobile.Constants;
using SYSAREN.Mobile.ApiContracts;

namespace SYSAREN.Mobile.Services
{
    public class OAuthServiceFacebook : IAuthenticationServiceFacebook
    {
        private readonly ISysarenAccountManagementService _accountManagement;
        private readonly string _clientId;
        private readonly string _callbackUri;

        public OAuthServiceFacebook(
            ISysarenAccountManagementService accountManagement)
        {
            _accountManagement = accountManagement;

            // Only iOS and Android are handled; on any other platform construction throws
            // NotImplementedException.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    _clientId = $"{AppSingleton.Configuration.OAuthClientId}/Facebook";
                    _callbackUri = AppSingleton.Configuration.GoogleOAuthRedirectUrlIOs;
                    break;
                case Device.Android:
                    _clientId = $"{AppSingleton.Configuration.OAuthClientId}/Facebook";
                    _callbackUri = AppSingleton.Configuration.GoogleOAuthRedirectUrlAndroid;
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public event EventHandler AuthSucceeded;
        public event EventHandler<string> AuthFailed;

        public async Task RequestAuthenticationAsync()
        {
            try
            {
                // _clientId is used as the start URI, so the configured client id plus "/Facebook"
                // must form an absolute URI; otherwise the Uri constructor throws and the catch
                // raises AuthFailed.
                var authResult = await WebAuthenticator.AuthenticateAsync(new Uri(_clientId), new Uri(_callbackUri));

                var accessToken = authResult?.AccessToken;

                // A null result and an empty token both end here without touching the account
                // service.
                if (String.IsNullOrEmpty(accessToken))
                {
                    AuthFailed?.Invoke(this, "missing or invalid token");
                    return;
                }

                // get from the returned url
                var email = authResult.Properties.First(x => x.Key == "email").Value;
                // First throws if the returned properties lack "email" or "userId"; the catch then
                // raises AuthFailed.
                var userId = authResult.Properties.First(x => x.Key == "userId").Value;

                // create the account
                _accountManagement.SetUserAccountAsync(accessToken, email, userId, AuthProvider.Facebook).Wait();

                // signal that authentication succeeded
                AuthSucceeded?.Invoke(this, null);
            }
            catch (Exception ex)
            {
                // Wait() wraps failures from storing the account in an AggregateException, so the
                // message passed to AuthFailed is that wrapper's message.
                AuthFailed?.Invoke(this, ex.Message);
            }
        }
    }
}
