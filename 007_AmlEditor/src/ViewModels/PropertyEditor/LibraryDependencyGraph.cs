/*
 * Builds a graph of CAEX libraries around the selected object and decides which library nodes are
 * shown. AnalyzeDependencies resets all state and walks library references recursively. It merges
 * nodes that share a name and version, and uses CreateRelationInfo to label each pair as a
 * version, extension or dependency relation. The three RelationViewModel fields are single shared
 * instances, so their IsSelected flags act as per-kind filters. FilterRelations derives the
 * selected kinds from the connections, marks connected nodes and lets FilterNodes set visibility,
 * while TopologicalSort orders nodes with Kahn's algorithm and breaks ties with NodeComparer.
 */
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.Util;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using NuGet.Packaging;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows.Input;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class LibraryDependencyGraph : ViewModelBase
    {
        /// <summary>
        /// These are the Relation labels of the shared relation instances, and IsSelectedType
        /// compares against DEPENDENCY.
        /// </summary>
        internal const string DEPENDENCY = "Dependency";
        internal const string EXTENSION = "Extension";
        internal const string VERSION = "Version";

        private RelayCommand<object> _showDependenciesmand = null;
        private bool _showNavigation;
        /// <summary>
        /// Holds the nodes AddLibWithReferences has already walked during the current analysis, so
        /// recursion stops on cycles and shared references. It is cleared at the start of
        /// AnalyzeDependencies.
        /// </summary>
        private readonly HashSet<LibraryNodeViewModel> _visitedNodes = new HashSet<LibraryNodeViewModel>();

        /// <summary>
        /// Every connection of this kind points at this same instance, so toggling IsSelected
        /// filters all of them at once. Dependency starts selected, and the flags survive later
        /// analyses because the instances are reused.
        /// </summary>
        private RelationViewModel Dependency = new RelationViewModel()
        {
            Relation = DEPENDENCY,
            IsSelected = true
        };

        private RelationViewModel Extension = new RelationViewModel()
        {
            Relation = EXTENSION,
            IsSelected = false
        };

        private RelationViewModel Version = new RelationViewModel()
        {
            Relation = VERSION,
            IsSelected = false
        };

        public LibraryDependencyGraph(ICAEXWrapper caex)
        {
            // If the wrapper is not a CAEXBasicObject, SelectedObject is null.
            SelectedObject = caex as CAEXBasicObject;
        }

        public ObservableCollection<LibraryNodeViewModel> NodeCollection { get; } = new ObservableCollection<LibraryNodeViewModel>();

        public ObservableCollection<RelationViewModel> Relations { get; } = new ObservableCollection<RelationViewModel>();

        public ObservableCollection<RelationViewModel> SelectedRelations { get; } = new ObservableCollection<RelationViewModel>();

        public bool DeepView
        {
            get => AMLConfig.ShowDependencyGraphDeep;
            set
            {
                // Setting the flag stores it through the configuration and immediately recomputes
                // visibility, because shallow and deep views use different rules.
                AMLConfig.Instance.SetPropertyValue("IncludeDeepDependenciesInDiagram", value);
                RaisePropertyChanged(nameof(DeepView));
                FilterNodes();
            }
        }

        /// <summary>
        /// The command is created on first access and reused after that.
        /// </summary>
        public ICommand ShowDependencies => _showDependenciesmand ??= _showDependenciesmand = new RelayCommand<object>(ShowDependenciesExecute, ShowDependenciesCanExecute);

        public bool ShowNavigation
        {
            get => _showNavigation;
            set => Set(ref _showNavigation, value);
        }
        internal CAEXBasicObject SelectedObject { get; }

        /// <summary>
        /// Orders nodes by the runtime type of their first library: attribute type, then interface
        /// class, role class and system unit class libraries. The listed kinds sort before any
        /// other type, and equal types give 0. Example: a role class node compared with an
        /// interface class node makes IsLower return false, so Compare returns 1 and the interface
        /// node comes first.
        /// </summary>
        public class NodeComparer : IComparer<LibraryNodeViewModel>
        {
            public int Compare(LibraryNodeViewModel nodeA, LibraryNodeViewModel NodeB)
            {
                var typeA = nodeA?.Libs.FirstOrDefault()?.GetType();
                var typeB = NodeB?.Libs.FirstOrDefault()?.GetType();

                if (typeA == typeB)
                    return 0;

                if (IsLower(typeA, typeB))
                    return -1;
                else
                    return 1;
            }

            private bool IsLower(System.Type aType, System.Type bType)
            {
                if (aType == bType) return false;
                if (aType == typeof(AttributeTypeLibType)) return true;
                if (aType == typeof(InterfaceClassLibType)) return bType != typeof(AttributeTypeLibType);
                if (aType == typeof(RoleClassLibType)) return bType != typeof(AttributeTypeLibType) && bType != typeof(InterfaceClassLibType);
                if (aType == typeof(SystemUnitClassLibType)) return bType != typeof(AttributeTypeLibType) && bType != typeof(InterfaceClassLibType) && bType != typeof(RoleClassLibType);
                return false;
            }
        }

        public class RelationViewModel : ViewModelBase
        {
            private bool _isSelected;

            public bool IsSelected
            {
                get => _isSelected;
                set => Set(ref _isSelected, value);
            }

            public string Relation { get; set; }
        }

        /// <summary>
        /// Edges run from a connection's target to the node holding that connection, so a library
        /// precedes the libraries that reference it. Connections whose target is outside the chosen
        /// node set are dropped. With internalsOnly each node yields its InternalLib, otherwise its
        /// first library.
        /// </summary>
        public List<CAEXObject> TopologicalSort(bool internalsOnly)
        {
            var nodes = internalsOnly ? new HashSet<LibraryNodeViewModel>(NodeCollection.Where(n => n.IsInternal)) : NodeCollection.ToHashSet();

            var edges = new HashSet<(LibraryNodeViewModel, LibraryNodeViewModel)>();
            edges.AddRange(nodes.SelectMany(n => n.Connections.Where(c => nodes.Contains(c.Target)).Select(c => (c.Target, n))));

            var list = TopologicalSort(nodes, edges);

            if (!internalsOnly)
                return list.Select(n => n.Libs.First()).ToList();

            return list.Select(n => n.InternalLib).ToList()!;
        }

        /// <summary>
        /// Returns true when SelectedRelations was rebuilt. Because relations are shared instances,
        /// the set collects each selected kind that occurs on at least one connection.
        /// </summary>
        internal bool FilterRelations(bool filterAlways = false)
        {
            if (NodeCollection == null) return false;

            HashSet<RelationViewModel> relations = new HashSet<RelationViewModel>();
            for (var i = 0; i < NodeCollection.Count; i++)
            {
                var models = NodeCollection[i].Connections.Where(c => c.Relation.IsSelected).Select(c => c.Relation);
                relations.AddRange(models);
            }

            // Update Selection only if anything changed
            if (!SelectedRelations.SequenceEqual(relations) || filterAlways)
            {
                // SequenceEqual also compares order, so the same kinds enumerated in another order
                // count as a change. filterAlways forces the rebuild either way.
                SelectedRelations.Clear();
                SelectedRelations.AddRange(relations);
                var connections = NodeCollection.SelectMany(n => n.Connections).Where(c => relations.Contains(c.Relation)).ToList();
                for (var i = 0; i < NodeCollection.Count; i++)
                {
                    // A node counts as connected when it is the source or target of any connection
                    // whose kind is selected. FilterNodes reads this flag.
                    NodeCollection[i].IsConnected = connections.Any(c => c.Target == NodeCollection[i] || c.Source == NodeCollection[i]);
                }
                FilterNodes();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Nodes are keyed by name and version, so libraries that share both map to one node, and
        /// only the first one seen is stored in Libs.
        /// </summary>
        private LibraryNodeViewModel AddNode(CAEXObject caex, Dictionary<(string, string), LibraryNodeViewModel> libraryNodes)
        {
            var key = (caex.Name, caex.Version);
            if (libraryNodes.TryGetValue(key, out var result))
                return result;

            result = new LibraryNodeViewModel(this)
            {
                Label = caex.Name,
            };

            NodeCollection.Add(result);
            // The ID is set after the node is added, so the first node gets "2" and the second
            // "3".
            result.ID = (NodeCollection.Count + 1).ToString();
            libraryNodes[key] = result;

            result.Libs.Add(caex);

            return result;
        }

        /// <summary>
        /// Walks references depth-first. For each referenced library the forward relation is tried
        /// first, with dependencies allowed, and only then is the connection stored on the source
        /// node and the target walked in turn.
        /// </summary>
        private void AddLibWithReferences(CAEXObject sourceLib, Dictionary<(string, string), LibraryNodeViewModel> libraryNodes)
        {
            var sourceNode = AddNode(sourceLib, libraryNodes);
            // The node already exists at this point; returning only skips walking its references a
            // second time.
            if (!_visitedNodes.Add(sourceNode))
                return;

            foreach (var lib in sourceLib.AllLibraryReferences().OfType<CAEXObject>())
            {
                if (lib.Equals(sourceLib))
                    continue;

                var targetNode = AddNode(lib, libraryNodes);

                var relation = CreateRelationInfo(sourceLib, lib, sourceNode, targetNode, true);
                if (relation != null)
                {
                    sourceNode.AddConnection(new LibraryConnectionViewModel(sourceNode, targetNode, relation));
                    // This recurses only when a relation was found. A node that was already
                    // walked is not walked again, so termination relies on the visited set.
                    AddLibWithReferences(lib, libraryNodes);
                }
                else
                {
                    // Otherwise the reverse direction is tried with isUsed false, so only a
                    // version or extension relation can match. That connection is stored on the
                    // referenced node, and the referenced node is not walked from here.
                    relation = CreateRelationInfo(lib, sourceLib, targetNode, sourceNode, false);
                    if (relation != null)
                        targetNode.AddConnection(new LibraryConnectionViewModel(targetNode, sourceNode, relation));
                }
            }
        }

        private void AddRelation(RelationViewModel relation)
        {
            if (Relations.Contains(relation) == false)
            {
                Relations.Add(relation);
            }
        }

        /// <summary>
        /// Checks run in a fixed order: version, then extension in either direction, then
        /// dependency, so a pair gets at most one kind. Each match registers the kind in Relations
        /// and writes label, version and edition text into both nodes' lists. The method returns
        /// the shared instance or null.
        /// </summary>
        private RelationViewModel CreateRelationInfo(CAEXObject sourceLib, CAEXObject targetLib, LibraryNodeViewModel sourceNode, LibraryNodeViewModel targetNode, bool isUsed)
        {
            if (sourceLib == null || targetLib == null)
                return null;

            if (targetLib.IsNewVersion(sourceLib))
            {
                AddRelation(Version);
                sourceNode.OldVersion.Add($"{targetNode.Label} v{targetNode.Version} {targetNode.Edition}");
                targetNode.NewVersion.Add($"{sourceNode.Label} v{sourceNode.Version} {sourceNode.Edition}");
                return Version;
            }
            if (sourceLib.IsExtendedVersion(targetLib))
            {
                AddRelation(Extension);
                sourceNode.ExtendedBy.Add($"{targetNode.Label} v{targetNode.Version} {targetNode.Edition}");
                targetNode.Extensions.Add($"{sourceNode.Label} v{sourceNode.Version} {sourceNode.Edition}");
                return Extension;
            }
            if (targetLib.IsExtendedVersion(sourceLib))
            {
                AddRelation(Extension);
                targetNode.ExtendedBy.Add($"{sourceNode.Label} v{sourceNode.Version} {sourceNode.Edition}");
                sourceNode.Extensions.Add($"{targetNode.Label} v{targetNode.Version} {targetNode.Edition}");
                return Extension;
            }
            if (isUsed)
            {
                // A dependency is recorded only in the forward direction. It is skipped when
                // sourceLib.HasNewVersion reports a new version under the target's name.
                if (sourceLib.HasNewVersion(targetLib.Name))
                    return null;

                AddRelation(Dependency);
                targetNode.UsedBy.Add($"{sourceNode.Label} v{sourceNode.Version} {sourceNode.Edition}");
                sourceNode.DependsOn.Add($"{targetNode.Label} v{targetNode.Version} {targetNode.Edition}");
                return Dependency;
            }
            return null;
        }

        private void FilterNodes()
        {
            // In deep view a node shows when its type passes and it is either connected or holds
            // the selected object. Otherwise a connected node also needs every one of its
            // libraries to come from a local document, while the selected object's node shows
            // regardless.
            foreach (var node in NodeCollection)
            {
                if (DeepView)
                    node.IsVisible = IsSelectedType(node) && (node.IsConnected || node.Libs.Contains(SelectedObject));
                else
                    node.IsVisible = IsSelectedType(node) && ((node.IsConnected && node.Libs.All(l => IsLocal(l.CAEXDocument))) || node.Libs.Contains(SelectedObject));

                // The refresh and the change notification make the node's connection view
                // re-evaluate against the current selection.
                node.LibraryConnections.Refresh();
                node.RaisePropertyChanged(nameof(node.LibraryConnections));
            }
        }

        private bool IsSelectedType(LibraryNodeViewModel node)
        {
            // When a whole file is selected, or dependencies are among the selected kinds, every
            // library type passes. Otherwise only nodes whose first library has the same runtime
            // type as the selected object pass.
            if (SelectedObject is CAEXFileType || SelectedRelations.Any(s => s.Relation == DEPENDENCY))
                return true;
            return node.Libs.First().GetType() == SelectedObject.GetType();
        }

        private bool IsLocal(CAEXDocument cAEXDocument)
        {
            // A document is local when it is the main document. It is also local when the resolver
            // reports its file as external and the returned alias matches an external reference of
            // the main document.
            if (cAEXDocument == MainViewModel.Instance.CAEXDocument)
                return true;
            if (!MainViewModel.Instance.HasExternals)
                return false;
            if (MainViewModel.ReferenceResolverService.IsExternal(null, cAEXDocument.CAEXFile.Node, out var alias, out var refPath))
            {
                return MainViewModel.Instance.CAEXDocument.ExternalReferenceFromAlias(alias) != null;
            }

            return false;
        }

        private bool ShowDependenciesCanExecute(object parameter)
        {
            return true;
        }

        internal void AnalyzeDependencies()
        {
            // Everything is reset, including the visited set. The node dictionary is local, so
            // nodes are merged only within one run.
            NodeCollection.Clear();
            Relations.Clear();
            SelectedRelations.Clear();
            _visitedNodes.Clear();
            // LibraryNodes
            var libraryNodes = new Dictionary<(string, string), LibraryNodeViewModel>();

            // For a file each of its libraries is walked, and for any other CAEX object only that
            // object.
            if (SelectedObject is CAEXFileType cAEXFileType)
            {
                // ObjectType Library
                foreach (var library in cAEXFileType)
                {
                    AddLibWithReferences(library, libraryNodes);
                }
            }
            else if (SelectedObject is CAEXObject cAEXObject)
            {
                AddLibWithReferences(cAEXObject, libraryNodes);
            }
        }

        private void ShowDependenciesExecute(object parameter)
        {
            AnalyzeDependencies();

            // Relations is in discovery order, so the first kind found is switched on, in addition
            // to Dependency, which starts selected. FilterRelations(true) then overwrites
            // SelectedRelations with only the selected kinds that occur on connections.
            if (Relations.Count > 0) Relations[0].IsSelected = true;
            SelectedRelations.AddRange(Relations);
            FilterRelations(true);

            RaisePropertyChanged(nameof(Relations));
            RaisePropertyChanged(nameof(SelectedRelations));
        }

        /// <summary>
        /// Sorts nodes so they can be layouted from right (strong) to left (weak).
        /// </summary>
        private List<LibraryNodeViewModel> TopologicalSort(HashSet<LibraryNodeViewModel> nodes, HashSet<(LibraryNodeViewModel, LibraryNodeViewModel)> edges)
        {
            // Kahn's algorithm. The ready list is re-sorted with NodeComparer on each step, so
            // among nodes with no remaining incoming edges the lowest library kind is taken first.
            // The edges set is consumed, and nodes on a cycle never become ready, so they are
            // absent from the result.
            var comparer = new NodeComparer();

            // Empty list that will contain the sorted nodes
            var L = new List<LibraryNodeViewModel>();

            // Set of all nodes with no incoming edges
            var S = new List<LibraryNodeViewModel>(nodes.Where(n => edges.All(e => !e.Item2.Equals(n))));

            while (S.Count > 0)
            {
                // Remove a node n from S
                S = S.OrderBy(x => x, comparer).ToList();
                var n = S[0];
                S.Remove(n);

                // Add n to tail of L
                L.Add(n);

                // For each node m with an edge e from n to m do
                foreach (var edge in edges.Where(e => e.Item1.Equals(n)).ToList())
                {
                    // m joins S only when its last incoming edge is removed, so each node is
                    // appended to L at most once.
                    var m = edge.Item2;

                    // Remove edge e from the graph
                    edges.Remove(edge);

                    // If m has no other incoming edges then insert m into S
                    if (edges.All(me => !me.Item2.Equals(m)))
                        S.Add(m);
                }
            }
            return L;
        }
    }
}
