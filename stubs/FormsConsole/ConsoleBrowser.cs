// Stand-in for the phone's screen and the Xamarin.Forms platform (a renderer): the browser that the sign-in opens.
// There is no one to type a password into a web page here, so it requests the start URL without following
// redirects and takes the redirect to the app's end URL as the sign-in's answer.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient.Browser;

namespace FormsConsole
{
    public sealed class ConsoleBrowser : IBrowser
    {
        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            try
            {
                using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                {
                    var url = new Uri(options.StartUrl);
                    for (var hop = 0; hop < 5; hop++) // follows the server's own redirects, never the app's end URL
                    {
                        using (var response = await http.GetAsync(url, cancellationToken).ConfigureAwait(false))
                        {
                            var location = response.Headers.Location?.OriginalString;
                            if (location != null && location.StartsWith(options.EndUrl, StringComparison.Ordinal))
                                return new BrowserResult { ResultType = BrowserResultType.Success, Response = location };
                            var next = location == null ? null : new Uri(url, location);
                            if (next == null || (next.Scheme != Uri.UriSchemeHttp && next.Scheme != Uri.UriSchemeHttps))
                                return new BrowserResult
                                {
                                    ResultType = BrowserResultType.HttpError,
                                    Error = $"{(int)response.StatusCode} {response.ReasonPhrase} from {url}" +
                                            (location == null ? ", no redirect to " + options.EndUrl : ", redirected to " + location),
                                };
                            url = next;
                        }
                    }
                    return new BrowserResult { ResultType = BrowserResultType.HttpError, Error = "too many redirects, last " + url };
                }
            }
            catch (Exception e) when (!cancellationToken.IsCancellationRequested)
            {
                return new BrowserResult { ResultType = BrowserResultType.UnknownError, Error = e.Message };
            }
        }
    }
}
