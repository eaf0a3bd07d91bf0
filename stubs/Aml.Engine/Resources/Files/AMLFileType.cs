// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.Resources.Files
{
    /// <summary>
    /// The kind of a file by its extension: a CAEX document (.aml), an AutomationML container
    /// (.amlx) or a zip archive of documents (.zip). Each kind carries the names its callers use.
    /// </summary>
    public enum AMLFileType
    {
        Unknown = -1,
        Document,
        Exchange,
        Collection,

        aml = Document,
        Aml = Document,
        AMLFile = Document,
        amlx = Exchange,
        Amlx = Exchange,
        AMLXFile = Exchange,
        // A container is a zip package; the library transfer opens ZIPFile files as containers.
        ZIPFile = Exchange
    }
}
