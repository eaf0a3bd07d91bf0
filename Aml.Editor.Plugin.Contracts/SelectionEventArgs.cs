using Aml.Engine.CAEX;

namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// Raised by a plug-in to have the editor select a CAEX element of its document.
    /// </summary>
    public class SelectionEventArgs : EventArgs
    {
        public ICAEXWrapper SelectedElement { get; set; }
    }

    /// <summary>
    /// A selection request that says whether the tree node is selected and expanded; the editor
    /// hands back the tree node it reached.
    /// </summary>
    public class ExtendedSelectionEventArgs : SelectionEventArgs
    {
        public bool Expand { get; set; }

        public bool Select { get; set; }

        public object SelectedTreeNode { get; set; }
    }
}
