// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Text.Json;
using System.Text.Json.Serialization;
using Aml.Engine.Resources.Files;

namespace Aml.Engine.Resources.Catalogue
{
    /// <summary>
    /// The catalogue of the libraries a library server publishes, stored as JSON in the catalogue
    /// folder: library types (the CAEX library tag names), their libraries, the published versions
    /// of each library and the revisions of a version, with the download links of each.
    /// </summary>
    public class PublicLibraryCatalog
    {
        public const string FileName = "LibraryDatabase.json";

        private static readonly JsonSerializerOptions _options = new() { WriteIndented = true };

        /// <summary>
        /// The key that the signatures of the published versions are checked with, unless a
        /// version names its own.
        /// </summary>
        public string PublicKey { get; set; }

        public List<LibraryType> LibraryTypes { get; set; } = new();

        /// <summary>
        /// The library type of the given name, or null.
        /// </summary>
        public LibraryType this[string typeName] => LibraryTypes.FirstOrDefault(t => t.Name == typeName);

        public LibraryType GetOrCreate(string typeName)
        {
            var libraryType = this[typeName];
            if (libraryType == null)
                LibraryTypes.Add(libraryType = new LibraryType { Name = typeName });
            return libraryType;
        }

        /// <summary>
        /// The published version of the library with the given name, version, CAEX library tag
        /// name and CAEX schema version, or null.
        /// </summary>
        public LibraryVersion GetPublishedLibraryVersion(string libraryName, string version, string typeName, string caexVersion)
            => this[typeName]?[libraryName]?[version, caexVersion];

        /// <summary>
        /// Whether a version of a library of that name, with that version and AutomationML edition,
        /// is archived in any library type.
        /// </summary>
        public bool IsArchived(string libraryName, string version, string amlEdition)
            => LibraryTypes.SelectMany(t => t.Libraries).Where(l => l.Name == libraryName).SelectMany(l => l.Versions)
                .Any(v => v.IsArchived && v.Version == version && v.AMLEdition == amlEdition);

        public Stream SerializeToStream() => new MemoryStream(JsonSerializer.SerializeToUtf8Bytes(this, _options));

        public class LibraryType
        {
            public string Name { get; set; }

            /// <summary>
            /// The CAEX library tag name that names the type: another name of Name.
            /// </summary>
            [JsonIgnore]
            public string CAEXType
            {
                get => Name;
                set => Name = value;
            }

            public List<Library> Libraries { get; set; } = new();

            public Library this[string libraryName] => Libraries.FirstOrDefault(l => l.Name == libraryName);

            public Library GetOrCreate(string libraryName)
            {
                var library = this[libraryName];
                if (library == null)
                    Libraries.Add(library = new Library { Name = libraryName });
                return library;
            }
        }

        public class Library
        {
            private List<LibraryVersion> _versions = new();

            public string Name { get; set; }

            /// <summary>
            /// The versions; each one read from JSON is linked back to this library.
            /// </summary>
            public List<LibraryVersion> Versions
            {
                get => _versions;
                set
                {
                    _versions = value ?? new();
                    _versions.ForEach(v => v.Library = this);
                }
            }

            /// <summary>
            /// The version with the given version text for the given CAEX schema version, or null.
            /// </summary>
            public LibraryVersion this[string version, string caexVersion] =>
                Versions.FirstOrDefault(v => v.Version == version && v.CAEXVersion == caexVersion);

            /// <summary>
            /// The highest version, compared as semantic versions, of those for the given CAEX
            /// schema version that are not archived; null if there is none.
            /// </summary>
            public LibraryVersion HighestVersion(string caexVersion) => Versions
                .Where(v => v.CAEXVersion == caexVersion && !v.IsArchived)
                .OrderByDescending(v => v.SemanticVersion)
                .FirstOrDefault();
        }

        public class LibraryVersion : ISignedLibraryVersion
        {
            private LibraryRevision _revision;

