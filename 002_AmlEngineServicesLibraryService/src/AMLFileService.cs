/*
 * Reads and writes AML library documents through two server profiles, one for reading and one for
 * writing, each fetched as JSON once when the service is constructed. Every public operation first
 * points the inherited ServerProfile at one of them and then delegates to the WebDAV base client,
 * so that property is shared state that changes with each call. Domain queries walk the public
 * library catalog, pick one version per library and turn each download link into a meta model
 * filtered by domain. AMLWebDavFileModel builds a document URL that carries the user name and
 * password as URL user info.
 */
using Aml.Engine.Resources.Catalogue;
using Aml.Engine.Resources.Files;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.Services.Interfaces;
using Aml.Engine.Services.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Aml.Engine.Services.LibraryService
{
    public class AMLFileService : WebDAVHttpsClient
    {
        /// <summary>
        /// Both profiles are downloaded from these fixed locations once, during construction; a
        /// failed load leaves the matching property null.
        /// </summary>
        private const string ReadProfileUrl = "https://profiles.example/main/Configuration/aml(read).profile.json";
        private const string WriteProfileUrl = "https://profiles.example/main/Configuration/aml(write).profile.json";

        /// <summary>
        /// Null when loading failed; the read operations below then return an empty list or null.
        /// </summary>
        public AMLLibraryServerProfile AMLReadProfile { get; private set; }
        public AMLLibraryServerProfile AMLWriteProfile { get; private set; }

        /// <summary>
        /// Constructor method
        /// </summary>
        public AMLFileService() 
        {
            // Runs the async load on the thread pool and blocks until both profiles are fetched,
            // so the properties are set before any method runs; load errors are swallowed inside,
            // so construction does not fail because of them.
            Task.Run(() => LoadServerProfilesAsync()).Wait(); // Ensure profiles are loaded synchronously
        }
/// <summary>
/// load profiles from url
/// </summary>
/// <returns></returns>
        private async Task LoadServerProfilesAsync()
        {
            AMLReadProfile = await LoadServerProfileAsync(AMLHttpClientLibraryService.WebClient, ReadProfileUrl);
            AMLWriteProfile = await LoadServerProfileAsync(AMLHttpClientLibraryService.WebClient, WriteProfileUrl);
        }

        private static async Task<AMLLibraryServerProfile> LoadServerProfileAsync(HttpClient httpClient, string profileUrl)
        {
            // Any exception from the request or from parsing yields null, as does a non-success
            // status code.
            try
            {
                // ResponseHeadersRead returns once the headers arrive; the body is then read as a
                // stream while the response is still undisposed.
                using var response = await httpClient.GetAsync(profileUrl, HttpCompletionOption.ResponseHeadersRead);
                if (response != null && response.IsSuccessStatusCode)
                {
                    using var sr = new System.IO.StreamReader(await response.Content.ReadAsStreamAsync());
                    return AMLLibraryServerProfile.LoadFromString(sr.ReadToEnd());
                }
            }
            catch
            {
                return null;
            }
            return null;
        }


        /// <summary>
        /// DomainString yields one or more domain names joined by ';', e.g. "A;B" becomes two
        /// queries whose results are concatenated in that order, with empty results skipped.
        /// </summary>
        public async Task<List<AMLFileMetaModel>> GetDomainDocumentsAsync(AMLDomainEnum domain, CAEXDocument.CAEXSchema caexVersion, AMLEditionEnum edition, string version = null)
        {
            List<AMLFileMetaModel> models = new List<AMLFileMetaModel>();

            string[] domains = AMLDomainEnumMapping.DomainString(domain, edition.AMLEditionString()).Split(';');
            foreach (string dom in domains)
            {
                var list = await GetDomainDocumentsAsync(dom, caexVersion, edition, version);

                if (list?.Count > 0)
                    models.AddRange(list);
            }

            return models;
        }

        /// <summary>
        /// Returns documents whose domain equals domainName exactly; the list is empty when the
        /// read profile, its catalog entry or the catalog itself is missing.
        /// </summary>
        public async Task<List<AMLFileMetaModel>> GetDomainDocumentsAsync(string domainName, CAEXDocument.CAEXSchema caexVersion, AMLEditionEnum edition, string version = null)
        {
            List<AMLFileMetaModel> result = new List<AMLFileMetaModel>();
            var models = new Dictionary<string, AMLFileMetaModel>();
            // Access the server profile
            this.ServerProfile = AMLReadProfile;
            if (ServerProfile == null) { return result; }
            // Only the first administration entry of type PublicLibraryCatalog is used.
            AMLLibraryServerDataProfile data = ServerProfile.AdministrationData.FirstOrDefault(d => d.ContentType == AMLFileContentType.PublicLibraryCatalog);
            if (data == null) return result;

            // Access the library catalog data
            PublicLibraryCatalog catalog = await base.LoadLibraryCatalogAsync(data);
            if (ReferenceEquals(catalog, null)) return result;

            // Access the library catalog data
            foreach (var libraryType in catalog.LibraryTypes)
            {
                foreach (var library in libraryType.Libraries)
                {
                    // find the library version
                    PublicLibraryCatalog.LibraryVersion libversion = !string.IsNullOrEmpty(version) ? library.Versions.FirstOrDefault(v => v.Version == version) : library.HighestVersion(CAEXDocument.SchemaToString(caexVersion));
                    if (!ReferenceEquals(libversion, null))
                    {
                        foreach ((string url, ISignedLibraryVersion _) in libversion.AllDownloadLinks)
                        {
                            // The decoded URL is only used to build the model, whose consistency
                            // and domain come from it; the raw URL is kept as the key and as
                            // model.URL.
                            string uurl = Uri.UnescapeDataString(url); // decode URL to avoid double encoding)
                            AMLFileMetaModel model = new(uurl, AMLFileContentType.AMLDocument);
                            if (model.IsConsistent)
                            {
                                if (model.Domain != domainName) { continue; }
                                // Keying by the raw URL drops duplicate links across libraries and
                                // versions, and the last one wins.
                                models[url] = model;
                                model.URL = url;
                            }
                        }
                    }
                }
            }

            return models.Values.ToList();
        }

        public async Task<List<AMLFileMetaModel>> GetAMLExampleDocumentsAsync()
        {
            List<AMLFileMetaModel> result = new List<AMLFileMetaModel>();
            if (AMLReadProfile == null ) { return result; }
            // Access the server profile
            this.ServerProfile = AMLReadProfile;

            // Documents from all example data profiles are concatenated in profile order without
            // deduplication.
            foreach (var data in AMLReadProfile.ExampleData)
            {
                result.AddRange(await base.GetDocumentsAsync(data));
            }
            return result;
        }

        public async Task<List<AMLFileMetaModel>> GetAMLLibraryCollectionsAsync()
        {
            List<AMLFileMetaModel> result = new List<AMLFileMetaModel>();
            if (AMLReadProfile == null) { return result; }
            // Access the server profile
            this.ServerProfile = AMLReadProfile;

            foreach (var data in AMLReadProfile.LibrayCollectionData)
            {
                result.AddRange(await base.GetDocumentsAsync(data));
            }
            return result;
        }

        public async Task<IClassRepository> LoadClassRepositoryAsync(ClassRepositoryEnum repositoryType)
        {
            ServerProfile = AMLReadProfile;
            // ServerProfile is set even when the read profile is null, and in that case null is
            // returned without calling the base.
            return AMLReadProfile == null ? null : await base.LoadClassRepositoryAsync(AMLReadProfile.ClassCatalogData, repositoryType);
        }

        public async Task<PublicLibraryCatalog> LoadLibraryCatalogAsync()
        {
            ServerProfile = AMLReadProfile;
            return AMLReadProfile == null ? null : await base.LoadLibraryCatalogAsync(AMLReadProfile.LibraryCatalogData);
        }

        public async Task<(bool, string)> UploadAMLDocumentAsync(CAEXDocument amlDocument, AMLFileContentType contentType, bool replace)
        {
            // Uploads use the write profile; the document is routed to the data profile that
            // matches its content type, and unsupported content types return false with a message
            // instead of throwing.
            this.ServerProfile = AMLWriteProfile;
            if (ServerProfile == null) return new(false, "Nor write profile");
            AMLLibraryServerDataProfile data;
            switch (contentType)
            {
                case AMLFileContentType.AMLLibraryCollection:
                    data = ServerProfile.LibraryCollectionDataForDocument(amlDocument);
                    break;

                case AMLFileContentType.AMLDocument:
                    data = ServerProfile.LibraryDataForDocument(amlDocument);
                    break;

                case AMLFileContentType.AMLDocumentExample:
                    data = ServerProfile.ExampleDataForDocument(amlDocument) ;
                    break;

                default: return new(false, "Nor data profile found");
            }

            return await base.UploadAMLDocumentAsync(data, amlDocument, replace);
        }

        public async Task<List<AMLFileMetaModel>> GetAMLLibraryDocumentsAsync()
        {
            List<AMLFileMetaModel> result = new();
            if (AMLReadProfile == null) { return result; }
            // Access the server profile
            ServerProfile = AMLReadProfile;

            foreach (var data in AMLReadProfile.LibraryData)
            {
                result.AddRange(await base.GetDocumentsAsync(data));
            }
            return result;
        }
    }

    public class AMLWebDavFileModel : AMLFileMetaModel
    {
        /// <summary>
        /// The base model is built from the decoded URL, and URL is then replaced with the full
        /// server address built from the raw URL.
        /// </summary>
        public AMLWebDavFileModel(string url, AMLLibraryServerProfile server, System.Net.NetworkCredential credentials, AMLFileContentType fileContentType) : base(Uri.UnescapeDataString(url), fileContentType)
        {
            BuildUrl(server, url, credentials);
        }

        private void BuildUrl(AMLLibraryServerProfile server, string url, System.Net.NetworkCredential credentials)
        {
            this.URL = DocumentUrl(server, url, credentials);
        }

        internal static string DocumentUrl(AMLLibraryServerProfile server, string url, System.Net.NetworkCredential credentials)
        {
            // Stays empty when ServerURL has fewer than two parts, which produces a URL with no
            // host.
            string urlDomain = "";
            string[] urlComponents = server.ServerURL.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (urlComponents.Length > 1)
                urlDomain = urlComponents[1].TrimEnd('/');
            if (server.PortNumber > 0)
                urlDomain = urlDomain + ":" + server.PortNumber.ToString();

            // An empty or null password leaves out the ':' separator, e.g. user "u" gives
            // "u@host"; credentials must be non-null or this throws NullReferenceException.
            if (!string.IsNullOrEmpty(credentials.Password))
                return $"{server.ProtocolName}{credentials.UserName}:{credentials.Password}@{urlDomain}{url}";
            else
                return $"{server.ProtocolName}{credentials.UserName}@{urlDomain}{url}";
        }
    }
}
