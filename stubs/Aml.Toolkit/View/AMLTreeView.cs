// Stand-in for the editor maker's WPF toolkit Aml.Toolkit (plain stand-in): the tree view that shows a tree of AML nodes.
using System.Windows;
using System.Windows.Controls;
using Aml.Toolkit.ViewModel;

namespace Aml.Toolkit.View
{
    /// <summary>
    /// A tree view of AML nodes, with the adorner that draws the internal links between them.
    /// </summary>
    public partial class AMLTreeView : TreeView
    {
        private AMLTreeViewModel _treeViewModel;

        public AMLTreeView()
        {
            DataContextChanged += (sender, e) =>
            {
                if (_treeViewModel == null)
                {
                    ItemsSource = (e.NewValue as AMLTreeViewModel)?.VisibleChildren;
                }
            };
        }

        public TreeViewLinksAdorner InternalLinksAdorner { get; set; }

        /// <summary>
        /// The tree of AML nodes that the view shows; the view lists its visible nodes. Without
        /// one, the view shows the tree of its data context.
        /// </summary>
        public AMLTreeViewModel TreeViewModel
        {
            get => _treeViewModel ?? DataContext as AMLTreeViewModel;
            set
            {
                _treeViewModel = value;
                ItemsSource = value?.VisibleChildren;
            }
        }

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
