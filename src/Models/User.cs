/*
 * Holds the signed-in account: who it is, the provider used to sign in, its claims and its tokens.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using SYSAREN.Mobile.Constants;

namespace SYSAREN.Mobile.Models
{
    /// <summary>
    /// The signed-in account, kept in secure storage as JSON.
    /// </summary>
    public class User
    {
        public string Id { get; set; }
        public AuthProvider AuthProvider { get; set; }
        public string Email { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        /// <summary>
        /// Claim has no parameterless constructor, so reading this back from JSON needs
        /// ClaimConverter.
        /// </summary>
        public IEnumerable<Claim> Claims { get; set; }
        public string RefreshToken { get; set; }
        public string AccessToken { get; set; }
        /// <summary>
        /// Left at default(DateTimeOffset) when a sign-in gives no expiry; IsAuthTokenValidAsync
        /// treats that default as never expiring.
        /// </summary>
        public DateTimeOffset AccessTokenExpiration { get; set; }
    }
}
