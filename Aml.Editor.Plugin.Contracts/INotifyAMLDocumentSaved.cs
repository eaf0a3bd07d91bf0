namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// A plug-in that is told the path of each saved document.
    /// </summary>
    public interface INotifyAMLDocumentSaved
    {
        void DocumentSaved(string filePath);
    }
}