            public string Version { get; set; }

            public string CAEXVersion { get; set; }

            public string AMLEdition { get; set; }

            public string Description { get; set; }

            public string Signature { get; set; }

            /// <summary>
            /// The key that the signatures of this version are checked with; when empty, the
            /// catalogue's.
            /// </summary>
            public string PublicKey { get; set; }

            public List<string> DownloadLinks { get; set; } = new();

            /// <summary>
            /// The newest revision; each revision links the one before it. Every revision of the
            /// chain is related to this version.
            /// </summary>
            public LibraryRevision Revision
            {
                get => _revision;
                set
                {
                    _revision = value;
                    for (var revision = value; revision != null; revision = revision.Revision)
                        revision.RelatedLibraryVersion = this;
                }
            }

            /// <summary>
            /// Set when a download link of this version names an archived document; not stored.
            /// </summary>
            [JsonIgnore]
            public bool IsArchived { get; set; }

            [JsonIgnore]
            public Library Library { get; set; }

            /// <summary>
            /// The version read as a semantic version, or null.
            /// </summary>
            [JsonIgnore]
            public SemanticVersion SemanticVersion => SemanticVersion.TryParse(Version, out var version) ? version : null;

            /// <summary>
            /// The links of the version itself and of each revision, newest first, with the signed
            /// state that each belongs to.
            /// </summary>
            [JsonIgnore]
            public IEnumerable<DownloadLinkOfVersion> AllDownloadLinks
            {
                get
                {
                    for (ISignedLibraryVersion state = this; state != null; state = state.Revision)
                        foreach (var link in state.DownloadLinks)
                            yield return new DownloadLinkOfVersion(link, state);
                }
            }

            public string LibraryName() => Library?.Name;

            public LibraryVersion AddDownloadLink(string url)
            {
                if (!DownloadLinks.Contains(url))
                    DownloadLinks.Add(url);
                return this;
            }

            /// <summary>
            /// Adds a revision with the signature as the newest one.
            /// </summary>
            public LibraryRevision AddRevision(string signature)
            {
                var revision = new LibraryRevision { Signature = signature, Revision = Revision };
                Revision = revision;
                return revision;
            }
        }

        /// <summary>
        /// A later signed state of a published version, with its own download links, linked to
        /// the revision before it.
        /// </summary>
        public class LibraryRevision : ISignedLibraryVersion
        {
            private LibraryRevision _revision;

            public string Signature { get; set; }

            public List<string> DownloadLinks { get; set; } = new();

            /// <summary>
            /// The revision before this one, or null; it is related to this one's version.
            /// </summary>
            public LibraryRevision Revision
            {
                get => _revision;
                set
                {
                    _revision = value;
                    for (var revision = value; revision != null && RelatedLibraryVersion != null; revision = revision.Revision)
                        revision.RelatedLibraryVersion = RelatedLibraryVersion;
                }
            }

            /// <summary>
            /// The version that this is a revision of; not stored (set when the chain is linked to
            /// its version).
            /// </summary>
            [JsonIgnore]
            public LibraryVersion RelatedLibraryVersion { get; set; }

            public string LibraryName() => RelatedLibraryVersion?.LibraryName();

            public LibraryRevision AddDownloadLink(string url)
            {
                if (!DownloadLinks.Contains(url))
                    DownloadLinks.Add(url);
                return this;
            }
        }

        /// <summary>
        /// A download link with the signed state (version or revision) it belongs to. The link is
        /// also named DownloadLink and Item1; it reads as a pair.
        /// </summary>
        public readonly record struct DownloadLinkOfVersion(string link, ISignedLibraryVersion version)
        {
            public string DownloadLink => link;

            public string Item1 => link;

            public static implicit operator (string, ISignedLibraryVersion)(DownloadLinkOfVersion downloadLink)
                => (downloadLink.link, downloadLink.version);
        }
    }
}
