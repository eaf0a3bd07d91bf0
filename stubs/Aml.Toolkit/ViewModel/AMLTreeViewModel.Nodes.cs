// Stand-in for the toolkit library (Aml.Toolkit), which no registry here serves: working replacement of its tree view model (making nodes, following the document).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Commands;
using Aml.Engine.Xml.Extensions;

namespace Aml.Toolkit.ViewModel
{
    public partial class AMLTreeViewModel
    {
        private static readonly List<WeakReference<AMLTreeViewModel>> ObservingTrees = new();
        private static bool _observing;
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// The node that a change of the document concerns: for an added or deleted element the node
        /// of its parent, else the node of the element; null when the tree has not made that node.
        /// </summary>
        protected AMLNodeViewModel ChangedTreeNode(CAEXElementChangeEventArgs e)
        {
            var element = e.ChangeMode.HasFlag(CAEXElementChangeMode.Add) || e.ChangeMode.HasFlag(CAEXElementChangeMode.Delete) ? e.CAEXParent : e.CAEXElement;
            var node = FindNode(element, false, false);
            return node != null && node == Root ? TopOwner : node;
        }

        /// <summary>
        /// Takes a change of the tree's document into the tree: the children of the changed node are
        /// brought in line with the document, a changed node announces its information again, and
        /// <see cref="TreeUpdated"/> is raised.
        /// </summary>
        protected virtual void OnCAEXElementChanged(object sender, CAEXElementChangeEventArgs e)
        {
            var document = Root?.CAEXNode?.Document;
            if (document == null || (e.CAEXParent ?? e.CAEXElement)?.Document != document)
            {
                return;
            }

            var changedNode = ChangedTreeNode(e);
            if (changedNode != null)
            {
                // A changed element may also change what its parent shows (a deletion mark, a new
                // base class), so the nodes from the parent's down are brought in line.
                var scope = changedNode;
                if (!e.ChangeMode.HasFlag(CAEXElementChangeMode.Add) && !e.ChangeMode.HasFlag(CAEXElementChangeMode.Delete))
                {
                    changedNode.RefreshNodeInformation(false);
                    scope = changedNode.Holder ?? changedNode;
                }

                foreach (var node in scope.LoadedNodes().ToList())
                {
                    node.UpdateChildren();
                }
            }

            if (!string.IsNullOrEmpty(FilterItemViewModel?.SearchText))
            {
                FilterItemViewModel.Search();
            }

            TreeUpdated?.Invoke(this, new AmlNodeEventArgs(changedNode));
        }

        /// <summary>
        /// Runs the action on the thread of the tree, waiting for it.
        /// </summary>
        internal void OnTreeThread(Action action)
        {
            if (_dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Takes the layout and makes the nodes again that it decides on.
        /// </summary>
        public void UpdateLayout(AMLLayout layout)
        {
            TreeViewLayout = layout;
            if (Root != null)
            {
                TopOwner.RefreshTree(false, true);
            }
        }

        /// <summary>
        /// The child nodes of the node as the tree shows them now; the nodes given are kept for the
        /// elements they stand for. The interfaces and the role references are put in groups when the
        /// layout asks for it.
        /// </summary>
        internal List<AMLNodeViewModel> CreateChildNodes(AMLNodeViewModel node, IEnumerable<AMLNodeViewModel> existing)
        {
            var known = existing.ToList();
            var knownByElement = new Dictionary<XElement, AMLNodeViewModel>();
            foreach (var knownNode in known.Where(k => k is not AMLNodeGroupViewModel && k.CAEXNode?.Parent != null))
            {
                knownByElement.TryAdd(knownNode.CAEXNode, knownNode);
            }

            var elements = ModelChilds(node, true).ToList();
            var nodes = new List<AMLNodeViewModel>();
            if (node is not AMLNodeGroupViewModel)
            {
                foreach (var (groupName, tags) in Groups())
                {
                    if (elements.Any(e => tags.Contains(e.Name.LocalName)))
                    {
                        var group = known.OfType<AMLNodeGroupViewModel>().FirstOrDefault(g => g.GroupName == groupName) ?? new AMLNodeGroupViewModel(node, groupName, tags);
                        group.AttachTo(this, true);
                        nodes.Add(group);
                        elements.RemoveAll(e => tags.Contains(e.Name.LocalName));
                    }
                }
            }

            foreach (var element in elements)
            {
                var child = (element.Parent != null ? knownByElement.GetValueOrDefault(element) : known.FirstOrDefault(k => k is not AMLNodeGroupViewModel && k.StandsFor(element)))
                    ?? CreateNode(node, element);
                // A node shows an element of a mirror's master when the element does not lie below
                // the node's own element.
                child.IsMirrored = node.IsMirrored || (element.Parent != null && node.CAEXNode != null && element.Parent != node.CAEXNode);
                nodes.Add(child);
            }

            foreach (var child in nodes)
            {
                child.IsVisible = FilterItemViewModel?.Passes(child) ?? true;
            }

            return nodes;
        }

        /// <summary>
        /// The node for an element, of the kind the element asks for.
        /// </summary>
        internal AMLNodeViewModel CreateNode(AMLNodeViewModel parent, XElement element)
        {
            AMLNodeViewModel node = element.CreateCAEXWrapper() switch
            {
                CAEXObject { IsInherited: true } => new AMLNodeInheritable(parent, element),
                IClassWithBaseClassReference or InternalElementType or ExternalInterfaceType or AttributeType or IObjectWithRoleReference => new AMLNodeWithClassReference(parent, element),
                _ => new AMLNodeViewModel(parent, element),
            };
            node.AttachTo(this, true);
            return node;
        }

        private static void ObserveDocumentChanges(AMLTreeViewModel tree)
        {
            lock (ObservingTrees)
            {
                // The engine's change event is static; the trees are held weakly so that a tree that
                // is no longer used is not kept alive by it.
                if (!_observing)
                {
                    CaexCommand.CAEXElementChangedEvent += DispatchDocumentChange;
                    _observing = true;
                }

                ObservingTrees.Add(new WeakReference<AMLTreeViewModel>(tree));
            }
        }

        private static void DispatchDocumentChange(object sender, CAEXElementChangeEventArgs e)
        {
            List<AMLTreeViewModel> trees;
            lock (ObservingTrees)
            {
                ObservingTrees.RemoveAll(reference => !reference.TryGetTarget(out _));
                trees = ObservingTrees.Select(reference => reference.TryGetTarget(out var tree) ? tree : null).Where(tree => tree != null).ToList();
            }

            foreach (var tree in trees)
            {
                // A change made on another thread reaches the tree on its own thread, later, so that
                // a thread waiting for that work cannot block it.
                if (tree._dispatcher.CheckAccess())
                {
                    tree.OnCAEXElementChanged(sender, e);
                }
                else
                {
                    tree._dispatcher.BeginInvoke(() => tree.OnCAEXElementChanged(sender, e));
                }
            }
        }

        private IEnumerable<(string, string[])> Groups()
        {
            if (TreeViewLayout.ShowInterfaceGrouping)
            {
                yield return ("ExternalInterfaces", new[] { "ExternalInterface" });
            }

            if (TreeViewLayout.ShowRoleGrouping)
            {
                yield return ("Roles", new[] { "RoleRequirements", "SupportedRoleClass" });
            }
        }
    }
}
