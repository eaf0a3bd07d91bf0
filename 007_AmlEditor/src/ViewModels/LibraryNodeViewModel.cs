using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Aml.Editor.MVVMBase;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.AmlObjects.Extensions;
using Aml.Engine.CAEX;
using Aml.Engine.Services.Model;

namespace Aml.Editor.ViewModels
{
    /// <summary>
    /// One library of a <see cref="LibraryDependencyGraph"/>: a node of the dependency diagram with
    /// its connections to the libraries it uses, extends or replaces, and the texts that list those
    /// relations in both directions.
    /// </summary>
    public class LibraryNodeViewModel : ViewModelBase
    {
        private readonly LibraryDependencyGraph _graph;
        private readonly List<LibraryConnectionViewModel> _connections = new();
        private bool _isConnected;
        private bool _isVisible;
        private ICollectionView _libraryConnections;

        public LibraryNodeViewModel(LibraryDependencyGraph graph)
        {
            _graph = graph;
        }

        public string ID { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// The library objects of this node; the graph keeps the first one it finds for a name and
        /// version.
        /// </summary>
        public List<CAEXObject> Libs { get; } = new();

        public string Version => Libs.FirstOrDefault()?.Version;

        /// <summary>
        /// The AutomationML edition of the library's document.
        /// </summary>
        public string Edition => Libs.FirstOrDefault()?.CAEXDocument.AutomationMLVersion().AMLEditionStringFromVersion();

        /// <summary>
        /// The library of this node that is part of the open document, or null when the node only
        /// stands for libraries of referenced documents.
        /// </summary>
        public CAEXObject InternalLib => Libs.FirstOrDefault(l => l.CAEXDocument == MainViewModel.Instance.CAEXDocument);

        public bool IsInternal => InternalLib != null;

        public IReadOnlyList<LibraryConnectionViewModel> Connections => _connections;

        /// <summary>
        /// The connections the diagram draws: those whose relation is selected in the graph and
        /// whose target is shown. The graph refreshes the view after it has filtered its nodes.
        /// </summary>
        public ICollectionView LibraryConnections
        {
            get
            {
                if (_libraryConnections == null)
                {
                    _libraryConnections = new ListCollectionView(_connections)
                    {
                        Filter = c => c is LibraryConnectionViewModel connection
                                      && _graph.SelectedRelations.Contains(connection.Relation)
                                      && connection.Target.IsVisible
                    };
                }
                return _libraryConnections;
            }
        }

        public bool IsConnected
        {
            get => _isConnected;
            set => Set(ref _isConnected, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => Set(ref _isVisible, value);
        }

        public HashSet<string> DependsOn { get; } = new();

        public HashSet<string> UsedBy { get; } = new();

        public HashSet<string> Extensions { get; } = new();

        public HashSet<string> ExtendedBy { get; } = new();

        public HashSet<string> OldVersion { get; } = new();

        public HashSet<string> NewVersion { get; } = new();

        /// <summary>
        /// Adds the connection unless the node already has the same one; the graph reaches a
        /// library once for every path that refers to it.
        /// </summary>
        public void AddConnection(LibraryConnectionViewModel connection)
        {
            if (!_connections.Contains(connection))
                _connections.Add(connection);
        }
    }
}
