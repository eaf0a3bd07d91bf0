// Stand-in for the editor maker's WPF toolkit Aml.Toolkit (plain stand-in): the tree view that shows a tree of AML nodes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Aml.Engine.CAEX;
using Aml.Toolkit.Operations;
using Aml.Toolkit.ViewModel;
using Aml.Toolkit.XamlClasses;

namespace Aml.Toolkit.View
{
    /// <summary>
    /// A tree view of AML nodes, with the adorner that draws the internal links between them. It is
    /// the view of the tree it shows: the visible nodes below the tree's root as they are now, each
    /// by its name (in a text box while the name is edited) with its visible children below it,
    /// expanded and selected as the node is. A node selected in it is selected in the tree, a
    /// double-clicked node goes to the application's handler, Ctrl+L shows the hidden links of the
    /// selected node, a dragged item carries its node, and a node dropped on an item (or beside the
    /// items, on the tree) goes to the tree's drag and drop handlers. A tree that its page gives no
    /// context menu offers the commands of the selected node as one. A right-button press selects
    /// the node of its item too, the shortcut keys of the selected node's commands run them, and
    /// either menu shows them.
    /// </summary>
    public partial class AMLTreeView : TreeView
    {
        private readonly ContextMenu _nodeMenu = new();
        private AMLTreeViewModel _treeViewModel;
        private AMLNodeViewModel _pressedNode;
        private Point _pressPoint;

        public AMLTreeView()
        {
            // While its name is edited, a node shows a text box (made anew for each edit) in place
            // of its name: Enter or leaving the box writes the name, Escape keeps the old one.
            var name = new FrameworkElementFactory(typeof(TextBlock));
            name.SetBinding(TextBlock.TextProperty, new Binding(nameof(AMLNodeViewModel.Name)));
            var box = new FrameworkElementFactory(typeof(TextBox));
            box.SetBinding(TextBox.TextProperty, new Binding(nameof(AMLNodeViewModel.Name)) { Mode = BindingMode.OneTime });
            box.AddHandler(LoadedEvent, new RoutedEventHandler((sender, _) =>
            {
                ((TextBox)sender).Focus();
                ((TextBox)sender).SelectAll();
            }));
            box.AddHandler(KeyDownEvent, new KeyEventHandler((sender, e) =>
            {
                if (e.Key is Key.Enter or Key.Escape)
                {
                    EndEdit((TextBox)sender, e.Key == Key.Enter);
                    e.Handled = true;
                }
            }));
            box.AddHandler(LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler((sender, _) => EndEdit((TextBox)sender, true)));
            var header = new FrameworkElementFactory(typeof(ContentPresenter)) { Name = "NodeHeader" };
            header.SetBinding(ContentPresenter.ContentProperty, new Binding());
            header.SetValue(ContentPresenter.ContentTemplateProperty, new DataTemplate { VisualTree = name });
            ItemTemplate = new HierarchicalDataTemplate
            {
                ItemsSource = new Binding(nameof(AMLNodeViewModel.VisibleChildren)),
                VisualTree = header,
                Triggers =
                {
                    new DataTrigger
                    {
                        Binding = new Binding(nameof(AMLNodeViewModel.IsInEditMode)),
                        Value = true,
                        Setters = { new Setter(ContentPresenter.ContentTemplateProperty, new DataTemplate { VisualTree = box }, "NodeHeader") },
                    },
                },
            };

            // An item follows its node's selection however often it was clicked: the TreeView's own
            // setting of an item's selection leaves the binding in place without writing the node
            // (a click reaches the node as the tree's selection), so a view that clears its items'
            // selection leaves the nodes alone.
            ItemContainerStyle = new Style(typeof(TreeViewItem))
            {
                Setters =
                {
                    new Setter(TreeViewItem.IsExpandedProperty, new Binding(nameof(AMLNodeViewModel.IsExpanded)) { Mode = BindingMode.TwoWay }),
                    new Setter(TreeViewItem.IsSelectedProperty, new Binding(nameof(AMLNodeViewModel.IsSelected)) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.Explicit }),
                },
            };

            // The view lists the visible nodes of the tree of its data context, again when its root
            // changes (unless it is given a tree to show).
            SetBinding(ItemsSourceProperty, new Binding(nameof(AMLTreeViewModel.VisibleChildren)));
            AllowDrop = true;
            ContextMenu = _nodeMenu;

            // The links are drawn over the tree in the adorner layer around it, which the adorner
            // (the tree's own or one it was given) is put on when the tree is loaded, and again when
            // the tree scrolls or its nodes open or close; a node selected (as by a search) is
            // scrolled into sight.
            InternalLinksAdorner = new TreeViewLinksAdorner(this);
            Loaded += (_, _) =>
            {
                if (InternalLinksAdorner is { } adorner && VisualTreeHelper.GetParent(adorner) == null && AdornerLayer.GetAdornerLayer(this) is { } layer)
                {
                    layer.Add(adorner);
                }
            };
            AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((_, _) => InternalLinksAdorner?.InvalidateVisual()));
            AddHandler(TreeViewItem.SelectedEvent, new RoutedEventHandler((_, e) => (e.OriginalSource as TreeViewItem)?.BringIntoView()));

