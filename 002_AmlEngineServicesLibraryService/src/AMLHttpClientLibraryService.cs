/*
 * Abstract base for AML library services that keeps the current server profile and one HttpClient
 * shared across all instances, and leaves storage operations such as listing, upload, delete and
 * restore to subclasses. Its static helpers download a URL, turning any user info in it into a
 * Basic Authorization header on the request, and then either return the raw stream or unpack a zip
 * collection into in-memory streams for its .aml and .amlx entries. SetServerAsync probes a server
 * with a five-second limit, and ProcessResourceStreamFromURLAsync passes a downloaded stream to a
 * callback while tracking failed logins on the profile.
 */
using Aml.Engine.Resources.Files;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Catalogue;
using Aml.Engine.Services.Interfaces;
using Aml.Engine.Services.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static Aml.Engine.CAEX.CAEXDocument;

namespace Aml.Engine.Services.LibraryService
{

    public abstract class AMLHttpClientLibraryService : IAMLLibraryService, IAMLService
    {
        protected AMLHttpClientLibraryService() { }

        public string ResponseMessage { get; protected set; } = string.Empty;

        private static HttpClient _webClient = null;

        /// <summary>
        /// One HttpClient is shared by all instances. Downloads set their Authorization header on
        /// each request message, not on the client's default headers.
        /// </summary>
        internal static HttpClient WebClient { get => _webClient ?? (_webClient = new HttpClient()); }

        /// <summary>
        /// Set by SetServerAsync or by derived classes, and read by the failed-login tracking in
        /// CheckResponse.
        /// </summary>
        public AMLLibraryServerProfile ServerProfile { get; protected set; }

        /// <summary>
        /// Returns an empty list when the model has no URL or the download fails; a Document or
        /// Exchange yields one stream named by FilePath, a Collection yields one stream per archive
        /// entry, and other file types yield an empty list.
        /// </summary>
        public static async Task<List<AMLResourceStream>> GetAMLFilestreamsAsync(AMLFileMetaModel amlFileModel)
        {
            if (string.IsNullOrEmpty(amlFileModel.URL)) return new List<AMLResourceStream>();
            var fileStream = await ResourceStreamFromURLAsync(amlFileModel.URL).ConfigureAwait(false);
            if (fileStream is null) return new List<AMLResourceStream>();

            List<AMLResourceStream> filestreams = amlFileModel.FileType switch
            {
                AMLFileType.Collection => await GetAMLFilestreamsFromZipArchiveAsync(fileStream).ConfigureAwait(false),
                AMLFileType.Document or AMLFileType.Exchange => new List<AMLResourceStream>(1) { new AMLResourceStream(fileStream, amlFileModel.FileType, amlFileModel.FilePath) },
                _ => new List<AMLResourceStream>()
            };
            return filestreams;
        }
        /// <summary>
        /// The archive is opened with leaveOpen, so disposing it does not close the caller's
        /// stream; only entries whose names end in ".aml" or ".amlx" (case-sensitive) are returned.
        /// </summary>
        public static async Task<List<AMLResourceStream>> GetAMLFilestreamsFromZipArchiveAsync(Stream stream)
        {
            List<AMLResourceStream> files = new();
            using (System.IO.Compression.ZipArchive archive = new(stream, System.IO.Compression.ZipArchiveMode.Read, leaveOpen: true))
            {
                foreach (var entry in archive.Entries.Where(entry => entry.Name.EndsWith(".aml") || entry.Name.EndsWith(".amlx")))
                {
                    // Directory parts of the entry path are dropped and names containing invalid
                    // file name characters are skipped, so each result carries a plain file name.
                    string filename = Path.GetFileName(entry.FullName);
                    if (filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) continue;

                    // Each entry is copied into its own MemoryStream and rewound to position 0, so
                    // the stream stays readable after the archive is disposed.
                    MemoryStream ms = new();
                    await entry.Open().CopyToAsync(ms);
                    if (ms.CanSeek)
                        ms.Seek(0, SeekOrigin.Begin);

                    // Entries ending in ".amlx" become Exchange, the rest become Document.
                    AMLFileType fileType = filename.EndsWith(".amlx") ? AMLFileType.Exchange : AMLFileType.Document;
                    files.Add(new AMLResourceStream(ms, fileType, filename));
                }
                return files;
            }
        }

        public abstract Task<bool> RegisterServerProfileAsync(AMLLibraryServerProfile server);

        public abstract Task<Aml.Engine.Resources.Catalogue.PublicLibraryCatalog> LoadLibraryCatalogAsync(AMLLibraryServerDataProfile data);

        public abstract Task<ValueTuple<bool, string>> DeleteAsync(AMLLibraryServerDataProfile data, string fileName, bool backup);

        public abstract Task<ValueTuple<bool, string>> RestoreAsync(AMLLibraryServerDataProfile data, string fileName);

        public abstract Task<IClassRepository> LoadClassRepositoryAsync(AMLLibraryServerDataProfile data, ClassRepositoryEnum repositoryType);

        public abstract string FileUri(AMLLibraryServerDataProfile data, string fileName);

        public abstract Task<List<AMLFileMetaModel>> GetDocumentsAsync(AMLLibraryServerDataProfile data);

