/*
 * Runs a Google sign-in through the system web authenticator and stores the resulting user through
 * the account management service. The constructor sets the start URL to the configured OAuth
 * client id plus "/Google" and picks a callback URL for the platform. The outcome reaches callers
 * only as AuthSucceeded or AuthFailed. AuthSucceeded is raised after the account has been stored,
 * and any exception in the sign-in steps turns into AuthFailed carrying its message.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Linq;
using System.Net.Http.Headers;
using SYSAREN.Mobile.Constants;

namespace SYSAREN.Mobile.Services
{
    public class OAuthServiceGoogle : IOAuthServiceGoogle
    {
        private readonly ISysarenAccountManagementService _accountManagement;
        private readonly string _clientId;
        private readonly string _callbackUri;
        private readonly HttpClient _httpClient;

        public OAuthServiceGoogle(
            ISysarenAccountManagementService accountManagement, 
            HttpClient httpClient)
        {
            _accountManagement = accountManagement;
            _httpClient = httpClient;

            // Only iOS and Android are handled; constructing this service on any other platform
            // throws NotImplementedException.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    _clientId = $"{AppSingleton.Configuration.OAuthClientId}/Google";
                    _callbackUri = AppSingleton.Configuration.GoogleOAuthRedirectUrlIOs;
                    break;
                case Device.Android:
                    _clientId = $"{AppSingleton.Configuration.OAuthClientId}/Google";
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
                // The client id string doubles as the start URI, so it must be absolute once
                // "/Google" is appended; a malformed one throws here and ends in AuthFailed.
                var authResult = await WebAuthenticator.AuthenticateAsync(new Uri(_clientId), new Uri(_callbackUri));

                var accessToken = authResult?.AccessToken;
                
                // Covers both a null authenticator result and a missing token; neither reaches the
                // account service.
                if (String.IsNullOrEmpty(accessToken))
                {
                    AuthFailed?.Invoke(this, "missing or invalid token");
                    return;
                }

                // get from the returned url
                var email = authResult.Properties.First(x => x.Key == "email").Value;
                // First throws when a key is missing; the catch then raises AuthFailed.
                var userId = authResult.Properties.First(x => x.Key == "userId").Value;

                // create the account
                _accountManagement.SetUserAccountAsync(accessToken, email, userId, AuthProvider.Google).Wait();

                // signal that authentication succeeded
                AuthSucceeded?.Invoke(this, null);
            }
            catch (Exception ex)
            {
                // Failures in the blocking Wait() arrive wrapped in an AggregateException, so
                // AuthFailed receives that wrapper's message.
                AuthFailed?.Invoke(this, ex.Message);
            }
        }
    }
}
