// Stand-in for the editor maker's WPF toolkit Aml.Toolkit (plain stand-in): the tree view that shows a tree of AML nodes.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Aml.Toolkit.Operations;
using Aml.Toolkit.ViewModel;

namespace Aml.Toolkit.View
{
    /// <summary>
    /// A tree view of AML nodes, with the adorner that draws the internal links between them. It is
    /// the view of the tree it shows: each node by its name, with its visible children below it,
    /// expanded and selected as the node is. A node selected in it is selected in the tree, a
    /// double-clicked node goes to the application's handler, and Ctrl+L shows the hidden links of
    /// the selected node.
    /// </summary>
    public partial class AMLTreeView : TreeView
    {
        private AMLTreeViewModel _treeViewModel;

        public AMLTreeView()
        {
            var header = new FrameworkElementFactory(typeof(TextBlock));
            header.SetBinding(TextBlock.TextProperty, new Binding(nameof(AMLNodeViewModel.Name)));
            ItemTemplate = new HierarchicalDataTemplate { ItemsSource = new Binding(nameof(AMLNodeViewModel.VisibleChildren)), VisualTree = header };
            ItemContainerStyle = new Style(typeof(TreeViewItem))
            {
                Setters =
                {
                    new Setter(TreeViewItem.IsExpandedProperty, new Binding(nameof(AMLNodeViewModel.IsExpanded)) { Mode = BindingMode.TwoWay }),
                    new Setter(TreeViewItem.IsSelectedProperty, new Binding(nameof(AMLNodeViewModel.IsSelected)) { Mode = BindingMode.OneWay }),
                },
            };

            // The links are drawn over the tree in the adorner layer around it (unless the tree was
            // given an adorner before), and again when the tree scrolls or its nodes open or close;
            // a node selected (as by a search) is scrolled into sight.
            Loaded += (_, _) =>
            {
                if (InternalLinksAdorner == null && AdornerLayer.GetAdornerLayer(this) is { } layer)
                {
                    InternalLinksAdorner = new TreeViewLinksAdorner(this);
                    layer.Add(InternalLinksAdorner);
                }
            };
            AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((_, _) => InternalLinksAdorner?.InvalidateVisual()));
            AddHandler(TreeViewItem.SelectedEvent, new RoutedEventHandler((_, e) => (e.OriginalSource as TreeViewItem)?.BringIntoView()));

            DataContextChanged += (sender, e) =>
            {
                if (_treeViewModel == null)
                {
                    ItemsSource = (e.NewValue as AMLTreeViewModel)?.VisibleChildren;
                    if (e.NewValue is AMLTreeViewModel model)
                    {
                        model.View = this;
                    }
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
                if (value != null)
                {
                    value.View = this;
                }
            }
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            if (e.NewValue is AMLNodeViewModel node)
            {
                node.IsSelected = true;
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (SelectedItem is AMLNodeViewModel node && AmlNodeHandler.OnNodeDoubleClick?.Invoke(node) == true)
            {
                e.Handled = true;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.L && Keyboard.Modifiers == ModifierKeys.Control && SelectedItem is AMLNodeViewModel node && TreeViewModel?.ShowHiddenLinksCommand is { } command)
            {
                command.Execute(node);
                InternalLinksAdorner?.InvalidateVisual();
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }

        /// <summary>Clears the selection of every item of the tree.</summary>
        public void DeselectAll()
        {
            foreach (var container in Containers(this))
            {
                container.IsSelected = false;
            }
        }

        /// <summary>The items of the tree (below the parent) that have been made so far.</summary>
        internal static IEnumerable<TreeViewItem> Containers(ItemsControl parent)
        {
            foreach (object item in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem container)
                {
                    yield return container;
                    foreach (var child in Containers(container))
                    {
                        yield return child;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The search box above a tree of AML nodes. F3 runs its find-next command with "true" (the
    /// next result), Shift+F3 with "false" (the previous one).
    /// </summary>
    public partial class AMLTreeViewSearch : Control
    {
        public static readonly DependencyProperty FindNextCommandProperty =
            DependencyProperty.Register(nameof(FindNextCommand), typeof(ICommand), typeof(AMLTreeViewSearch));

        /// <summary>
        /// The search box shows a text box for the search text of its search (its data context),
        /// which searches as the text is typed.
        /// </summary>
        public AMLTreeViewSearch()
        {
            var box = new FrameworkElementFactory(typeof(TextBox));
            box.SetBinding(TextBox.TextProperty, new Binding(nameof(AmlSearchViewModel.SearchText)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            Template = new ControlTemplate(typeof(AMLTreeViewSearch)) { VisualTree = box };
        }

        public ICommand FindNextCommand
        {
            get => (ICommand)GetValue(FindNextCommandProperty);
            set => SetValue(FindNextCommandProperty, value);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            var forward = (Keyboard.Modifiers & ModifierKeys.Shift) == 0 ? "true" : "false";
            if (e.Key == Key.F3 && FindNextCommand?.CanExecute(forward) == true)
            {
                FindNextCommand.Execute(forward);
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }
    }
}
