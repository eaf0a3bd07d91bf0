// Stand-in for the toolkit library (Aml.Toolkit), which no registry here serves: working replacement of its tree view model.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Aml.Toolkit.View;
using Aml.Toolkit.ViewModel.Commands;

namespace Aml.Toolkit.ViewModel
{
    /// <summary>
    /// A tree of node view models over the CAEX elements below a root element, limited to the
    /// elements whose tags the tree shows. The tree is a node itself: its children are the nodes
    /// below the root, and a drop on the tree is a drop on the root's level. A root of another tree
    /// that shows other tags (as a library element is the root of the attribute tree) keeps its
    /// own children; this tree makes its own nodes below it. The tree keeps the selection, finds
    /// and selects the node of an element, searches, and follows the changes of the document.
    /// </summary>
    public partial class AMLTreeViewModel : AMLNodeViewModel
    {
        private readonly List<(bool, string)> _filteredClasses = new();
        private AMLNodeViewModel _root;
        private AmlSearchViewModel _filterItemViewModel;
        private AMLLayout _treeViewLayout = AMLLayout.Default;
        private InternalLinkType _selectedLink;
        private bool _isActive;
        private ICommand _selectLinkCommand;
        private ICommand _showHiddenLinksCommand;

        /// <summary>
        /// A tree over the root element showing the elements with the given tags.
        /// </summary>
        public AMLTreeViewModel(XElement rootNode, HashSet<string> caexTagNames)
            : base(null, null)
        {
            CAEXTagNames = caexTagNames ?? new HashSet<string>();
            SelectedElements.CollectionChanged += SelectedElementsChanged;
            ObserveDocumentChanges(this);
            if (rootNode != null)
            {
                SetRoot(rootNode);
            }
        }

        /// <summary>
        /// Raised when the selected nodes change, with the first selected node.
        /// </summary>
        public event EventHandler<AmlNodeEventArgs> SelectionChanged;

        /// <summary>
        /// Raised when a change of the document has been taken into the tree, with the node it
        /// concerns.
        /// </summary>
        public event EventHandler<AmlNodeEventArgs> TreeUpdated;

        /// <summary>
        /// The view that shows the tree.
        /// </summary>
        public AMLTreeView AmlTreeView => View;

        /// <summary>
        /// Asks whether a node may be dropped on another (tree, dragged node, target).
        /// </summary>
        public Func<AMLTreeViewModel, AMLNodeViewModel, AMLNodeViewModel, bool> CanDragDrop { get; set; }

        public HashSet<string> CAEXTagNames { get; }

        /// <summary>
        /// Drops a node on another (tree, dragged node, target).
        /// </summary>
        public Action<AMLTreeViewModel, AMLNodeViewModel, AMLNodeViewModel> DoDragDrop { get; set; }

        /// <summary>
        /// The interface classes (selected, name) whose links the tree draws; a class listed as not
        /// selected hides its links.
        /// </summary>
        public virtual List<(bool, string)> FilteredClasses => _filteredClasses;

