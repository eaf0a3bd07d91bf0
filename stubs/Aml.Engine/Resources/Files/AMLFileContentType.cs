// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.ComponentModel;

namespace Aml.Engine.Resources.Files
{
    /// <summary>
    /// What a library server folder, or a file in it, holds. The editor and the clients name the
    /// same kinds of folder in several ways; the names of one kind are one value:
    /// <list type="bullet">
    /// <item>libraries: the editor's Library (ApplicationInterface in the administration view), the
    /// documents the WebDAV client loads (Document) and the file client loads (DefaultLibrary);</item>
    /// <item>library collections: LibraryCollection (PreferredInterface), Interface, and the names of
    /// collection-based documents;</item>
    /// <item>examples: Example (Parameter), DecentralDocument, Project, and the names of
    /// instance-based documents;</item>
    /// <item>the library catalogue: LibraryCatalog, LibraryClassCatalog, and the folders whose default
    /// file is the catalogue (Catalog, PublicLibrary, PublicLibraryCatalog);</item>
    /// <item>the signature key file: Signature, SignData, SignatureCertificate, and the folders whose
    /// default file is the ".key.json" file (Key, VersionCatalog);</item>
    /// <item>backups: Backup and VersionArchive.</item>
    /// </list>
    /// The administration view indexes its folder list by the values 0 to 5 in this order, and the
    /// file transfer reads that list at these positions (libraries, collections, examples, ...).
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum AMLFileContentType
    {
        [Description("Library")]
        Library = 0,
        [Description("Library Collection")]
        LibraryCollection = 1,
        [Description("Example")]
        Example = 2,
        [Description("Library Catalogue")]
        LibraryCatalog = 3,
        [Description("Class Catalogue")]
        ClassCatalog = 4,
        [Description("Signature")]
        Signature = 5,
        [Description("Backup")]
        Backup = 6,
        Policy = 7,
        Any = 8,
        Unspecified = 9,
        CAEXDocument = 10,

        ApplicationInterface = Library,
        Document = Library,
        DefaultLibrary = Library,
        AMLLibrary = Library,
        AMLDocument = Library,
        Auto = Library,
        AutomationComponentLibrary = Library,
        SystemUnitClassLibrary = Library,

        Parameter = Example,
        DecentralDocument = Example,
        Project = Example,
        AMLExample = Example,
        AMLDocumentExample = Example,
        InstanceBased = Example,
        AutomationObjectModel = Example,

        PreferredInterface = LibraryCollection,
        Interface = LibraryCollection,
        AMLLibraryCollection = LibraryCollection,
        AMLLibraryReverseFeature = LibraryCollection,
        CollectionBased = LibraryCollection,

        LibraryClassCatalog = LibraryCatalog,
        Catalog = LibraryCatalog,
        PublicLibrary = LibraryCatalog,
        PublicLibraryCatalog = LibraryCatalog,

        SignData = Signature,
        SignatureCertificate = Signature,
        Key = Signature,
        VersionCatalog = Signature,

        VersionArchive = Backup
    }
}
