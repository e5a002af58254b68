/*
 * Turns a completed sign-in into the app's stored User and makes sure the shared HttpClient
 * carries that user's bearer token. One SetUserAccountAsync overload takes an OpenID Connect
 * LoginResult and reads email and names from its claims. The other takes an access token, email
 * and user id from an OAuth provider and builds a single sub claim. Both store the user through
 * the app environment first and only then set the client token.
 */
using IdentityModel.Client;
using IdentityModel.OidcClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using SYSAREN.Mobile.ApiContracts;
using SYSAREN.Mobile.Constants;
using SYSAREN.Mobile.Helpers;
using SYSAREN.Mobile.Models;

namespace SYSAREN.Mobile.Services
{
    public class SysarenAccountManagementService : ISysarenAccountManagementService
    {
        private readonly HttpClient _httpClient;
        private readonly IAppEnvironment _environment;
        private readonly IDriverProfileApiClient _driverProfileApiClient;

        public SysarenAccountManagementService(
            HttpClient httpClient,
            IAppEnvironment environment, 
            IDriverProfileApiClient driverProfileApiClient)
        {
            _httpClient = httpClient;
            _environment = environment;
            _driverProfileApiClient = driverProfileApiClient;
        }

        public async Task<User> GetSysarenAccountForTrustedSource(string token)
        {
            // The grant type and client id are fixed, and the request carries the configured scope
            // and the caller's token as parameters.
            var response = await _httpClient.RequestTokenAsync(new TokenRequest
            {
                Address = AppSingleton.Configuration.SysarenApiExtensionGrantUrl,
                GrantType = "delegation",
                ClientId = "tcpmobileclient",
                Parameters =
                {
                    {"scope",AppSingleton.Configuration.SysarenApiScope},
                    {"token", token }
                }
            });

            return null;
        }

        public async Task SetUserAccountAsync(LoginResult result, AuthProvider provider)
        {
            // Claim types are lowered before comparing, so "Email" and "email" both fill Email; a
            // missing claim leaves that field null.
            var user = new User
            {
                Id = result.IdentityToken,
                AuthProvider = provider,
                // pull these out of claims for oauth
                Email = result.User.Claims.FirstOrDefault(x => x.Type.ToLower() == "email")?.Value,
                GivenName = result.User.Claims.FirstOrDefault(x => x.Type.ToLower() == "given_name")?.Value,
                FamilyName = result.User.Claims.FirstOrDefault(x => x.Type.ToLower() == "family_name")?.Value,
                // pull these out of login result which returns them for SYSAREN account
                Claims = result.User.Claims,
                RefreshToken = result.RefreshToken,
                AccessToken = result.AccessToken,
                AccessTokenExpiration = result.AccessTokenExpiration
            };

            await _environment.SetUserAsync(user);
            // An absent access token is passed as an empty string rather than null.
            await _environment.VerifyClientBearerTokenSetAsync(_httpClient, result?.AccessToken ?? "");
        }

        public async Task SetUserAccountAsync(string accessToken, string email, string userId, AuthProvider provider)
        {
            List<Claim> claims = new List<Claim>() {
                new Claim("sub", userId),
            };

            // Id and AccessToken both hold the access token here; RefreshToken and
            // AccessTokenExpiration are not set, so they keep their defaults.
            var user = new User
            {
                Id = accessToken,
                AuthProvider = provider,
                // pull these out of claims for oauth
                Email = email,
                // pull these out of login result which returns them for SYSAREN account
                Claims = claims,
                AccessToken = accessToken,
            };

            await _environment.SetUserAsync(user);
            await _environment.VerifyClientBearerTokenSetAsync(_httpClient, accessToken ?? "");
        }
    }
}
