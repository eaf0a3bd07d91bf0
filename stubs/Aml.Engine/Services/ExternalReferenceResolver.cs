// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.CAEX;

namespace Aml.Engine.Services
{
    /// <summary>
    /// Loads the documents that external references name (from files, web addresses, or the
    /// loaders registered with it), keeps them loaded, and tells to which external reference an
    /// element of a loaded document belongs. A reference path can be redirected to another place.
    /// </summary>
    public class ExternalReferenceResolver
    {
        private static readonly HttpClient Http = new();

        private readonly Dictionary<string, CAEXDocument> _documents = new(StringComparer.OrdinalIgnoreCase);

        private readonly Dictionary<string, string> _redirections = new(StringComparer.OrdinalIgnoreCase);

        private readonly List<Func<string, CAEXDocument>> _resolvers = new();

        public static ExternalReferenceResolver Register()
        {
            var service = new ExternalReferenceResolver();
            ServiceLocator.Register(service);
            return service;
        }

        public static void UnRegister(ExternalReferenceResolver service)
        {
            if (ServiceLocator.GetService<ExternalReferenceResolver>() == service) ServiceLocator.UnRegister<ExternalReferenceResolver>();
        }

        /// <summary>
        /// Adds a loader that is asked first for a reference path; it answers null for paths it
        /// does not know.
        /// </summary>
        public void RegisterResolverFunction(Func<string, CAEXDocument> resolver) => _resolvers.Add(resolver);

        /// <summary>
        /// Makes references to the address load from the redirection address instead.
        /// </summary>
        public void SetRedirection(string address, string redirection) => _redirections[address] = redirection;

        /// <summary>
        /// Drops the redirection of the address, or all redirections.
        /// </summary>
        public void ClearRedirection(string address = null)
        {
            if (address == null) _redirections.Clear();
            else _redirections.Remove(address);
        }

        /// <summary>
        /// Forgets the loaded document of the path.
        /// </summary>
        public void UnloadDocument(string path)
        {
            path = FilePath(path);
            foreach (var key in _documents.Keys.Where(k => k.Equals(path, StringComparison.OrdinalIgnoreCase) || k.EndsWith(Normalize(path), StringComparison.OrdinalIgnoreCase)).ToList())
                _documents.Remove(key);
        }

        /// <summary>
        /// Forgets the loaded document that the external reference names.
        /// </summary>
        public void UnloadExternalDocument(ExternalReferenceType reference)
        {
            if (reference != null && Location(reference) is { } location) _documents.Remove(location);
        }

