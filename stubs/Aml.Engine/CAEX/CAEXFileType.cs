// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Collections;
using System.Xml.Linq;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// The root element of a CAEX document; enumerated, its class libraries.
    /// </summary>
    public partial class CAEXFileType : CAEXBasicObject, IEnumerable<CAEXObject>
    {
        public IEnumerator<CAEXObject> GetEnumerator() => Node.Elements().Select(e => e.CreateCAEXWrapper()).OfType<ICAEXLibrary>().Cast<CAEXObject>().ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public CAEXFileType(XElement node) : base(node)
        {
        }

        public string FileName
        {
            get => GetXAttributeValue("FileName");
            set => SetXAttributeValue("FileName", value);
        }

        public string SchemaVersion => GetXAttributeValue("SchemaVersion");

        public CAEXSequence<SourceDocumentInformationType> SourceDocumentInformation => new(this, "SourceDocumentInformation");

        public CAEXSequence<ExternalReferenceType> ExternalReference => new(this, "ExternalReference");

        public NamedElementSequence<InstanceHierarchyType> InstanceHierarchy => new(this, "InstanceHierarchy");

        public NamedElementSequence<InterfaceClassLibType> InterfaceClassLib => new(this, "InterfaceClassLib");

        public NamedElementSequence<RoleClassLibType> RoleClassLib => new(this, "RoleClassLib");

        public NamedElementSequence<SystemUnitClassLibType> SystemUnitClassLib => new(this, "SystemUnitClassLib");

        public NamedElementSequence<AttributeTypeLibType> AttributeTypeLib => new(this, "AttributeTypeLib");

        public InstanceHierarchyType ImportInstanceHierarchy(InstanceHierarchyType source) => this.Import(source) as InstanceHierarchyType;

        public InterfaceClassLibType ImportInterfaceClassLib(InterfaceClassLibType source) => this.Import(source) as InterfaceClassLibType;

        public RoleClassLibType ImportRoleClassLib(RoleClassLibType source) => this.Import(source) as RoleClassLibType;

        public SystemUnitClassLibType ImportSystemUnitClassLib(SystemUnitClassLibType source) => this.Import(source) as SystemUnitClassLibType;

        public AttributeTypeLibType ImportAttributeTypeLib(AttributeTypeLibType source) => this.Import(source) as AttributeTypeLibType;

        /// <summary>
        /// Whether the file holds no instance hierarchy and no library.
        /// </summary>
        public bool IsEmpty => !this.Any() && !InstanceHierarchy.Exists;

        public IEnumerable<AmlObjects.MetaInformation> GetMetaInformation() => new AmlObjects.AMLFile(Node).GetMetaInformation();

        public AmlObjects.MetaInformation GetMetaInformation(string writerId) => new AmlObjects.AMLFile(Node).GetMetaInformation(writerId);

        public void SetMetaInformation(AmlObjects.MetaInformation meta) => new AmlObjects.AMLFile(Node).SetMetaInformation(meta);

        public void DeleteMetaInformation(string writerId) => new AmlObjects.AMLFile(Node).DeleteMetaInformation(writerId);
    }

    /// <summary>
    /// The definition of a referenced document: its path and the alias that references use.
    /// </summary>
    public interface IExternalReferenceDefinition
    {
        string Path { get; set; }
    }

    /// <summary>
    /// A reference to another CAEX document under an alias.
    /// </summary>
    public partial class ExternalReferenceType : CAEXBasicObject, IExternalReferenceDefinition
    {
        public ExternalReferenceType(XElement node) : base(node)
        {
        }

        public string Path
        {
            get => GetXAttributeValue("Path");
            set => SetXAttributeValue("Path", value);
        }

        public string Alias
        {
            get => GetXAttributeValue("Alias");
            set => SetXAttributeValue("Alias", value);
        }

        private const string VersionMark = "Version", OldVersionMark = "OldVersion", NewVersionMark = "NewVersion", ExtensionMark = "Extension";

        /// <summary>
        /// Whether the reference names another version of the document (its Version says so),
        /// not a library it uses.
        /// </summary>
        public bool IsVersionReference => Version is VersionMark or OldVersionMark or NewVersionMark;

        /// <summary>
        /// Whether the reference names a newer version of the document.
        /// </summary>
        public bool IsNewVersionReference => Version == NewVersionMark;

        /// <summary>
        /// Whether the reference names the document that this one extends.
        /// </summary>
        public bool IsExtensionReference => Version == ExtensionMark;

        public void MakeVersionReference() => Version = VersionMark;

        /// <summary>
        /// Whether the reference's path names the same file as the path: equal after unescaping
        /// and with '/' for '', or the same file relative to the document's folder.
        /// </summary>
        public bool PathAreEqual(string path)
        {
            if (PathAreEqual(Path, path)) return true;
            var folder = System.IO.Path.GetDirectoryName(CAEXDocument?.FilePath ?? string.Empty);
            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(Path) || string.IsNullOrEmpty(path)) return false;
            try
            {
                string Full(string p) => System.IO.Path.GetFullPath(System.IO.Path.IsPathRooted(p) ? p : System.IO.Path.Combine(folder, p));
                return !Uri.TryCreate(Path, UriKind.Absolute, out var uri) || uri.IsFile ? string.Equals(Full(Path), Full(path), StringComparison.OrdinalIgnoreCase) : false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether the two paths name the same file: equal after unescaping, with forward slashes and
        /// without a leading "./" or "/".
        /// </summary>
        public static bool PathAreEqual(string path1, string path2)
        {
            static string Normal(string p) => Uri.UnescapeDataString(p ?? string.Empty).Replace('\\', '/').TrimStart('.', '/');
            return string.Equals(Normal(path1), Normal(path2), StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Where a CAEX 3.0 document comes from: the writing tool and project.
    /// </summary>
    public partial class SourceDocumentInformationType : CAEXWrapper
    {
        public SourceDocumentInformationType(XElement node) : base(node)
        {
        }

        public string OriginName { get => GetXAttributeValue("OriginName"); set => SetXAttributeValue("OriginName", value); }
        public string OriginID { get => GetXAttributeValue("OriginID"); set => SetXAttributeValue("OriginID", value); }
        public string OriginVersion { get => GetXAttributeValue("OriginVersion"); set => SetXAttributeValue("OriginVersion", value); }
        public string OriginRelease { get => GetXAttributeValue("OriginRelease"); set => SetXAttributeValue("OriginRelease", value); }
        public string OriginVendor { get => GetXAttributeValue("OriginVendor"); set => SetXAttributeValue("OriginVendor", value); }
        public string OriginVendorURL { get => GetXAttributeValue("OriginVendorURL"); set => SetXAttributeValue("OriginVendorURL", value); }
        public string OriginProjectTitle { get => GetXAttributeValue("OriginProjectTitle"); set => SetXAttributeValue("OriginProjectTitle", value); }
        public string OriginProjectID { get => GetXAttributeValue("OriginProjectID"); set => SetXAttributeValue("OriginProjectID", value); }

        public DateTime LastWritingDateTime
        {
            get => DateTime.TryParse(GetXAttributeValue("LastWritingDateTime"), null, System.Globalization.DateTimeStyles.RoundtripKind, out var date) ? date : DateTime.MinValue;
            set => SetXAttributeValue("LastWritingDateTime", System.Xml.XmlConvert.ToString(value, System.Xml.XmlDateTimeSerializationMode.RoundtripKind));
        }
    }

    /// <summary>
    /// Where a CAEX 3.0 object comes from.
    /// </summary>
    public partial class SourceObjectInformationType : CAEXWrapper
    {
        public SourceObjectInformationType(XElement node) : base(node)
        {
        }

        public string OriginID { get => GetXAttributeValue("OriginID"); set => SetXAttributeValue("OriginID", value); }
        public string SourceObjID { get => GetXAttributeValue("SourceObjID"); set => SetXAttributeValue("SourceObjID", value); }
    }

    /// <summary>
    /// A revision note of a CAEX object: date, old and new version, author and comment.
    /// </summary>
    public partial class RevisionType : CAEXBasicObject
    {
        public RevisionType(XElement node) : base(node)
        {
        }

        public DateTime RevisionDate
        {
            get => DateTime.TryParse(ChildValue("RevisionDate"), null, System.Globalization.DateTimeStyles.RoundtripKind, out var date) ? date : DateTime.MinValue;
            set => SetChildValue("RevisionDate", System.Xml.XmlConvert.ToString(value, System.Xml.XmlDateTimeSerializationMode.RoundtripKind));
        }

        public string OldVersion { get => ChildValue("OldVersion"); set => SetChildValue("OldVersion", value); }
        public string NewVersion { get => ChildValue("NewVersion"); set => SetChildValue("NewVersion", value); }
        public string AuthorName { get => ChildValue("AuthorName"); set => SetChildValue("AuthorName", value); }
        public string Comment { get => ChildValue("Comment"); set => SetChildValue("Comment", value); }
    }
}