            DataContextChanged += (_, e) =>
            {
                if (_treeViewModel == null && e.NewValue is AMLTreeViewModel model)
                {
                    model.View = this;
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
                var items = new Binding(nameof(AMLTreeViewModel.VisibleChildren));
                if (value != null)
                {
                    items.Source = value;
                    value.View = this;
                }

                SetBinding(ItemsSourceProperty, items);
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

        /// <summary>
        /// A key that matches the gesture of an enabled command of the selected node (or of an entry
        /// of its sub menus) runs the command as its menu entry does, before the items see the key;
        /// keys typed in the box of a name being edited are the box's.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.OriginalSource is TextBox || SelectedItem is not AMLNodeViewModel node)
            {
                return;
            }

            var pending = new Queue<AMLNodeCommand>(node.EnabledCommands.Cast<AMLNodeCommand>());
            while (pending.Count > 0)
            {
                var command = pending.Dequeue();
                foreach (var entry in command.Commands.Where(entry => entry.IsEnabled))
                {
                    pending.Enqueue(entry);
                }

                var parameter = command.Parameter ?? node;
                if (!string.IsNullOrEmpty(command.InputGesture) && ((KeyGesture)new KeyGestureConverter().ConvertFromInvariantString(command.InputGesture)).Matches(this, e)
                    && command.Command?.CanExecute(parameter) == true)
                {
                    command.Command.Execute(parameter);
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>Clears the selection of every item of the tree; the nodes keep theirs.</summary>
        public void DeselectAll()
        {
            foreach (var container in Containers(this))
            {
                container.IsSelected = false;
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            _pressedNode = NodeAt(e.OriginalSource) is { IsInEditMode: false } node ? node : null;
            _pressPoint = e.GetPosition(this);
        }

        /// <summary>
        /// A right-button press on an item (not on the box of a name being edited) selects its node
        /// as a left click does, so the menu that opens is that node's.
        /// </summary>
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonDown(e);
            if (e.OriginalSource is DependencyObject d && (d as TreeViewItem ?? d.FindParentWithType<TreeViewItem>()) is { DataContext: AMLNodeViewModel { IsInEditMode: false } } item)
            {
                item.Focus();
                item.SetCurrentValue(TreeViewItem.IsSelectedProperty, true);
            }
        }

        /// <summary>
        /// A node pressed and moved with the mouse is dragged (the data is the node); the tree is
        /// dragging until it is dropped.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            var moved = e.GetPosition(this) - _pressPoint;
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _pressedNode = null;
            }

            if (_pressedNode is not { } node || (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance))
            {
                return;
            }

            _pressedNode = null;
            var tree = TreeViewModel;
            if (tree != null)
            {
                tree.IsDragging = true;
            }

            try
            {
                DragDrop.DoDragDrop(this, new DataObject(typeof(AMLNodeViewModel), node), DragDropEffects.Copy | DragDropEffects.Move);
            }
            finally
            {
                if (tree != null)
                {
                    tree.IsDragging = false;
                }
            }
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            e.Effects = CanDrop(e, out _, out _, out _) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (CanDrop(e, out var tree, out var node, out var target))
            {
                tree.DoDragDrop?.Invoke(tree, node, target);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Without a context menu of its page, the tree offers the enabled commands of the selected
        /// node (each with its parameter, or the node when it names none); with none, no menu opens.
        /// The entries of either menu (and of a page's sub menus) show their commands' gestures.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            if (ContextMenu == _nodeMenu)
            {
                _nodeMenu.Items.Clear();
                if (SelectedItem is AMLNodeViewModel node)
                {
                    foreach (AMLNodeCommand command in node.EnabledCommands)
                    {
                        _nodeMenu.Items.Add(command.IsSeparator ? new Separator() : new MenuItem { Header = command.Name, InputGestureText = command.InputGesture, Command = command.Command, CommandParameter = command.Parameter ?? node });
                    }
                }

                e.Handled = _nodeMenu.Items.Count == 0;
            }
            else if (ContextMenu?.ItemContainerStyle is { TargetType: var type } style && type == typeof(MenuItem)
                && !style.Setters.OfType<Setter>().Any(setter => setter.Property == MenuItem.InputGestureTextProperty))
            {
                ContextMenu.ItemContainerStyle = new Style(type, style) { Setters = { new Setter(MenuItem.InputGestureTextProperty, new Binding(nameof(AMLNodeCommand.InputGesture))) } };
            }

            base.OnContextMenuOpening(e);
        }

        /// <summary>The node of the item that holds the element, or null outside the items.</summary>
        private static AMLNodeViewModel NodeAt(object element) =>
            element is DependencyObject d && (d as TreeViewItem ?? d.FindParentWithType<TreeViewItem>()) is { DataContext: AMLNodeViewModel node } ? node : null;

        /// <summary>
        /// Ends the editing of the name of the box's node, back on its item; when asked, a name
        /// typed is written to the node's element.
        /// </summary>
        private static void EndEdit(TextBox box, bool write)
        {
            if (box.DataContext is not AMLNodeViewModel { IsInEditMode: true } node)
            {
                return;
            }

            node.IsInEditMode = false;
            if (box.IsKeyboardFocused)
            {
                box.FindParentWithType<TreeViewItem>()?.Focus();
            }

            if (write && node.CAEXObject is CAEXObject caex && !string.IsNullOrEmpty(box.Text) && box.Text != caex.Name)
            {
                caex.Name = box.Text;
            }
        }

        /// <summary>
        /// Whether the dragged node may be dropped where the mouse is: on the node of the item
        /// there, or beside the items on the tree, as the tree's handler decides.
        /// </summary>
        private bool CanDrop(DragEventArgs e, out AMLTreeViewModel tree, out AMLNodeViewModel node, out AMLNodeViewModel target)
        {
            tree = TreeViewModel;
            node = e.Data?.GetData(typeof(AMLNodeViewModel)) as AMLNodeViewModel;
            target = NodeAt(e.OriginalSource) ?? tree;
            return node != null && tree?.CanDragDrop?.Invoke(tree, node, target) == true;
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