        /// <summary>
        /// Whether a document can be loaded from the address: a web address or an existing file.
        /// </summary>
        public bool CanResolve(string address)
            => !string.IsNullOrEmpty(address) && (Uri.TryCreate(address, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https" || File.Exists(Redirected(address)));

        private string Redirected(string address) => address != null && _redirections.TryGetValue(address, out var redirection) ? redirection : address;

        private static string Normalize(string path) => path?.Replace('\\', '/');

        /// <summary>
        /// A file URI (file:///...) as the local path of its file; other addresses as they are.
        /// </summary>
        private static string FilePath(string address) => Uri.TryCreate(address, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : address;

        /// <summary>
        /// The full place of a reference path, relative paths taken from the folder of the
        /// referencing document.
        /// </summary>
        private string Location(ExternalReferenceType reference)
        {
            var path = Redirected(reference.Path);
            if (string.IsNullOrEmpty(path) || Uri.TryCreate(path, UriKind.Absolute, out var uri) && !uri.IsFile) return path;
            path = FilePath(path);
            var folder = Path.GetDirectoryName(reference.CAEXDocument?.FilePath ?? string.Empty);
            return Path.IsPathRooted(path) || string.IsNullOrEmpty(folder) ? Path.GetFullPath(path) : Path.GetFullPath(Path.Combine(folder, path));
        }

        /// <summary>
        /// The document at the address (a file or a web address), loaded once and then kept. Its
        /// awaits do not resume on the caller's context, so the synchronous call, made on the
        /// window's thread, does not wait on itself.
        /// </summary>
        public (CAEXDocument document, string message) ResolveExternalDocument(string address, bool refreshCache = false)
            => ResolveExternalDocumentAsync(address, refreshCache).GetAwaiter().GetResult();

        public async Task<(CAEXDocument Document, string message)> ResolveExternalDocumentAsync(string address, bool refreshCache = false)
        {
            if (string.IsNullOrEmpty(address)) return (null, "No document address is given.");
            var location = FilePath(Redirected(address));
            if (!refreshCache && _documents.TryGetValue(location, out var cached)) return (cached, string.Empty);
            try
            {
                var document = _resolvers.Select(r => r(address)).FirstOrDefault(d => d != null);
                if (document == null && Uri.TryCreate(location, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https")
                {
                    // Credentials in the address (user:password@host, as the library clients build it) go as Basic authentication.
                    using var request = new HttpRequestMessage(HttpMethod.Get, uri.GetComponents(UriComponents.HttpRequestUrl, UriFormat.UriEscaped));
                    if (!string.IsNullOrEmpty(uri.UserInfo))
                        request.Headers.Authorization = new("Basic", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Uri.UnescapeDataString(uri.UserInfo))));
                    using var response = (await Http.SendAsync(request).ConfigureAwait(false)).EnsureSuccessStatusCode();
                    using var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                    using var buffer = new MemoryStream();
                    await stream.CopyToAsync(buffer).ConfigureAwait(false);
                    buffer.Position = 0;
                    document = CAEXDocument.LoadFromStream(buffer);
                }
                else if (document == null)
                {
                    if (!File.Exists(location)) return (null, $"The document '{location}' does not exist.");
                    document = CAEXDocument.LoadFromFile(location);
                }
                _documents[location] = document;
                return (document, string.Empty);
            }
            catch (Exception e) when (e is IOException or HttpRequestException or System.Xml.XmlException or UnauthorizedAccessException)
            {
                return (null, $"The document '{location}' could not be loaded: {e.Message}");
            }
        }

        /// <summary>
        /// The document that the external reference names, loaded once and then kept.
        /// </summary>
        public (CAEXDocument, string) LoadOrGetReferencedDocument(ExternalReferenceType reference)
            => LoadOrGetReferencedDocumentAsync(reference).GetAwaiter().GetResult();

        public async Task<(CAEXDocument, string)> LoadOrGetReferencedDocumentAsync(ExternalReferenceType reference)
        {
            if (reference == null) return (null, "No external reference is given.");
            var location = Location(reference);
            if (location != null && _documents.TryGetValue(location, out var cached)) return (cached, string.Empty);
            var fromLoader = _resolvers.Select(r => r(reference.Path)).FirstOrDefault(d => d != null);
            if (fromLoader != null)
            {
                _documents[location] = fromLoader;
                return (fromLoader, string.Empty);
            }
            return await ResolveExternalDocumentAsync(location).ConfigureAwait(false);
        }

        /// <summary>
        /// Keeps the document as the one the external reference names; a document already kept
        /// for it stays and is returned.
        /// </summary>
        public Task<CAEXDocument> RegisterExternalDocumentAsync(ExternalReferenceType reference, CAEXDocument document)
        {
            var location = Location(reference);
            if (!_documents.TryGetValue(location, out var kept)) _documents[location] = kept = document;
            return Task.FromResult(kept);
        }

        /// <summary>
        /// Whether the element belongs to a loaded external document; if so, the alias and path
        /// of the external reference of the document (or of any loaded document, when none is
        /// given) that names it.
        /// </summary>
        public bool IsExternal(CAEXDocument document, XElement element, out string alias, out string path)
        {
            alias = path = null;
            var owner = CAEXDocument.Document(element);
            if (owner == null || owner == document || !_documents.ContainsValue(owner)) return false;
            var referencing = document == null ? _documents.Values.Distinct().ToList() : new List<CAEXDocument> { document };
            foreach (var reference in referencing.SelectMany(d => d.CAEXFile.ExternalReference))
            {
                if (_documents.TryGetValue(Location(reference), out var loaded) && loaded == owner)
                {
                    alias = reference.Alias;
                    path = reference.Path;
                    break;
                }
            }
            return true;
        }
    }
}
