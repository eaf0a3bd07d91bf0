using System.Xml.Linq;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Toolkit.ViewModel;

namespace Aml.Editor.ViewModels
{
    /// <summary>
    /// A node selected in a library tree. The location keeps the node's XML element, so it still
    /// finds the node after the tree has been rebuilt.
    /// </summary>
    public class AMLTreeNodeLocation : LocationViewModel
    {
        public AMLTreeNodeLocation(AMLLibraryViewModel library, AMLNodeViewModel node)
        {
            Library = library;
            AmlNode = node.CAEXNode;
        }

        public XElement AmlNode { get; }

        /// <summary>
        /// The name of the node's element (its tag when it has no name), as the back list shows it.
        /// </summary>
        public string Name => AmlNode.Attribute("Name")?.Value ?? AmlNode.Name.LocalName;

        internal AMLLibraryViewModel Library { get; }

        /// <summary>
        /// Selects the node in its tree and activates the tree's view, as MainViewModel.Select
        /// does.
        /// </summary>
        internal override void Show()
        {
            if (Library.SelectCaexNode(AmlNode, true, true, true) != null)
                Library.RaisePropertyChanged("Activate");
        }
    }
}