        public abstract Task<ValueTuple<bool, string>> CheckDataConnection(AMLLibraryServerDataProfile data);

        public abstract Task<Stream> GetStreamAsync(AMLLibraryServerDataProfile data, string filename);

        public Task<Stream> GetStreamAsync(string url)
        {
            return ResourceStreamFromURLAsync(url);
        }


        public abstract Task<IAMLFile> LoadAMLFileAsync(AMLFileMetaModel fileModel);

        public abstract Task<ValueTuple<bool, string>> PutStreamAsync(AMLLibraryServerDataProfile data, string fileName, Stream fileStream, bool exchange = false);
        public abstract Task<ValueTuple<bool, string>> UploadAMLDocumentAsync(AMLLibraryServerDataProfile data, CAEXDocument amlDocument, bool replace);

        /// <summary>
        /// The profile is assigned before the URL check, so it stays set even when the method
        /// throws ArgumentNullException for an empty ServerURL; that exception is raised outside
        /// the try and reaches the caller.
        /// </summary>
        protected async Task<bool> SetServerAsync(AMLLibraryServerProfile server)
        {
            ServerProfile = server;
            if (string.IsNullOrEmpty(server.ServerURL))
                throw new ArgumentNullException("server", "Server URL not defined");
            try
            {
                // Timeout after 5 seconds ...
                CancellationTokenSource tokenSource = new ();
                // Clears the default headers on the shared client, which affects every instance
                // that uses WebClient.
                WebClient.DefaultRequestHeaders.Clear();

                var url = server.ServerURL.TrimEnd('/');
                if (server.PortNumber > 0)
                    url += ":" + server.PortNumber.ToString();
                var request = WebClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, tokenSource.Token);
                // If no response arrives within five seconds, WaitAsync throws TimeoutException,
                // which the catch turns into false like any other failure.
                var response = await request.WaitAsync(TimeSpan.FromSeconds(5), tokenSource.Token);

                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the response body stream for an absolute http or https URL; it returns null for
        /// any other URL, a non-success status or any exception. The response is not disposed, so
        /// the caller owns the returned stream.
        /// </summary>
        public static async Task<Stream> ResourceStreamFromURLAsync(string url)
        {
            if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out Uri uri) && uri.IsAbsoluteUri && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                try
                {
                    // HttpRequestUrl excludes the user info, so credentials travel only in the
                    // Authorization header, e.g. user info "u:p" becomes Basic with the Base64 of
                    // "u:p".
                    string userInfoString = uri.GetComponents(UriComponents.UserInfo, UriFormat.UriEscaped);
                    string httpRequestUrlString = uri.GetComponents(UriComponents.HttpRequestUrl, UriFormat.UriEscaped);
                    using var request = new HttpRequestMessage(HttpMethod.Get, httpRequestUrlString);
                    if (!string.IsNullOrEmpty(userInfoString))
                    {
                        var components = userInfoString.Split(':');
                        string user = components[0];
                        // Without a ':' the password is empty; with more than one ':' the
                        // component count is not 2, so the password is also empty.
                        string password = components.Length == 2 ? components[1] : "";
                        string encodedCredential = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{user}:{password}"));
                        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", encodedCredential);
                    }
                    var response = await WebClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                    response.EnsureSuccessStatusCode(); //400..600 throws HttpRequestException
                    return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Only reached for non-success responses: 401 counts a failed login, and any other status
        /// resets the count.
        /// </summary>
        private void CheckResponse(HttpResponseMessage response)
        {
            // invalid authentication
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                ServerProfile.LoginFailed();
            else
                ServerProfile.ResetFailedLogins();
        }

        /// <summary>
        /// Returns the continuation's result on success, or default(T) for an unusable URL, a
        /// non-success status or any exception, including one thrown by the continuation.
        /// </summary>
        public async Task<T> ProcessResourceStreamFromURLAsync<T>(string url, Func<Stream, T> continuation)
        {
            if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out Uri uri) && uri.IsAbsoluteUri && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                try
                {
                    string userInfoString = uri.GetComponents(UriComponents.UserInfo, UriFormat.UriEscaped);
                    string httpRequestUrlString = uri.GetComponents(UriComponents.HttpRequestUrl, UriFormat.UriEscaped);
                    using var request = new HttpRequestMessage(HttpMethod.Get, httpRequestUrlString);
                    if (!string.IsNullOrEmpty(userInfoString))
                    {
                        var components = userInfoString.Split(':');
                        string user = components[0];
                        string password = components.Length == 2 ? components[1] : "";
                        string encodedCredential = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{user}:{password}"));
                        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", encodedCredential);
                    }
                    using var response = await WebClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                    if (response.IsSuccessStatusCode)
                    {
                        ServerProfile?.ResetFailedLogins();
                        // The response stays undisposed until the continuation has run, because
                        // the awaited continuation completes before the using scope ends.
                        return await response.Content.ReadAsStreamAsync().ContinueWith(t => continuation(t.Result)).ConfigureAwait(false);
                    }
                    // A null ServerProfile makes this throw, and the catch below turns that into
                    // default.
                    CheckResponse(response);
                    return default;
                }
                catch
                {
                    return default;
                }
            }
            return default;
        }
    }

}
