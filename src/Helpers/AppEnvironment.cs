using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using SYSAREN.Mobile.ApiContracts;
using SYSAREN.Mobile.Models;
using SYSAREN.Mobile.Persistence;

namespace SYSAREN.Mobile.Helpers
{
    public interface IAppEnvironment
    {
        Task SetUserAsync(User user);
        Task VerifyClientBearerTokenSetAsync(HttpClient client, string token = null);
        Task<bool> IsAuthTokenValidAsync();
        Task<bool> IsUserAccountValidAsync();
        void LogoutAccount();
    }

    /// <summary>
    /// The signed-in account: kept in secure storage, and its access token on the shared HttpClient.
    /// </summary>
    public class AppEnvironment : IAppEnvironment
    {
        private readonly ISecureStorageAccountStore _accountStore;
        private readonly IIdentityApiClient _identityApiClient;
        private readonly HttpClient _httpClient;

        public AppEnvironment(ISecureStorageAccountStore accountStore, IIdentityApiClient identityApiClient, HttpClient httpClient)
        {
            _accountStore = accountStore;
            _identityApiClient = identityApiClient;
            _httpClient = httpClient;
        }

        public async Task SetUserAsync(User user)
        {
            await _accountStore.SaveAccountAsync(user);
        }

        /// <summary>
        /// Without a token, the stored user's access token is used; no token removes the header.
        /// </summary>
        public async Task VerifyClientBearerTokenSetAsync(HttpClient client, string token = null)
        {
            if (token == null)
                token = (await _accountStore.GetAccountAsync())?.AccessToken;

            client.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(token)
                ? null
                : new AuthenticationHeaderValue("Bearer", token);
        }

        /// <summary>
        /// Google and Facebook sign-ins carry no expiry, so only a set expiration can run out.
        /// </summary>
        public async Task<bool> IsAuthTokenValidAsync()
        {
            var user = await _accountStore.GetAccountAsync();
            return !string.IsNullOrEmpty(user?.AccessToken)
                && (user.AccessTokenExpiration == default(DateTimeOffset) || user.AccessTokenExpiration > DateTimeOffset.Now);
        }

        public async Task<bool> IsUserAccountValidAsync()
        {
            var user = await _accountStore.GetAccountAsync();
            if (string.IsNullOrEmpty(user?.Id) || string.IsNullOrEmpty(user.Email) || string.IsNullOrEmpty(user.AccessToken))
                return false;

            try
            {
                return await _identityApiClient.GetAccountAsync() != null;
            }
            catch (ApiException)
            {
                // The API no longer accepts the stored token.
                return false;
            }
        }

        public void LogoutAccount()
        {
            _accountStore.RemoveAccounts();
            _httpClient.DefaultRequestHeaders.Authorization = null;
        }
    }
}
