// Stand-in for the toolkit library (Aml.Toolkit), which no registry here serves: working replacement of its tree node view model.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Aml.Engine.Xml.Extensions;
using Aml.Toolkit.ViewModel.Commands;

namespace Aml.Toolkit.ViewModel
{
    /// <summary>
    /// A node of a tree of CAEX elements. Its children are the elements that the tree shows below
    /// its element; they are made when first asked for or when the node is expanded.
    /// </summary>
    public class AMLNodeViewModel : INotifyPropertyChanged
    {
        private readonly ObservableCollection<AMLNodeViewModel> _children = new();
        private readonly ObservableCollection<AMLNodeViewModel> _visibleChildren = new();
        private ObservableCollection<AMLNodeCommand> _commands;
        private ICollectionView _enabledCommands;
        private ICommand _expandAllCommand;
        private CAEXWrapper _caexObject;
        private AMLTreeViewModel _tree;
        private object _additionalInformation;
        private bool _childrenLoaded;
        private bool _isExpanded;
        private bool _isSelected;
        private bool _isVisible = true;
        private bool _isInEditMode;
        private bool _isMarked;
        private bool _showInheritance;
        private bool _showMirrorData;

        /// <summary>
        /// A node for the element below the parent (null for a root). Unless the children are loaded
        /// lazily, they are made at once when the node belongs to a tree.
        /// </summary>
        public AMLNodeViewModel(AMLNodeViewModel parent, XElement caexNode, bool lazyLoadChildren = true)
        {
            Parent = parent;
            CAEXNode = caexNode;
            _tree = parent?.Tree;
            _children.CollectionChanged += (_, _) => UpdateVisibleChildren();
            _showMirrorData = _tree?.TreeViewLayout.ShowMirrorTree == true && IsMirror;
            if (!lazyLoadChildren)
            {
                EnsureChildren();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the node asks the view to scroll it into sight.
        /// </summary>
        public event EventHandler BringIntoViewRequested;

        /// <summary>
        /// Extra information shown beside the node (an image or a text).
        /// </summary>
        public object AdditionalInformation
        {
            get => _additionalInformation;
            set => Set(ref _additionalInformation, value);
        }

        /// <summary>
        /// A node of a document element (not a group, an inherited copy or an element that has left
        /// its document) is worth remembering as a location.
        /// </summary>
        public bool CanNavigate => this is not AMLNodeGroupViewModel && !IsDerived && CAEXNode?.Document != null;

        public XElement CAEXNode { get; }

        public CAEXWrapper CAEXObject => CAEXNode == null ? null : _caexObject ??= CAEXNode.CreateCAEXWrapper();

        /// <summary>
        /// The child nodes, made on first use.
        /// </summary>
        public virtual ObservableCollection<AMLNodeViewModel> Children
        {
            get
            {
                EnsureChildren();
                return _children;
            }
        }

        /// <summary>
        /// The context commands of the node; a node of a tree starts with the commands of its tree.
        /// </summary>
        public ObservableCollection<AMLNodeCommand> Commands =>
            _commands ??= new ObservableCollection<AMLNodeCommand>(this is AMLTreeViewModel || Tree == null ? Enumerable.Empty<AMLNodeCommand>() : Tree.Commands);

        /// <summary>
        /// The commands that are enabled, as the context menu shows them.
        /// </summary>
        public ICollectionView EnabledCommands =>
            _enabledCommands ??= new ListCollectionView(Commands) { Filter = command => ((AMLNodeCommand)command).IsEnabled };

        /// <summary>
        /// Expands the node and every node below it, on the thread of its tree (the views bind to the
        /// nodes there).
        /// </summary>
        public ICommand ExpandAllCommand => _expandAllCommand ??= new NodeCommand(_ =>
        {
            void Expand() => ExpandAll(new HashSet<XElement>());
            if (Tree is { } tree)
            {
                tree.OnTreeThread(Expand);
            }
            else
            {
                Expand();
            }
        });

        public bool HasNewVersion => CAEXObject is CAEXBasicObject caex && caex.HasNewVersion();

        public bool HasOldVersion => CAEXObject is CAEXBasicObject caex && caex.HasOldVersion();

        public bool IsDeleted => CAEXObject is CAEXObject { IsDeleted: true };

        /// <summary>
        /// Whether the node shows an element that its class inherits from a base class.
        /// </summary>
        public bool IsDerived => CAEXObject is CAEXObject { IsInherited: true };

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (value)
                {
                    EnsureChildren();
                }

                Set(ref _isExpanded, value);
            }
        }

        /// <summary>
        /// Whether the node's name is being edited; a node of a read-only tree is not edited.
        /// </summary>
        public bool IsInEditMode
        {
            get => _isInEditMode;
            set => Set(ref _isInEditMode, value && Tree?.IsReadonly != true);
        }

        /// <summary>
        /// Marks the node for the user, as the link editor does with the interface it links from.
        /// </summary>
        public bool IsMarked
        {
            get => _isMarked;
            set => Set(ref _isMarked, value);
        }