        /// <summary>
        /// The search of the tree; it searches this tree once set.
        /// </summary>
        public AmlSearchViewModel FilterItemViewModel
        {
            get => _filterItemViewModel;
            set
            {
                if (_filterItemViewModel != null)
                {
                    _filterItemViewModel.Tree = null;
                }

                _filterItemViewModel = value;
                if (value != null)
                {
                    value.Tree = this;
                }

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Whether the tree is the active view of the application.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set => Set(ref _isActive, value);
        }

        /// <summary>
        /// Whether a node is being dragged in the view.
        /// </summary>
        public bool IsDragging { get; set; }

        /// <summary>
        /// A read-only tree starts no editing of node names.
        /// </summary>
        public bool IsReadonly { get; set; }

        public bool IsSearchEnabled { get; set; }

        /// <summary>
        /// Whether a change of the selection raises <see cref="SelectionChanged"/>.
        /// </summary>
        public bool RaiseNotifySelection { get; set; } = true;

        public virtual AMLNodeViewModel Root
        {
            get => _root;
            set
            {
                if (_root == value)
                {
                    return;
                }

                ClearSelections();
                _root = value;
                value?.AttachTo(this);
                ResetChildren();
                FilterItemViewModel?.Search();
                RaisePropertyChanged(nameof(Root));
                RaisePropertyChanged(nameof(VisibleChildren));
            }
        }

        /// <summary>
        /// The nodes below the root.
        /// </summary>
        public override ObservableCollection<AMLNodeViewModel> Children => SharesRootChildren ? Root.Children : base.Children;

        public AMLNodeViewModel SelectedNode => SelectedElements.FirstOrDefault();

        public CAEXWrapper SelectedCAEXObject => SelectedNode?.CAEXObject;

        public XElement SelectedElement => SelectedNode?.CAEXNode;

        public ObservableCollection<AMLNodeViewModel> SelectedElements { get; } = new();

        /// <summary>
        /// The internal link last selected in the tree's view.
        /// </summary>
        public InternalLinkType SelectedLink
        {
            get => _selectedLink;
            private set => Set(ref _selectedLink, value);
        }

        /// <summary>
        /// Selects the internal link given as parameter.
        /// </summary>
        public ICommand SelectLinkCommand => _selectLinkCommand ??= new NodeCommand(parameter => SelectLink(parameter as InternalLinkType));

        /// <summary>
        /// Shows the hidden links of the node given as parameter.
        /// </summary>
        public ICommand ShowHiddenLinksCommand => _showHiddenLinksCommand ??= new NodeCommand(ShowHiddenLinksCommandExecute);

        public AMLLayout TreeViewLayout
        {
            get => _treeViewLayout;
            set => Set(ref _treeViewLayout, value ?? AMLLayout.Default);
        }

        public AMLTreeView View { get; set; }

        /// <summary>
        /// The nodes below the root that pass the search filter, as the view shows them; announced
        /// anew when the root changes.
        /// </summary>
        public override ObservableCollection<AMLNodeViewModel> VisibleChildren => SharesRootChildren ? Root.VisibleChildren : base.VisibleChildren;

        /// <summary>
        /// Whether the tree shows the root's own children: the root is this tree's, or one of a tree
        /// of the same kind showing the same tags.
        /// </summary>
        internal bool SharesRootChildren => Root?.Tree is { } rootTree && (rootTree == this || (rootTree.GetType() == GetType() && rootTree.CAEXTagNames.SetEquals(CAEXTagNames)));

        /// <summary>
        /// The node whose children are the tree's nodes below the root.
        /// </summary>
        private AMLNodeViewModel TopOwner => SharesRootChildren ? Root : this;

        /// <summary>
        /// Takes the document out of the tree: no root and no selection.
        /// </summary>
        public virtual void ClearAll()
        {
            Root = null;
        }

        /// <summary>
        /// Unselects every node.
        /// </summary>
        public void ClearSelections()
        {
            Deselect(SelectedElements.ToList());
        }

        /// <summary>
        /// The node of the element, made (but not expanded) along the way when needed; null when the
        /// tree does not show the element.
        /// </summary>
        public AMLNodeViewModel GetCaexNodeFromTree(XElement caexNode) => FindNode(caexNode, true, false);

        /// <summary>
        /// The elements that the tree shows below the node: those of the node's element (or of the
        /// master of a mirror that shows its master's data) with the tree's tags, with the elements
        /// its class inherits when the node shows the inheritance. A group shows its part of the
        /// elements of its owner.
        /// </summary>
        public virtual IEnumerable<XElement> ModelChilds(AMLNodeViewModel node, bool expand)
        {
            if (node is AMLNodeGroupViewModel group)
            {
                return group.Parent == null ? Enumerable.Empty<XElement>() : ModelChilds(group.Parent, expand).Where(e => group.GroupedTags.Contains(e.Name.LocalName));
            }

            if (node?.CAEXNode == null)
            {
                return Enumerable.Empty<XElement>();
            }

            var source = node.ShowMirrorData && node.CAEXObject is IMirror { IsMirror: true, Master: { Node: { } master } } ? master : node.CAEXNode;
            var children = source.Elements().Where(IsShown);
            if (node.ShowInheritance && node.CAEXObject is IClassWithBaseClassReference caexClass)
            {
                children = children.Concat(InheritedElements(caexClass).Where(IsShown));
            }

            return children.ToList();
        }

        /// <summary>
        /// Finds the node of the element, making the nodes on its way. It is selected when asked
        /// (added to the selection when asked), the nodes above it are expanded when asked, it is
        /// expanded itself when asked, and it is brought into sight when asked. Null when the tree
        /// does not show the element.
        /// </summary>
        public AMLNodeViewModel SelectCaexNode(XElement caexNode, bool select = true, bool bringIntoView = true, bool expand = true, bool addToSelection = false, bool expandNode = false)
        {
            var node = FindNode(caexNode, true, expand);
            if (node == null)
            {
                return null;
            }

            if (expandNode)
            {
                node.IsExpanded = true;
            }

            if (select)
            {
                if (addToSelection)
                {
                    if (!SelectedElements.Contains(node))
                    {
                        SelectedElements.Add(node);
                    }
                }
                else
                {
                    ChangeSelection(node, true);
                }
            }

            if (bringIntoView)
            {
                node.BringIntoView();
            }

            return node;
        }

        public void SetRoot(XElement rootNode)
        {
            Root = rootNode == null ? null : CreateNode(null, rootNode);
        }

        public void SetRoot(AMLNodeViewModel rootNode)
        {
            Root = rootNode;
        }

        internal void ChangeSelection(AMLNodeViewModel node, bool selected)
        {
            if (!selected)
            {
                SelectedElements.Remove(node);
                node.SetSelected(false);
                return;
            }

            // A single selection replaces the old one in one step, so that listeners hear of one
            // change with the new node.
            foreach (var other in SelectedElements.Skip(1).ToList())
            {
                SelectedElements.Remove(other);
            }

            if (SelectedElements.Count == 1)
            {
                if (SelectedElements[0] != node)
                {
                    SelectedElements[0] = node;
                }
            }
            else
            {
                SelectedElements.Add(node);
            }
        }

        internal override IEnumerable<AMLNodeViewModel> MadeChildren() => SharesRootChildren ? Root.MadeChildren() : base.MadeChildren();

        internal void Deselect(IEnumerable<AMLNodeViewModel> nodes)
        {
            foreach (var node in nodes.SelectMany(node => node.LoadedNodes()).Where(SelectedElements.Contains).ToList())
            {
                SelectedElements.Remove(node);
            }
        }

        /// <summary>
        /// The node of the element among the nodes made so far, or made along the way when asked;
        /// the nodes above it are expanded when asked.
        /// </summary>
        internal AMLNodeViewModel FindNode(XElement caexNode, bool make, bool expand)
        {
            if (caexNode == null || Root?.CAEXNode == null)
            {
                return null;
            }

            if (caexNode == Root.CAEXNode)
            {
                return Root;
            }

            // The elements from the one below the root down to the element; an inherited copy has no
            // parent, so its line ends at the copy, which is looked for below the root.
            var path = caexNode.AncestorsAndSelf().TakeWhile(e => e != Root.CAEXNode).Reverse().ToList();
            AMLNodeViewModel node = TopOwner;
            foreach (var element in path)
            {
                if (!make && !node.ChildrenLoaded)
                {
                    return null;
                }

                if (expand)
                {
                    node.IsExpanded = true;
                }

                node = FindChild(node, element, make, expand);
                if (node == null)
                {
                    return null;
                }
            }

            return node;
        }

        /// <summary>
        /// The tree's verdict on the signature of the object (null when it is not signed) and the
        /// service that verified it.
        /// </summary>
        protected internal virtual bool? GetVerificationState(CAEXObject caexObject, out string service)
        {
            service = null;
            return null;
        }

        /// <summary>
        /// Keeps the selected flags of the nodes in line with the selection and tells the listeners.
        /// </summary>
        protected virtual void SelectedElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var node in e.OldItems?.OfType<AMLNodeViewModel>() ?? Enumerable.Empty<AMLNodeViewModel>())
            {
                if (!SelectedElements.Contains(node))
                {
                    node.SetSelected(false);
                }
            }

