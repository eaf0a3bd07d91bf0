/*
 * Builds the class-picker tree for a library server, choosing which class library type to load
 * from an element kind and a CAEX document. LoadCatalog fetches the server's class repository and
 * turns each matching item into nested ClassViewModel nodes under LibraryViewModel roots. The
 * _caexItems dictionary is shared state for the whole load. For a class name, its first entry is a
 * root that gathers all versions and carries base and derived links. For a library name, the list
 * holds that library's version nodes. Server selection and connection events clear this state
 * before a reload, and the selection properties drive the OK and detail commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Engine.AmlObjects.Extensions;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Resources.Files;
using Aml.Engine.Services.LibraryService;
using Aml.Engine.Services.Model;

namespace Aml.Editor.ViewModels.Dialogs.ClassCatalog
{
    public class ClassTreeViewModel : ServerDialogViewModel
    {
        /// <summary>
        /// Stays null when the constructor gets a name outside its switch; it selects the class
        /// library tag used by LoadCatalog and GetDocumentPathAsync.
        /// </summary>
        private readonly Type repoType;
        private CAEXDocument _document;
        private bool _recentVersionOnly;
        private AMLLibraryServerViewModel _service;
        private bool _showInheritanceTree;
        private bool _showLibraryTree;
        internal Engine.Resources.Catalogue.PublicLibraryCatalog _libCatalog;
        internal ClassRepository _repository;
        private RelayCommand<object> _showDetailCommand;
        private ClassViewModel _selectedClassRoot;
        private ClassViewModel _selectedClass;
        public ObservableCollection<ClassViewModel> ClassTree { get; private set; } = new();
        /// <summary>
        /// Keyed by class or library name. For classes, index 0 is a root entry collecting versions
        /// in AllClassVersions, followed by each concrete version node; for libraries the list
        /// holds one LibraryViewModel per version and source.
        /// </summary>
        private Dictionary<string, List<ClassViewModel>> _caexItems = new();
        public ObservableCollection<LibraryViewModel> LibrariesTree { get; private set; } = new();

        public ClassTreeViewModel(string instanceName, CAEXDocument document)
        {
            _document = document;
            switch (instanceName)
            {
                case "InterfaceClass":
                case "ExternalInterface":
                    repoType = typeof(InterfaceClassLibType);
                    break;
                case "RoleClass":
                case "RoleRequirements":
                case "SupportedRoleClass":
                    repoType = typeof(RoleClassLibType);
                    break;
                case "SystemUnitClass":
                case "InternalElement":
                    repoType = typeof(SystemUnitClassLibType);
                    break;
                case "Attribute":
                case "AttributeType":
                    repoType = typeof(AttributeTypeLibType);
                    break;
            }
            // GetDefaultView hands back the same view for LibrariesTree each time, so this filter
            // stays attached for later refreshes.
            LibraryCollection.Filter = FilterLibraries;
            ShowLibraryTree = true;
        }

        private bool FilterLibraries(object obj)
        {
            // Non-library items are hidden; with RecentVersionOnly off every library passes,
            // otherwise only the one marked newest for its name.
            return obj is LibraryViewModel library ? !RecentVersionOnly || library.IsRecentVersion : false;
        }

        private LibraryViewModel LoadedLibraryViewModel(ObservableCollection<LibraryViewModel> collection, Engine.Resources.Catalogue.ClassRepositoryItem item, string service)
        {
            // A library name seen for the first time gets an empty list and null is returned, so
            // LoadCatalog creates the library node and adds it to that list.
            if (!_caexItems.TryGetValue(item.LibraryName, out List<ClassViewModel> viewModels))
            {
                viewModels = new List<ClassViewModel>();
                _caexItems[item.LibraryName] = new List<ClassViewModel>();
                return null;
            }
            // Matches on version and server name, so another version or source of the same library
            // yields a new node.
            return viewModels.FirstOrDefault(c => c.Version == item.LibraryVersion && c.Source == service) as LibraryViewModel;
        }

        private ClassViewModel LoadedClassViewModel(ObservableCollection<ClassViewModel> collection, string name, Engine.Resources.Catalogue.ClassRepositoryItem item, string service)
        {
            // On first sight of a class name a root entry without version is registered at index
            // 0; it later gathers the versions and inheritance links.
            if (!_caexItems.TryGetValue(item.ClassName, out List<ClassViewModel> viewModels))
            { 
                viewModels = new List<ClassViewModel>();
                _caexItems[item.ClassName] = [new ClassViewModel(this) { Name = item.ClassName, ID = item.ID }];
            }

            // Searches only the current level of the containment tree, so equal names under
            // different parents stay separate nodes.
            return collection.FirstOrDefault(c => c.Name == name && c.Version == item.LibraryVersion && c.Source == service);
        }

        public bool RecentVersionOnly
        {
            get => _recentVersionOnly;
            set
            {
                // Set returns true only on a real change, so the views refresh once; both the
                // library view and the selected root's version view read this flag in their
                // filters.
                if (Set(ref _recentVersionOnly, value, nameof(RecentVersionOnly)))
                {
                    LibraryCollection.Refresh();
                    SelectedClassRoot?.RefreshClassVersions();
                }
            }
        }

        private void RefereshClassVersions(IList<ClassViewModel> classList)
        {
            // Refresh makes each version view re-run its filter, for instance after
            // RecentVersionOnly changes.
            foreach (ClassViewModel item in classList)
                item.ClassVersions.Refresh();
        }

        public ICollectionView LibraryCollection => CollectionViewSource.GetDefaultView(LibrariesTree);

        protected override async void ServerSelectionDone()
        {
            base.ServerSelectionDone();
            // Reloads only when a server name is given and differs from the loaded service;
            // clearing first keeps nodes from the earlier server out of the dictionary and both
            // trees.
            if (!string.IsNullOrEmpty(LibraryServerName) && _service?.ServiceName != LibraryServerName) 
            {
                SelectedClass = null;
                LibrariesTree.Clear();
                ClassTree.Clear();
                _caexItems.Clear();
                await LoadCatalog();
            }
        }

        protected override void ConnectionTestedEventHandler(object sender, EventArgs e)
        {
            base.ConnectionTestedEventHandler(sender, e);
            // Dropping _service after a failed test lets ServerSelectionDone reload even when the
            // same server name is chosen again.
            if (!IsConnected)
            {
                SelectedClass = null;
                LibrariesTree.Clear();
                ClassTree.Clear();
                _caexItems.Clear();
                _service = null;
            }
        }

        private async Task<string> GetDocumentPathAsync(Engine.Resources.Catalogue.ClassRepositoryItem item)
        {
            // Each step below returns an empty string when a catalogue level is missing: library
            // type for repoType, library name, then the version matching both the item's library
            // version and the document's schema version.
            var catalog = (await _service.LoadLibraryCatalogAsync()).Item1;
            if (catalog == null)
                return string.Empty;
            if (catalog[CAEX_CLASSModel_TagNames.TagName(repoType)] is not Engine.Resources.Catalogue.PublicLibraryCatalog.LibraryType type)
                return string.Empty;
            if (type[item.LibraryName] is not Engine.Resources.Catalogue.PublicLibraryCatalog.Library library)
                return string.Empty;
            if (library[item.LibraryVersion, _document.SchemaVersionString] is not Engine.Resources.Catalogue.PublicLibraryCatalog.LibraryVersion version)
                return string.Empty;
            // Takes the first download link whose first element ends in .aml.
            return version.AllDownloadLinks.FirstOrDefault(l => l.Item1.EndsWith(".aml")).Item1;
        }

        public bool ShowInheritanceTree
        {
            get => _showInheritanceTree;
            set => Set(ref _showInheritanceTree, value, nameof(ShowInheritanceTree));
        }

        public bool ShowLibraryTree
        {
            get => _showLibraryTree;
            set => Set(ref _showLibraryTree, value, nameof(ShowLibraryTree));
        }

        internal async Task<bool> LoadCatalog()
        {
            // Returns false without touching the trees when there is no document, server,
            // read-capable service or repository; a server message, if any, is shown.
            if (_document == null || SelectedServer == null)
                return false;
            _service = AMLLibraryServerConfiguration.Instance.LibraryServerWithReadProfile(SelectedServer?.ServiceName);
            if (_service == null)
                return false;
            // Only items of the document's AutomationML edition are kept below, and archived
            // library versions are skipped.
            var edition = _document.AutomationMLVersion().AMLEditionStringFromVersion();
            var (repo, message) = await _service.LoadClassRepositoryAsync(repoType);
            _repository = repo;
            if (_repository == null)
            {
                if (!string.IsNullOrEmpty(message))
                    AMLLibraryServerViewModel.ShowNoConnectionMessage(message, true);
                return false;
            }
            _libCatalog = AMLLibraryServerConfiguration.LibraryCatalogFromServer(_service);
            // Items sharing a CAEX path are handled together so the path is split once; its first
            // name is the library, the rest are nested classes.
            var classGroups = _repository.Items.GroupBy(c => c.CaexPath);
            foreach (var classGroup in classGroups)
            {
                var parts = classGroup.Key.PathPartObjectNames(_document.Schema).ToList();
                foreach (var item in classGroup)
                {
                    if (item.AMLEdition != edition)
                        continue;
                    if (_libCatalog != null && _libCatalog.IsArchived(item.LibraryName, item.LibraryVersion, item.AMLEdition))
                    {
                        continue;
                    }
                    var library = LoadedLibraryViewModel(LibrariesTree, item, _service.ServiceName);
                    if (library == null)
                    {
                        library = new LibraryViewModel(this) { Name = item.LibraryName, Version = item.LibraryVersion, Source = _service.ServiceName };
                        // A library without an .aml download link is not added; a later item of
                        // the same library tries again.
                        if (!await CanFindDownloadPath(library, item))
                            continue;
                        LibrariesTree.Add(library);
                        _caexItems[item.LibraryName].Add(library);
                        // Recomputed after each new version so that one LibraryViewModel per name
                        // is marked newest.
                        SetRecentVersion(_caexItems[item.LibraryName]);
                    }
                    ObservableCollection<ClassViewModel> subClasses = library.SubClasses;
                    // Example: parts L, A, B give library L, child A in L.SubClasses and B in
                    // A.SubClasses; A and B are reused when a node with the same name, version and
                    // source already sits at that level.
                    for (int i = 1; i < parts.Count; i++)
                    {
                        ClassViewModel subClass = LoadedClassViewModel(subClasses, parts[i], item, _service.ServiceName);
                        if (subClass == null)
                        {
                            // Intermediate nodes take the version, ID and item of the first item
                            // that passes through them.
                            subClass = new ClassViewModel(this) { Name = parts[i], Version = item.LibraryVersion, ID = item.ID, Source = _service.ServiceName, Extern = library.Extern, Library = library, Item = item };
                            subClasses.Add(subClass);
                        }
                        // Only the last path part is the class the item describes, so only it gets
                        // path, ID and item and is listed as a version.
                        if (parts.Count == i + 1)
                        {
                            subClass.CAEXPath = item.CaexPath;
                            subClass.ID = item.ID;
                            subClass.Item = item;
                            _caexItems[subClass.Name].Add(subClass);
                            // The root at index 0 gathers every version of this name, and the
                            // newest is then marked across them.
                            _caexItems[subClass.Name][0].AllClassVersions.Add(subClass);
                            SetRecentVersion(_caexItems[subClass.Name][0].AllClassVersions);
                            LoadInheritanceRelation(subClass, item);
                        }
                        // Descends one level for the next path part.
                        subClasses = subClass.SubClasses;
                    }
                }
            }
            CreateClassTree();
            // Raised so views bound to LibraryCollection re-read it after the library list has
            // filled.
            RaisePropertyChanged("LibraryCollection");
            return true;
        }

        private void LoadInheritanceRelation(ClassViewModel subClass, Engine.Resources.Catalogue.ClassRepositoryItem item)
        {
            if (string.IsNullOrEmpty(item.BasePath))
                return;
            // Inheritance links join root entries, not version nodes, so each class name appears
            // once in the inheritance tree.
            subClass = _caexItems[subClass.Name][0];
            var parentParts = item.BasePath.RemoveAlias().PathPartObjectNames(_document.Schema).ToList();
            // Walks the base path from its last name back to index 1, each earlier name becoming
            // the base of the next; index 0 is the library. Example: base path L/X/Y for class C
            // makes Y the base of C and X the base of Y.
            for (int i = parentParts.Count - 1; i > 0; i--)
            {
                ClassViewModel parent = null;
                if (_caexItems.TryGetValue(parentParts[i], out List<ClassViewModel> viewModels))
                    parent = viewModels[0];
                // A base class not yet loaded gets a placeholder root so the chain stays
                // connected.
                if (parent == null)
                    _caexItems[parentParts[i]] = [parent = new ClassViewModel(this) { Name = parentParts[i] }];
                // Adds the link once per derived name even when several versions report the same
                // base.
                if (parent.DerivedClasses.FirstOrDefault(c => c.Name == subClass.Name) == null)
                {
                    parent.DerivedClasses.Add(subClass);
                    subClass.BaseClass = parent;
                }
                subClass = parent;
            }
        }

        private void CreateClassTree()
        {
            // Uses the first entry of each non-empty list; library entries and entries with a base
            // are skipped, so only classes without a known base become top-level nodes and derived
            // ones appear through DerivedClasses.
            foreach (var topClass in _caexItems.Values.Where(c => c.Count > 0).Select(c=>c[0]))
            {
                if (topClass is LibraryViewModel || topClass.BaseClass != null)
                    continue;
                ClassTree.Add(topClass);
            }
        }

        /// <summary>
        /// Expects a non-empty list; both callers add an entry before calling.
        /// </summary>
        private void SetRecentVersion(List<ClassViewModel> classViewModels)
        {
            var newIndex = 0;
            // Index 0 is the starting candidate; if its version does not parse strictly it counts
            // as 1.0.0.
            if (!SemanticVersion.TryParseStrict(classViewModels[0].Version, out var version))
                version = new SemanticVersion(1, 0, 0);
            classViewModels[0].IsRecentVersion = true;
            for (var i = 1; i < classViewModels.Count; i++)
            {
                // Only a strictly parsed, strictly higher version takes over, so ties keep the
                // earlier entry and unparsable entries after index 0 are never newest. Example:
                // 1.0.0, 2.1.0, x, 1.5.0 marks only 2.1.0.
                if (SemanticVersion.TryParseStrict(classViewModels[i].Version, out var version2) && version2 > version)
                {
                    classViewModels[newIndex].IsRecentVersion = false;
                    classViewModels[i].IsRecentVersion = true;
                    newIndex = i;
                    version = version2;
                }
                else
                    classViewModels[i].IsRecentVersion = false;
            }
        }

        private async Task<bool> CanFindDownloadPath(LibraryViewModel library, Engine.Resources.Catalogue.ClassRepositoryItem item)
        {
            var downloadLink = await GetDocumentPathAsync(item);
            if (string.IsNullOrEmpty(downloadLink))
                return false;
            // Extern is true when no external reference of the document points to this download
            // link.
            library.Extern = _document.CAEXFile.ExternalReference.Where(e => e.PathAreEqual(downloadLink)).FirstOrDefault() == null;
            library.DownloadLink = downloadLink;
            return true;
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand ShowDetailCommand => _showDetailCommand ?? (_showDetailCommand = new RelayCommand<object>(ShowDetailCommandExecute, ShowDetailCommandCanExecute));

        private bool ShowDetailCommandCanExecute(object parameter)
        {
            // Library nodes cannot be chosen; a class needs its library's download link.
            if (SelectedClass is LibraryViewModel)
                return false;
            return !string.IsNullOrEmpty(SelectedClass?.Library.DownloadLink);
        }

        private void ShowDetailCommandExecute(object parameter)
        {
            var viewModel = new IDLookupViewModel(SelectedClass.ID);
            // A numeric lookup repository opens the ID lookup dialog; other repositories show the
            // item's description in a message box, if GetItem finds the item.
            if (_repository.RepositoryType == Engine.Resources.Catalogue.ClassRepositoryEnum.NumLookupTable)
            {
                var lookup = new Views.Dialogs.IDLookupDialog(viewModel);
                viewModel.SetItem(_repository, _libCatalog, SelectedClass.Item);
                lookup.ShowDialog();
            }
            else
            {
                var item = viewModel.GetItem(_repository, _libCatalog, SelectedClass.Item);
                if (item != null)
                {
                    if (string.IsNullOrWhiteSpace(item.Description))
                        MessageBox.Show(SelectedClass.Name + ": no description available", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                    else
                        MessageBox.Show(SelectedClass.Name + ": " + item.Description, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        protected override bool OkCommandCanExecute(object parameter)
        {
            // Same rule as the detail command, on top of the base condition.
            if (!base.OkCommandCanExecute(parameter) || SelectedClass is LibraryViewModel)
                return false;
            return !string.IsNullOrEmpty(SelectedClass?.Library.DownloadLink);
        }

        protected override void OkCommandExecute(object parameter)
        {
            base.OkCommandExecute(parameter);
        }

        public ClassViewModel SelectedClass { get => _selectedClass; set => Set(ref _selectedClass, value, nameof(SelectedClass)); }

        public ClassViewModel SelectedClassRoot
        {
            get => _selectedClassRoot;
            set
            {
                // On a change to a non-null root, its version view is refreshed and the selection
                // moves to the version marked newest, taken from the unfiltered list; it becomes
                // null when none is marked.
                if (Set(ref _selectedClassRoot, value, nameof(SelectedClassRoot)))
                {
                    if (value != null)
                    {
                        _selectedClassRoot.RefreshClassVersions();
                        SelectedClass = _selectedClassRoot.AllClassVersions.FirstOrDefault(v=>v.IsRecentVersion);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Library node of the tree; it cannot be chosen itself, and DownloadLink is set by
    /// CanFindDownloadPath once an .aml link is found.
    /// </summary>
    public class LibraryViewModel : ClassViewModel
    {
        public LibraryViewModel(ClassTreeViewModel treeViewModel) : base(treeViewModel) { }

        public string DownloadLink { get; internal set; }
    }
}
