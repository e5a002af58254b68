// Stand-in for Xamarin.Essentials' device features: the sign-in browser. Instead of showing a web page it GETs the
// URL without following redirects and, when the answer redirects to the callback URL, returns its parameters;
// anything else counts as the user cancelling (TaskCanceledException).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class WebAuthenticatorResult
    {
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        public string AccessToken => Properties.TryGetValue("access_token", out var token) ? token : null;
    }

    public static class WebAuthenticator
    {
        public static async Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            string location;
            try
            {
                using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                using (var response = await client.GetAsync(url).ConfigureAwait(false))
                    // ToString() would add a slash after "//" of a custom scheme.
                    location = (int)response.StatusCode / 100 == 3 ? response.Headers.Location?.OriginalString : null;
            }
            catch (HttpRequestException e)
            {
                throw new TaskCanceledException("The sign-in page could not be loaded.", e);
            }

            if (location == null || !location.StartsWith(callbackUrl.OriginalString, StringComparison.Ordinal))
                throw new TaskCanceledException("The user canceled the sign-in.");

            var result = new WebAuthenticatorResult();
            var hash = location.IndexOf('#');
            var query = location.IndexOf('?');
            if (hash >= 0) AddPairs(result.Properties, location.Substring(hash + 1));
            if (query >= 0 && hash < 0) AddPairs(result.Properties, location.Substring(query + 1));
            else if (query >= 0 && query < hash) AddPairs(result.Properties, location.Substring(query + 1, hash - query - 1));
            return result;
        }

        static void AddPairs(Dictionary<string, string> properties, string pairs)
        {
            foreach (var pair in pairs.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                var key = eq < 0 ? pair : pair.Substring(0, eq);
                var value = eq < 0 ? "" : pair.Substring(eq + 1);
                properties[Decode(key)] = Decode(value);
            }
        }

        static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
    }
}
