using System.Net.Http;
using System.Threading.Tasks;

namespace SYSAREN.Mobile.ApiContracts
{
    public interface IIdentityApiClient
    {
        Task<AccountResponse> GetAccountAsync();
    }

    /// <summary>
    /// The account the bearer token belongs to; the API answers 401 to a token it doesn't know.
    /// </summary>
    public class IdentityApiClient : ApiClientBase, IIdentityApiClient
    {
        public IdentityApiClient(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient) { }

        public Task<AccountResponse> GetAccountAsync() => GetAsync<AccountResponse>("identity/account");
    }

    public class AccountResponse
    {
        public string Id { get; set; }
        public string Email { get; set; }
    }
}
