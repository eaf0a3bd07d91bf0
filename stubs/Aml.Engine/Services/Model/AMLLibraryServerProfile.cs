// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Files;
using Aml.Engine.Services.Interfaces;

namespace Aml.Engine.Services.Model
{
    /// <summary>
    /// A library server as the editor and the library service clients use it: where it is, how
    /// it is reached, what the profile may do there, its credentials, and its folders (libraries,
    /// library collections, examples, the administration folders and the backup folder). Stored as
    /// JSON. Failed logins are counted while the profile is in use, so that a client stops trying
    /// after too many.
    /// </summary>
    public class AMLLibraryServerProfile : Interfaces.ICredentials
    {
        /// <summary>
        /// The number of failed logins after which a client no longer tries.
        /// </summary>
        public const int MaxFailedLogins = 3;

        private static readonly JsonSerializerOptions _options = new()
        {
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() }
        };

        private int _failedLogins;

        public string ServerName { get; set; }

        public string ServiceName { get; set; }

        /// <summary>
        /// The address of the server: the stored one, else the protocol's scheme and the host name,
        /// so that an edited host or protocol changes it. Only a stored address is saved.
        /// </summary>
        [JsonIgnore]
        public string ServerURL
        {
            get => _serverURL ?? (string.IsNullOrEmpty(ServerName) ? null : ProtocolName + ServerName);
            set => _serverURL = value;
        }

        [JsonInclude, JsonPropertyName(nameof(ServerURL)), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        private string _serverURL;

        public int PortNumber { get; set; }

        public string BaseAddress { get; set; }

        public NetworkProtocolEnum NetworkProtocol { get; set; }

        public AccessRightsEnum AccessRights { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public List<AMLLibraryServerDataProfile> LibraryData { get; set; } = new();

        public List<AMLLibraryServerDataProfile> LibrayCollectionData { get; set; } = new();

        public List<AMLLibraryServerDataProfile> ExampleData { get; set; } = new();

        public List<AMLLibraryServerDataProfile> AdministrationData { get; set; } = new();

        public AMLLibraryServerDataProfile BackupData { get; set; }

        [JsonIgnore]
        public AMLLibraryServerDataProfile ClassCatalogData => Administration(AMLFileContentType.ClassCatalog);

        [JsonIgnore]
        public AMLLibraryServerDataProfile LibraryCatalogData => Administration(AMLFileContentType.LibraryCatalog);

        [JsonIgnore]
        public AMLLibraryServerDataProfile SignatureData => Administration(AMLFileContentType.Signature);

        /// <summary>
        /// The scheme part that the URLs of the server's files start with.
        /// </summary>
        [JsonIgnore]
        public string ProtocolName => NetworkProtocol switch
        {
            NetworkProtocolEnum.HTTP => "http://",
            NetworkProtocolEnum.Cifs => "file://",
            _ => "https://"
        };

        [JsonIgnore]
        public bool CanTryLogin => _failedLogins < MaxFailedLogins;

        public void LoginFailed() => Interlocked.Increment(ref _failedLogins);

        public void ResetFailedLogins() => Interlocked.Exchange(ref _failedLogins, 0);

        /// <summary>
        /// The credentials for a folder: the folder's own when it names a user, else the server's.
        /// </summary>
        public NetworkCredential Credentials(AMLLibraryServerDataProfile data)
            => !string.IsNullOrEmpty(data?.UserName)
                ? new NetworkCredential(data.UserName, data.Password)
                : new NetworkCredential(UserName, Password);

        /// <summary>
        /// The base address with the environment variables it names put in.
        /// </summary>
        public string GetResolvedBaseAddress(AMLLibraryServerDataProfile data)
            => Environment.ExpandEnvironmentVariables(BaseAddress ?? "");

        /// <summary>
        /// The address of a folder, or of a file in it: server URL, port, base address, folder and
        /// file name, joined by single '/'. A web address of a folder with a login carries the
        /// folder's credentials (user:password@host), as the clients write them into document
        /// addresses, so that the reference resolver can read it.
        /// </summary>
        public Uri GetUri(AMLLibraryServerDataProfile data, string fileName = "")
        {
            var url = (ServerURL ?? "").TrimEnd('/');
            if (PortNumber > 0)
                url += ":" + PortNumber;
            if (!string.IsNullOrEmpty(BaseAddress))
                url += "/" + GetResolvedBaseAddress(data).Trim('/');
            if (!string.IsNullOrEmpty(data?.Folder))
                url += "/" + data.Folder.Trim('/');
            if (!string.IsNullOrEmpty(fileName))
                url += "/" + fileName.Trim('/');
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return null;
            var credentials = Credentials(data);
            if (uri.IsFile || string.IsNullOrEmpty(credentials.UserName))
                return uri;
            return new UriBuilder(uri) { UserName = Uri.EscapeDataString(credentials.UserName), Password = Uri.EscapeDataString(credentials.Password ?? "") }.Uri;
        }

        /// <summary>
        /// This profile's folder that matches a folder of another profile: same content type and
        /// edition.
        /// </summary>
        public AMLLibraryServerDataProfile GetData(AMLLibraryServerDataProfile data)
            => AllData().FirstOrDefault(d => d.ContentType == data.ContentType && d.AutomationMLEdition == data.AutomationMLEdition);

        /// <summary>
        /// The library folder that serves the AutomationML edition of a document, or null.
        /// </summary>
        public AMLLibraryServerDataProfile LibraryDataForDocument(CAEXDocument document) => DataForDocument(LibraryData, document);

        public AMLLibraryServerDataProfile LibraryCollectionDataForDocument(CAEXDocument document) => DataForDocument(LibrayCollectionData, document);

        public AMLLibraryServerDataProfile ExampleDataForDocument(CAEXDocument document) => DataForDocument(ExampleData, document);

        /// <summary>
        /// Where a file of the backup folder goes back to: the first folder of the content type
        /// that its backup name tells, and the name without the backup prefix.
        /// </summary>
        public AMLLibraryServerDataProfile RestorationData(string backupFileName, out string fileName)
        {
            var contentType = BackupData?.ContentTypeFromFile(backupFileName) ?? AMLFileContentType.Unspecified;
            fileName = backupFileName.Length > 3 ? backupFileName[3..] : backupFileName;
            return AllData().FirstOrDefault(d => d.ContentType == contentType);
        }

        public string Serialize() => JsonSerializer.Serialize(this, _options);

        public static AMLLibraryServerProfile LoadFromString(string jsonString)
            => JsonSerializer.Deserialize<AMLLibraryServerProfile>(jsonString, _options);

        private AMLLibraryServerDataProfile Administration(AMLFileContentType contentType)
            => AdministrationData?.FirstOrDefault(d => d.ContentType == contentType);

        private static AMLLibraryServerDataProfile DataForDocument(List<AMLLibraryServerDataProfile> data, CAEXDocument document)
        {
            var edition = AMLEditionEnumExtension.AMLEditionFromEditionString(document.CAEXFile.AutomationMLEdition());
            return data?.FirstOrDefault(d => d.SupportsEdition(edition));
        }

        private IEnumerable<AMLLibraryServerDataProfile> AllData()
            => new[] { LibraryData, LibrayCollectionData, ExampleData, AdministrationData }
                .Where(l => l != null).SelectMany(l => l);
    }
}
