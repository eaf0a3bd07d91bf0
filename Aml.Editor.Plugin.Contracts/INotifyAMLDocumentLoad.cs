using Aml.Engine.CAEX;

namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// A plug-in that is told when a document is loaded and unloaded and when the editor closes,
    /// and that may hand a document to the editor through IsDocumentLoaded.
    /// </summary>
    public interface INotifyAMLDocumentLoad : IAMLEditorPlugin
    {
        event EventHandler<CAEXDocument> IsDocumentLoaded;

        void ApplicationClose();

        void DocumentLoaded(CAEXDocument document);

        void DocumentUnLoaded();
    }
}
