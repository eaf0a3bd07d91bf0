// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.Resources.Catalogue
{
    /// <summary>
    /// One class of a class repository: its name, CAEX path, the path of its base class, the
    /// library (name and version) that holds it, the AutomationML edition and the class ID. Two
    /// items are equal when all of these are.
    /// </summary>
    public record ClassRepositoryItem(string ClassName, string CaexPath, string BasePath,
        string LibraryName, string LibraryVersion, string AMLEdition, string ID);
}