            foreach (var node in e.NewItems?.OfType<AMLNodeViewModel>() ?? Enumerable.Empty<AMLNodeViewModel>())
            {
                node.SetSelected(true);
            }

            RaisePropertyChanged(nameof(SelectedNode));
            RaisePropertyChanged(nameof(SelectedCAEXObject));
            RaisePropertyChanged(nameof(SelectedElement));
            if (RaiseNotifySelection)
            {
                SelectionChanged?.Invoke(this, new AmlNodeEventArgs(SelectedNode));
            }
        }

        /// <summary>
        /// Selects the internal link in the tree.
        /// </summary>
        protected virtual void SelectLink(InternalLinkType link)
        {
            SelectedLink = link;
        }

        /// <summary>
        /// Shows the links of the node (the parameter), making the linked interfaces visible.
        /// </summary>
        protected virtual void ShowHiddenLinksCommandExecute(object parameter)
        {
            if (parameter is AMLNodeWithClassReference node)
            {
                node.UpdateLinks(true, true, true, true);
            }
        }

        private static AMLNodeViewModel FindChild(AMLNodeViewModel node, XElement element, bool make, bool expand)
        {
            if (!make && !node.ChildrenLoaded)
            {
                return null;
            }

            foreach (var child in node.Children)
            {
                if (child is AMLNodeGroupViewModel group)
                {
                    if (group.GroupedTags.Contains(element.Name.LocalName) && FindChild(group, element, make, expand) is { } grouped)
                    {
                        if (expand)
                        {
                            group.IsExpanded = true;
                        }

                        return grouped;
                    }
                }
                else if (child.StandsFor(element))
                {
                    return child;
                }
            }

            return null;
        }

        private bool IsShown(XElement element)
        {
            var tag = element.Name.LocalName;
            return CAEXTagNames.Contains(tag) && (TreeViewLayout.ShowRoleReqNodes || tag is not ("RoleRequirements" or "SupportedRoleClass"));
        }

        private IEnumerable<XElement> InheritedElements(IClassWithBaseClassReference caexClass)
        {
            IEnumerable<CAEXObject> inherited = Enumerable.Empty<CAEXObject>();
            if (CAEXTagNames.Contains("Attribute"))
            {
                inherited = inherited.Concat(caexClass.InheritedElements<AttributeType>());
            }

            if (CAEXTagNames.Contains("ExternalInterface"))
            {
                inherited = inherited.Concat(caexClass.InheritedElements<ExternalInterfaceType>());
            }

            if (CAEXTagNames.Contains("InternalElement") && caexClass is SystemUnitClassType)
            {
                inherited = inherited.Concat(caexClass.InheritedElements<InternalElementType>());
            }

            return inherited.Select(caex => caex.Node);
        }
    }
}
