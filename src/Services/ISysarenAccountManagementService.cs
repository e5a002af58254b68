/*
 * Builds and stores the signed-in User, either from an OidcClient LoginResult or from a token,
 * email and user id, recording the provider. It can also look up a SYSAREN account for a given
 * token.
 */
using System.Threading.Tasks;
using IdentityModel.OidcClient;
using SYSAREN.Mobile.Constants;
using SYSAREN.Mobile.Models;

namespace SYSAREN.Mobile.Services
{
    public interface ISysarenAccountManagementService
    {
        Task<User> GetSysarenAccountForTrustedSource(string token);
        Task SetUserAccountAsync(LoginResult result, AuthProvider provider);
        Task SetUserAccountAsync(string accessToken, string email, string userId, AuthProvider provider);
    }
}
