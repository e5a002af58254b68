/*
 * Gives the typed API clients one way to call the SYSAREN web API. Each derived client passes its
 * base URL and the shared HttpClient to this base class, then calls GetAsync or SendAsync with a
 * path under the api/ root. SendAsync serializes any body to JSON and reads the whole answer as
 * text. A failure status becomes an ApiException carrying that text, and any other answer is
 * deserialized into the requested type.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SYSAREN.Mobile.ApiContracts
{
    /// <summary>
    /// Thrown by the API clients when the SYSAREN web API answers with a status that isn't success.
    /// </summary>
    public class ApiException : Exception
    {
        /// <summary>
        /// The numeric HTTP status and the raw body text of the failed answer, kept so callers can
        /// inspect what the server said.
        /// </summary>
        public int StatusCode { get; }
        public string Response { get; }

        public ApiException(string message, int statusCode, string response)
            : base(message)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }

    /// <summary>
    /// An API answer that carries a list.
    /// </summary>
    public class ItemsResponse<T>
    {
        public ICollection<T> Items { get; set; }
    }

    /// <summary>
    /// JSON over the shared HttpClient, every path under {baseUrl}api/.
    /// </summary>
    public abstract class ApiClientBase
    {
        private readonly string _baseUrl;
        private readonly HttpClient _httpClient;

        protected ApiClientBase(string baseUrl, HttpClient httpClient)
        {
            _baseUrl = baseUrl.TrimEnd('/') + "/api/";
            _httpClient = httpClient;
        }

        protected async Task<T> SendAsync<T>(HttpMethod method, string path, object body = null)
        {
            using (var request = new HttpRequestMessage(method, _baseUrl + path))
            {
                if (body != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

                using (var response = await _httpClient.SendAsync(request).ConfigureAwait(false))
                {
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // The body is read before the status check so that ApiException.Response holds
                    // the server's error text.
                    if (!response.IsSuccessStatusCode)
                        throw new ApiException($"The HTTP status code of the response was not expected ({(int)response.StatusCode}).", (int)response.StatusCode, text);
                    // An empty body, such as a 204 answer, yields default(T), which is null for
                    // the reference types these clients request.
                    return string.IsNullOrEmpty(text) ? default(T) : JsonConvert.DeserializeObject<T>(text);
                }
            }
        }

        protected Task<T> GetAsync<T>(string path) => SendAsync<T>(HttpMethod.Get, path);

        /// <summary>
        /// The untyped overload deserializes into object and drops it; a non-success status still
        /// throws ApiException.
        /// </summary>
        protected Task SendAsync(HttpMethod method, string path, object body = null) => SendAsync<object>(method, path, body);
    }
}
