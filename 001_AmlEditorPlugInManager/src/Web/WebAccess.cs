/*
 * Fetches content from a local file or an HTTP(S) address and hands it to a callback as a stream,
 * using one HttpClient shared by the process. Both DownloadStream overloads parse the address and
 * read local files into memory. For web addresses they send a GET that carries Basic credentials
 * taken from the address's user-info part. The first overload reports success as a bool; the
 * second returns the callback's value or default(T). The static constructor also adds a
 * certificate check to ServicePointManager, and CheckInternetConnectivity tests whether an address
 * answers.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Aml.Editor.PlugInManager.Web
{
    public static class WebAccess
    {
        /// <summary>
        /// Created once in the static constructor and never replaced; every request in this class
        /// goes through it.
        /// </summary>
        public static readonly HttpClient WebClient;
        
        static WebAccess()
        {
            WebClient = new HttpClient();

            ServicePointManager.ServerCertificateValidationCallback += ValidateRemoteCertificate;
        }

        /// <summary>
        /// A certificate passes only when no policy errors were reported, so a name mismatch or an
        /// untrusted chain returns false.
        /// </summary>
        private static bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslpolicyerrors)
        {
            return sslpolicyerrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Returns true only when action was called. It returns false for a relative or unparsable
        /// address, an unsupported scheme, or a failed status. fallback runs only for a failed
        /// status or an HttpRequestException, not for a bad address. Other exceptions, such as a
        /// missing local file, reach the caller.
        /// </summary>
        public static async Task<bool> DownloadStream(string uri, Action<Stream> action, Action fallback)
        {
           
            try
            {
                // UriKind.Absolute rejects relative paths. An absolute Windows path such as
                // C:\p\x.zip parses as a file URI and takes the file branch.
                if (!Uri.TryCreate(uri, UriKind.Absolute, out var webUrl))
                    return false;

                if (webUrl.Scheme == Uri.UriSchemeFile)
                {
                    // The file is read whole, so the action always gets an in-memory stream.
                    var bytes = await File.ReadAllBytesAsync(webUrl.LocalPath).ConfigureAwait(false);
                    action.Invoke(new MemoryStream(bytes));
                    return true;
                }
                if (webUrl.Scheme == Uri.UriSchemeHttp || webUrl.Scheme == Uri.UriSchemeHttps)
                {
                    // userInfo is the escaped user:pw part of the address. url is the same address
                    // without it, so the credentials never appear in the request line.
                    var userInfo = webUrl.GetComponents(UriComponents.UserInfo, UriFormat.UriEscaped);
                    var url = webUrl.GetComponents(UriComponents.HttpRequestUrl, UriFormat.UriEscaped);
                    // The credentials go on this request, not on the shared client, so concurrent
                    // requests do not send each other's credentials.
                    using var request = new HttpRequestMessage(HttpMethod.Get, url);
                    if (!string.IsNullOrEmpty(userInfo))
                    {
                        // User info "user" gives password "" and the header encodes "user:". A
                        // password is used only when splitting gives exactly two parts.
                        var userName = userInfo.Split(':')[0];
                        var password = userInfo.Split(':').Length == 2 ? userInfo.Split(':')[1] : "";
                        var value = Convert.ToBase64String(Encoding.ASCII.GetBytes(userName + ":" + password));
                        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", value);
                    }
                   
                    // With ResponseHeadersRead the call returns once headers arrive, and the body
                    // is streamed as action reads it. The response is disposed when the block
                    // ends, so action must finish with the stream before it returns.
                    using (
                        HttpResponseMessage response =
                            await WebClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead)
                        .ConfigureAwait(false))
                    {
                        if (response != null && response.IsSuccessStatusCode)
                        {
                            var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                            action(stream);
                            return true;
                        }
                        // A non-success status, such as 404, calls fallback and returns false.
                        fallback?.Invoke();
                        return false;
                    }
                }
                return false;
            }
            catch (HttpRequestException)
            {
                fallback?.Invoke();
                return false;
            }
        }
        /// <summary>
        /// Same flow as the bool overload, but returns action's value. Every failure path returns
        /// default(T), which a caller cannot tell apart from a callback that returned that same
        /// value.
        /// </summary>
        public static async Task<T> DownloadStream<T>(string uri, Func<Stream, T> action, Action fallback)
        {

            try
            {
                if (!Uri.TryCreate(uri, UriKind.Absolute, out var url))
                    return default(T);

                if (url.Scheme == Uri.UriSchemeFile)
                {
                    var bytes = await File.ReadAllBytesAsync(url.LocalPath).ConfigureAwait(false);
                    // The callback gets a MemoryStream over the whole file, positioned at 0 and
                    // still readable after this method returns.
                    return action(new MemoryStream(bytes));
                }
                if (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps)
                {
                    var userInfo = url.GetComponents(UriComponents.UserInfo, UriFormat.UriEscaped);
                    var uriString = url.GetComponents(UriComponents.HttpRequestUrl, UriFormat.UriEscaped);
                    using var request = new HttpRequestMessage(HttpMethod.Get, uriString);
                    if (!string.IsNullOrEmpty(userInfo))
                    {
                        var userName = userInfo.Split(':')[0];
                        var password = userInfo.Split(':').Length == 2 ? userInfo.Split(':')[1] : "";
                        var value = Convert.ToBase64String(Encoding.ASCII.GetBytes(userName + ":" + password));
                        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", value);
                    }

                    using (
                        HttpResponseMessage response =
                            await WebClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead)
                                .ConfigureAwait(false))
                    {
                        if (response != null && response.IsSuccessStatusCode)
                        {
                            var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                           // action must read what it needs before returning. A T that reads the
                           // stream later would use a disposed response.
                           return action(stream);
                        }
                        fallback?.Invoke();
                        return default(T);
                    }
                }
                return default(T);
            }
            catch (HttpRequestException)
            {
                fallback?.Invoke();
                return default(T);
            }
        }

        /// <summary>
        /// Returns false at once when the OS reports no network. Otherwise it is true only for a
        /// success status from url, and any exception, including an invalid url, gives false.
        /// </summary>
        public static async Task<bool> CheckInternetConnectivity(string url, int timeoutMs = 1000)
        {
            try
            {
                var isNetwork = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
                if (isNetwork)
                {
                    var respose = await WebClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                    return respose.IsSuccessStatusCode;
                }
                return false;

            }
            catch
            {
                return false;
            }
        }
    }
}
