// Stand-in for the WebDAV client library (WebDav.Client), which no registry here serves: a working replacement over HttpClient.
using System.Net;
using System.Net.Http.Headers;
using System.Xml.Linq;

namespace WebDav
{
    /// <summary>
    /// How a client reaches its server: the address that relative request paths are resolved
    /// against, and the credentials answered to the server's authentication challenge.
    /// </summary>
    public class WebDavClientParams
    {
        public Uri BaseAddress { get; set; }

        public ICredentials Credentials { get; set; }
    }

    public class MoveParameters
    {
        /// <summary>
        /// Whether an existing resource at the destination is replaced.
        /// </summary>
        public bool Overwrite { get; set; }
    }

    /// <summary>
    /// A WebDAV client over HttpClient: PROPFIND of a folder or file with its members, GET, PUT,
    /// MOVE and DELETE.
    /// </summary>
    public class WebDavClient : IDisposable
    {
        private static readonly XNamespace Dav = "DAV:";
        private static readonly HttpMethod PropfindMethod = new("PROPFIND");
        private static readonly HttpMethod MoveMethod = new("MOVE");
        private readonly HttpClient _client;

        public WebDavClient(WebDavClientParams parameters)
        {
            var handler = new HttpClientHandler { Credentials = parameters.Credentials, PreAuthenticate = true };
            _client = new HttpClient(handler) { BaseAddress = parameters.BaseAddress };
        }

        /// <summary>
        /// Lists a resource and, for a folder, its direct members (Depth 1).
        /// </summary>
        public Task<PropfindResponse> Propfind(string requestUri) => Propfind(ToUri(requestUri));

        public async Task<PropfindResponse> Propfind(Uri requestUri)
        {
            using var request = new HttpRequestMessage(PropfindMethod, requestUri)
            {
                Content = new StringContent(
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><propfind xmlns=\"DAV:\"><allprop/></propfind>",
                    System.Text.Encoding.UTF8, "application/xml")
            };
            request.Headers.Add("Depth", "1");
            using var response = await _client.SendAsync(request).ConfigureAwait(false);
            var resources = new List<WebDavResource>();
            if ((int)response.StatusCode == 207)
            {
                var xml = XDocument.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                foreach (var item in xml.Descendants(Dav + "response"))
                {
                    var href = item.Element(Dav + "href")?.Value;
                    if (href == null)
                        continue;
                    resources.Add(new WebDavResource(href, item.Descendants(Dav + "collection").Any()));
                }
            }
            return new PropfindResponse((int)response.StatusCode, response.ReasonPhrase, resources);
        }

        /// <summary>
        /// Downloads a file; the returned stream holds its whole content.
        /// </summary>
        public async Task<WebDavStreamResponse> GetRawFile(string requestUri)
        {
            using var response = await _client.GetAsync(ToUri(requestUri)).ConfigureAwait(false);
            var stream = new MemoryStream();
            if (response.IsSuccessStatusCode)
            {
                await response.Content.CopyToAsync(stream).ConfigureAwait(false);
                stream.Position = 0;
            }
            return new WebDavStreamResponse((int)response.StatusCode, response.ReasonPhrase, stream);
        }

        /// <summary>
        /// Writes a file from the stream's current position.
        /// </summary>
        public async Task<WebDavResponse> PutFile(Uri requestUri, Stream stream)
        {
            using var content = new StreamContent(stream);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            using var response = await _client.PutAsync(requestUri, content).ConfigureAwait(false);
            return new WebDavResponse((int)response.StatusCode, response.ReasonPhrase);
        }

        public async Task<WebDavResponse> Move(Uri sourceUri, Uri destUri, MoveParameters parameters)
        {
            using var request = new HttpRequestMessage(MoveMethod, sourceUri);
            request.Headers.Add("Destination", new Uri(_client.BaseAddress ?? sourceUri, destUri).AbsoluteUri);
            request.Headers.Add("Overwrite", parameters?.Overwrite == true ? "T" : "F");
            using var response = await _client.SendAsync(request).ConfigureAwait(false);
            return new WebDavResponse((int)response.StatusCode, response.ReasonPhrase);
        }

        public async Task<WebDavResponse> Delete(Uri requestUri)
        {
            using var response = await _client.DeleteAsync(requestUri).ConfigureAwait(false);
            return new WebDavResponse((int)response.StatusCode, response.ReasonPhrase);
        }

        public void Dispose() => _client.Dispose();

        private Uri ToUri(string requestUri) => new(requestUri, UriKind.RelativeOrAbsolute);
    }

    /// <summary>
    /// The server's answer: its status code and reason phrase; 2xx is success.
    /// </summary>
    public class WebDavResponse
    {
        public WebDavResponse(int statusCode, string description)
        {
            StatusCode = statusCode;
            Description = description;
        }

        public int StatusCode { get; }

        public string Description { get; }

        public bool IsSuccessful => StatusCode >= 200 && StatusCode <= 299;
    }

    public class PropfindResponse : WebDavResponse
    {
        public PropfindResponse(int statusCode, string description, IReadOnlyCollection<WebDavResource> resources)
            : base(statusCode, description)
        {
            Resources = resources;
        }

        public IReadOnlyCollection<WebDavResource> Resources { get; }
    }

    public class WebDavStreamResponse : WebDavResponse
    {
        public WebDavStreamResponse(int statusCode, string description, Stream stream) : base(statusCode, description)
        {
            Stream = stream;
        }

        public Stream Stream { get; }
    }

    /// <summary>
    /// A resource of a PROPFIND answer: its address as the server gives it (the path) and whether
    /// it is a folder.
    /// </summary>
    public class WebDavResource
    {
        public WebDavResource(string uri, bool isCollection)
        {
            Uri = uri;
            IsCollection = isCollection;
        }

        public string Uri { get; }

        public bool IsCollection { get; }
    }
}
