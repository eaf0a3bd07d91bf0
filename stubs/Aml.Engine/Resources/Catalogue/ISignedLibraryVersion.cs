// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.Resources.Catalogue
{
    /// <summary>
    /// A published state of a library (a version or one of its revisions): the signature of its
    /// document, where it can be downloaded, and the next revision of the chain (of a version its
    /// newest revision, of a revision the one before).
    /// </summary>
    public interface ISignedLibraryVersion
    {
        string Signature { get; set; }

        List<string> DownloadLinks { get; }

        PublicLibraryCatalog.LibraryRevision Revision { get; set; }

        /// <summary>
        /// The name of the library this state belongs to, or null.
        /// </summary>
        string LibraryName();
    }
}