        public bool IsMaster => CAEXObject is IMirror { IsMaster: true };

        public bool IsMirror => CAEXObject is IMirror { IsMirror: true };

        /// <summary>
        /// Whether the node shows an element of the master of a mirror above it.
        /// </summary>
        public bool IsMirrored { get; internal set; }

        /// <summary>
        /// Whether the node's element replaces an element of the same name that its class inherits.
        /// </summary>
        public bool IsOverridden => CAEXObject switch
        {
            AttributeType attribute => attribute.IsOverridden,
            CAEXObject { IsInherited: false } caex when caex.CAEXParent is IClassWithBaseClassReference owner =>
                owner.GetReferenceHierarchy(false).Any(baseClass => baseClass.Node.Elements(CAEXNode.Name).Any(e => e.Attribute("Name")?.Value == caex.Name)),
            _ => false,
        };

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                if (Tree is { } tree && tree != this)
                {
                    tree.ChangeSelection(this, value);
                }
                else
                {
                    SetSelected(value);
                }
            }
        }

        /// <summary>
        /// Whether the node passes the tree's search filter.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (Set(ref _isVisible, value))
                {
                    Holder?.UpdateVisibleChildren();
                }
            }
        }

        public virtual string Name => CAEXNode == null
            ? null
            : CAEXNode.Attribute("Name")?.Value ?? (CAEXObject as IObjectWithRoleReference)?.RoleReference ?? CAEXNode.Name.LocalName;

        public AMLNodeViewModel Parent { get; }

        /// <summary>
        /// Shows (or hides) the elements that the node's class inherits; the children are made again.
        /// </summary>
        public bool ShowInheritance
        {
            get => _showInheritance;
            set
            {
                if (Set(ref _showInheritance, value))
                {
                    RefreshTree(false, true);
                }
            }
        }

        /// <summary>
        /// Shows (or hides) the children of the master of a mirror; the children are made again.
        /// </summary>
        public bool ShowMirrorData
        {
            get => _showMirrorData;
            set
            {
                if (Set(ref _showMirrorData, value))
                {
                    RefreshTree(false, true);
                }
            }
        }

        /// <summary>
        /// The tree that the node belongs to; a tree is its own.
        /// </summary>
        public AMLTreeViewModel Tree => this as AMLTreeViewModel ?? _tree;

        /// <summary>
        /// The children that pass the tree's search filter.
        /// </summary>
        public virtual ObservableCollection<AMLNodeViewModel> VisibleChildren
        {
            get
            {
                EnsureChildren();
                return _visibleChildren;
            }
        }

        internal bool ChildrenLoaded => _childrenLoaded;

        /// <summary>
        /// Adds a node to the children of this one; the node keeps its own parent and tree.
        /// </summary>
        public void AddNode(AMLNodeViewModel node)
        {
            _childrenLoaded = true;
            _children.Add(node);
        }

        /// <summary>
        /// Expands the nodes above this one and asks the view to scroll it into sight.
        /// </summary>
        public void BringIntoView()
        {
            for (var holder = Holder; holder != null && holder is not AMLTreeViewModel; holder = holder.Holder)
            {
                holder.IsExpanded = true;
            }

            BringIntoViewRequested?.Invoke(this, EventArgs.Empty);
        }

        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Announces the node's information again (name, state, version), and that of the nodes below
        /// it when asked.
        /// </summary>
        public void RefreshNodeInformation(bool includeChildren)
        {
            _caexObject = null;
            RaisePropertyChanged(string.Empty);
            if (includeChildren)
            {
                foreach (var child in MadeChildren())
                {
                    child.RefreshNodeInformation(true);
                }
            }
        }

        /// <summary>
        /// Makes the children of the node again from its element. The node is expanded when asked,
        /// and the nodes below it that were expanded are expanded again when asked.
        /// </summary>
        public void RefreshTree(bool expand, bool restoreExpansion)
        {
            if (_childrenLoaded)
            {
                var expanded = restoreExpansion ? ExpandedElements().ToList() : new List<XElement>();
                var selected = LoadedNodes().Skip(1).Where(node => node.IsSelected).Select(node => node.CAEXNode).ToList();
                Tree?.Deselect(_children);
                LoadChildren();
                foreach (var element in expanded)
                {
                    if (FindLoaded(element) is { } node)
                    {
                        node.IsExpanded = true;
                    }
                }

                foreach (var element in selected)
                {
                    if (FindLoaded(element) is { } node)
                    {
                        node.IsSelected = true;
                    }
                }
            }

            if (expand)
            {
                IsExpanded = true;
            }
        }

        /// <summary>
        /// Takes the node out of the children of its parent and out of the selection.
        /// </summary>
        public void RemoveNode()
        {
            Tree?.Deselect(new[] { this });
            Holder?._children.Remove(this);
        }

        /// <summary>
        /// The node whose children hold this node: the parent, or the tree for a node that a tree
        /// made below a root of another tree.
        /// </summary>
        internal AMLNodeViewModel Holder => Tree is { } tree && tree != this && Parent == tree.Root && !tree.SharesRootChildren ? tree : Parent;

        /// <summary>
        /// Makes the node one of the tree's (a root without a tree, or a node the tree made).
        /// </summary>
        internal void AttachTo(AMLTreeViewModel tree, bool always = false)
        {
            if ((_tree == null || always) && this is not AMLTreeViewModel)
            {
                _tree = tree;
                _showMirrorData = tree.TreeViewLayout.ShowMirrorTree && IsMirror;
            }
        }

        internal IEnumerable<AMLNodeViewModel> LoadedNodes()
        {
            yield return this;
            foreach (var node in MadeChildren().ToList().SelectMany(child => child.LoadedNodes()))
            {
                yield return node;
            }
        }

        /// <summary>
        /// The child nodes made so far.
        /// </summary>
        internal virtual IEnumerable<AMLNodeViewModel> MadeChildren() => _childrenLoaded ? _children : Enumerable.Empty<AMLNodeViewModel>();

        internal void ResetChildren()
        {
            _childrenLoaded = false;
            _children.Clear();
        }

        /// <summary>
        /// Whether the node stands for the element. An inherited element is made anew each time (a
        /// copy without parent), so its node is the one of the same tag and name.
        /// </summary>
        internal bool StandsFor(XElement element) =>
            element.Parent == null && CAEXNode?.Parent == null
                ? CAEXNode?.Name == element.Name && CAEXNode?.Attribute("Name")?.Value == element.Attribute("Name")?.Value
                : CAEXNode == element;

        /// <summary>
        /// Brings the children in line with the elements the tree shows now, keeping the nodes of
        /// the elements that remain.
        /// </summary>
        internal void UpdateChildren()
        {
            if (!_childrenLoaded || Tree is not { } tree || ChildOwner is not { } owner)
            {
                return;
            }

            var nodes = tree.CreateChildNodes(owner, _children);
            if (nodes.SequenceEqual(_children))
            {
                return;
            }

            tree.Deselect(_children.Except(nodes));
            ReplaceChildren(nodes);
        }

        internal void ReplaceChildren(IEnumerable<AMLNodeViewModel> nodes)
        {
            _childrenLoaded = true;
            Arrange(_children, nodes.ToList());
        }

        internal void SetSelected(bool value)
        {
            Set(ref _isSelected, value, nameof(IsSelected));
        }

        internal void UpdateVisibleChildren()
        {
            Arrange(_visibleChildren, _children.Where(child => child.IsVisible).ToList());
        }

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Brings the collection in line with the nodes by removals, moves and insertions, so that
        /// a view keeps the items (and their selection) of the nodes that stay.
        /// </summary>
        private static void Arrange(ObservableCollection<AMLNodeViewModel> collection, IList<AMLNodeViewModel> nodes)
        {
            for (var i = collection.Count - 1; i >= 0; i--)
            {
                if (!nodes.Contains(collection[i]))
                {
                    collection.RemoveAt(i);
                }
            }

            for (var i = 0; i < nodes.Count; i++)
            {
                var index = i;
                while (index < collection.Count && collection[index] != nodes[i])
                {
                    index++;
                }

                if (index == collection.Count)
                {
                    collection.Insert(i, nodes[i]);
                }
                else if (index != i)
                {
                    collection.Move(index, i);
                }
            }

            while (collection.Count > nodes.Count)
            {
                collection.RemoveAt(collection.Count - 1);
            }
        }

        /// <summary>
        /// The node whose elements the children show: the node itself, or a tree's root.
        /// </summary>
        private AMLNodeViewModel ChildOwner => this is AMLTreeViewModel tree ? tree.Root : this;

        private void EnsureChildren()
        {
            if (!_childrenLoaded && Tree != null && ChildOwner != null)
            {
                LoadChildren();
            }
        }

        private void ExpandAll(HashSet<XElement> path)
        {
            // A mirror that shows its master's data may lie below that master; the path guard keeps
            // the expansion from running in a circle.
            if (CAEXNode != null && this is not AMLNodeGroupViewModel && !path.Add(CAEXNode))
            {
                return;
            }

            IsExpanded = true;
            foreach (var child in Children.ToList())
            {
                child.ExpandAll(path);
            }

            if (CAEXNode != null && this is not AMLNodeGroupViewModel)
            {
                path.Remove(CAEXNode);
            }
        }

        private IEnumerable<XElement> ExpandedElements() =>
            LoadedNodes().Where(node => node != this && node.IsExpanded && node.CAEXNode != null && node is not AMLNodeGroupViewModel).Select(node => node.CAEXNode);

        private AMLNodeViewModel FindLoaded(XElement element) =>
            LoadedNodes().FirstOrDefault(node => node != this && node is not AMLNodeGroupViewModel && node.StandsFor(element));

        private void LoadChildren()
        {
            if (ChildOwner is { } owner)
            {
                ReplaceChildren(Tree.CreateChildNodes(owner, Enumerable.Empty<AMLNodeViewModel>()));
            }
        }
    }
}
