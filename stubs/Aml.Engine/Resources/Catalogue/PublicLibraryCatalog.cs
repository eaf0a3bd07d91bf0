// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves.
using System.Text.Json;
using System.Text.Json.Serialization;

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

        public Stream SerializeToStream() => new MemoryStream(JsonSerializer.SerializeToUtf8Bytes(this, _options));

        public class LibraryType
        {
            public string Name { get; set; }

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
            /// The highest version, compared part by part as numbers, of those for the given CAEX
            /// schema version that are not archived; null if there is none.
            /// </summary>
            public LibraryVersion HighestVersion(string caexVersion) => Versions
                .Where(v => v.CAEXVersion == caexVersion && !v.IsArchived)
                .OrderByDescending(v => System.Version.TryParse(v.Version, out var number) ? number : new System.Version())
                .FirstOrDefault();
        }

        public class LibraryVersion : ISignedLibraryVersion
        {
            public string Version { get; set; }

            public string CAEXVersion { get; set; }

            public string AMLEdition { get; set; }

            public string Description { get; set; }

            public string Signature { get; set; }

            public string PublicKey { get; set; }

            public List<string> DownloadLinks { get; set; } = new();

            public List<LibraryRevision> Revisions { get; set; } = new();

            /// <summary>
            /// Set when a download link of this version names an archived document; not stored.
            /// </summary>
            [JsonIgnore]
            public bool IsArchived { get; set; }

            [JsonIgnore]
            public Library Library { get; set; }

            /// <summary>
            /// The latest revision, or null.
            /// </summary>
            [JsonIgnore]
            public LibraryRevision Revision => Revisions.LastOrDefault();

            /// <summary>
            /// The links of the version itself and of each revision, with the signed state that
            /// each belongs to.
            /// </summary>
            [JsonIgnore]
            public IEnumerable<(string, ISignedLibraryVersion)> AllDownloadLinks =>
                DownloadLinks.Select(l => (l, (ISignedLibraryVersion)this))
                .Concat(Revisions.SelectMany(r => r.DownloadLinks.Select(l => (l, (ISignedLibraryVersion)r))));

            public LibraryVersion AddDownloadLink(string url)
            {
                if (!DownloadLinks.Contains(url))
                    DownloadLinks.Add(url);
                return this;
            }

            public LibraryRevision AddRevision(string signature)
            {
                var revision = new LibraryRevision { Signature = signature };
                Revisions.Add(revision);
                return revision;
            }
        }

        public class LibraryRevision : ISignedLibraryVersion
        {
            public string Signature { get; set; }

            public List<string> DownloadLinks { get; set; } = new();

            public LibraryRevision AddDownloadLink(string url)
            {
                if (!DownloadLinks.Contains(url))
                    DownloadLinks.Add(url);
                return this;
            }
        }
    }
}
