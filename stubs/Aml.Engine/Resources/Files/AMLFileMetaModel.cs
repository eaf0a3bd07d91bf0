// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.Resources.Files
{
    /// <summary>
    /// What a file's path and name tell of an AML file. Published files are named
    /// Producer_Domain_LibType[_Extension]_Edition_Version, e.g. "AutomationML_Base_RoleClassLib_AMLEd2_1.0.0.aml";
    /// the parts are read from the name.
    /// </summary>
    public class AMLFileMetaModel
    {
        private const string EditionPrefix = "AMLEd";
        private string[] _parts = Array.Empty<string>();

        public AMLFileMetaModel(string filePath, AMLFileContentType contentType = AMLFileContentType.Any)
        {
            FilePath = filePath;
            ContentType = contentType;
            SetFileName(Path.GetFileName(filePath));
        }

        public string FilePath { get; }

        public string URL { get; set; }

        public AMLFileContentType ContentType { get; }

        public string FileName { get; private set; }

        /// <summary>
        /// The kind of file, by the extension of its path.
        /// </summary>
        public AMLFileType FileType => Path.GetExtension(FilePath)?.ToLowerInvariant() switch
        {
            ".aml" => AMLFileType.Document,
            ".amlx" => AMLFileType.Exchange,
            ".zip" => AMLFileType.Collection,
            _ => AMLFileType.Unknown
        };

        /// <summary>
        /// Sets the shown file name and reads its parts again.
        /// </summary>
        public void SetFileName(string fileName)
        {
            FileName = fileName ?? "";
            _parts = Path.GetFileNameWithoutExtension(FileName).Split('_');
        }

        /// <summary>
        /// The name has five parts, or six with an extension part, and its edition part names an
        /// edition.
        /// </summary>
        public bool IsConsistent => (_parts.Length == 5 || _parts.Length == 6)
            && _parts.Take(3).All(p => p.Length > 0) && Edition.StartsWith(EditionPrefix);

        public string Producer => Part(0);

        public string Domain => Part(1);

        /// <summary>
        /// The domain up to its first '.'.
        /// </summary>
        public string MainDomain => Domain?.Split('.')[0];

        /// <summary>
        /// The domain after its first '.', or null.
        /// </summary>
        public string SubDomain => Domain != null && Domain.Contains('.') ? Domain[(Domain.IndexOf('.') + 1)..] : null;

        public string LibType => Part(2);

        /// <summary>
        /// The extension part of an extension library's name, or null. Setting it adds, replaces
        /// or (when empty) removes that part of a name that has its parts.
        /// </summary>
        public string Extension
        {
            get => _parts.Length == 6 ? _parts[3] : null;
            set
            {
                if (_parts.Length < 5)
                    return;
                var parts = _parts.ToList();
                if (parts.Count == 6)
                    parts.RemoveAt(3);
                if (!string.IsNullOrEmpty(value))
                    parts.Insert(3, value);
                _parts = parts.ToArray();
            }
        }

        public bool IsExtension => Extension != null;

        public string Edition
        {
            get => Part(_parts.Length - 2) ?? "";
            set
            {
                if (_parts.Length >= 5)
                    _parts[^2] = value;
            }
        }

        /// <summary>
        /// The version part; setting it replaces that part of a name that has its parts.
        /// </summary>
        public string Version
        {
            get => Part(_parts.Length - 1);
            set
            {
                if (_parts.Length >= 5)
                    _parts[^1] = value;
            }
        }

        /// <summary>
        /// The version part read as a semantic version, or null.
        /// </summary>
        public SemanticVersion SemanticVersion => SemanticVersion.TryParse(Version, out var version) ? version : null;

        /// <summary>
        /// The alias under which a document refers to this file, where a caller has noted it.
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// The file name without extension, built from the parts.
        /// </summary>
        public string FileNameFromParts => string.Join("_", _parts);

        /// <summary>
        /// An alias for an external reference to the file: producer, domain and library type
        /// joined, or the plain name when the name has no parts.
        /// </summary>
        public string AliasNameFromParts => IsConsistent ? Producer + Domain + LibType : Path.GetFileNameWithoutExtension(FileName);

        private string Part(int index) => index >= 0 && index < _parts.Length && _parts.Length >= 5 ? _parts[index] : null;
    }
}
