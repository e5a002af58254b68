/*
 * Asks the web API for the addresses at a latitude and longitude, and returns them in a
 * GeocodingResponse.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;

namespace SYSAREN.Mobile.ApiContracts
{
    public interface IGeocodingApiClient
    {
        Task<GeocodingResponse> GetAddressAsync(double latitude, double longitude);
    }

    /// <summary>
    /// Reverse geocoding: the addresses found at a position, best first.
    /// </summary>
    public class GeocodingApiClient : ApiClientBase, IGeocodingApiClient
    {
        public GeocodingApiClient(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient) { }

        /// <summary>
        /// The invariant culture always writes a dot as the decimal point, e.g. 47.6 and not 47,6
        /// under a comma-decimal locale, so the query numbers read the same on every device.
        /// </summary>
        public Task<GeocodingResponse> GetAddressAsync(double latitude, double longitude) =>
            GetAsync<GeocodingResponse>(string.Format(CultureInfo.InvariantCulture, "geocoding?latitude={0}&longitude={1}", latitude, longitude));
    }

    public class GeocodingResponse
    {
        public ICollection<string> Addresses { get; set; }
    }
}
