// Stand-in for the editor maker's WPF toolkit Aml.Toolkit (plain stand-in): the tree view that shows a tree of AML nodes.
using System.Windows;
using System.Windows.Controls;

namespace Aml.Toolkit.View
{
    /// <summary>
    /// A tree view of AML nodes, with the adorner that draws the internal links between them.
    /// </summary>
    public partial class AMLTreeView : TreeView
    {
        public TreeViewLinksAdorner InternalLinksAdorner { get; set; }

        /// <summary>Clears the selection of every item of the tree.</summary>
        public void DeselectAll() => Deselect(this);

        private static void Deselect(ItemsControl parent)
        {
            foreach (object item in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem container)
                {
                    container.IsSelected = false;
                    Deselect(container);
                }
            }
        }
    }

    /// <summary>The search box above a tree of AML nodes.</summary>
    public partial class AMLTreeViewSearch : Control
    {
    }
}
