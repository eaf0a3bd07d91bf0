/*
 * Backs a dialog that searches a library server's class repository for classes whose names
 * resemble a typed name. For a hit, the user can preview its library document, add an external
 * reference to it, derive a class from it, or attach a semantic reference. FindOnlineAsync chooses
 * the repository type from the selected CAEX object or from a library tag name, loads the class
 * repository and the library catalog from the read-only server, and starts the first search. After
 * that, changes to Name, Cost or a comparison mode rerun Search, which refills ResultList.
 * Commands that edit the document wrap their changes in MainViewModel transactions.
 */
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.AmlObjects.Extensions;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Resources.Catalogue;
using Aml.Engine.Services;
using Aml.Engine.Services.Interfaces;
using Aml.Engine.Services.LibraryService;
using Aml.Engine.Services.Model;
using Aml.Editor.Views;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Engine.Resources.Files;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Aml.Editor.ViewModels.Dialogs.ClassCatalog
{
    /// <summary>
    /// The overrides of ServerSelectionDone and ConnectionTestedEventHandler hook into the base
    /// class's server handling, reloading or dropping the loaded repositories.
    /// </summary>
    public class FindOnlineViewModel : ServerDialogViewModel
    {
        /// <summary>
        /// A single getter-only instance that Search clears and refills, so anything bound to it
        /// stays attached.
        /// </summary>
        public ObservableCollection<RepositoryItemViewModel> ResultList { get; } = new ObservableCollection<RepositoryItemViewModel>();

        private RelayCommand<object> _addDerivationCommand;
        /// <summary>
        /// Null until FindOnlineAsync or ResetRepositoriesAsync loads it, and again after a failed
        /// connection test; while it is null, Search only reports a status.
        /// </summary>
        private ClassRepository _classRepository;
        /// <summary>
        /// Passed to SearchSimilar together with Name.
        /// </summary>
        private int _cost;
        /// <summary>
        /// Edition string of the open document; Search drops repository items of any other edition.
        /// </summary>
        private string _edition;
        private bool _fuzzyMatch;
        private bool _isUsed;
        private bool _levensthein;
        /// <summary>
        /// Looked up by DocumentPath through library type, library name and version to find
        /// download links.
        /// </summary>
        private PublicLibraryCatalog _libraryCatalog;
        /// <summary>
        /// One of the four library tag names, set in FindOnlineAsync; it is the first catalog key
        /// in DocumentPath and appears in Search's error status.
        /// </summary>
        private string _libType;
        private string _name;
        private RelayCommand<object> _previewCmd;
        private RelayCommand<object> _referenceCommand;
        /// <summary>
        /// Null when the dialog was opened with a library tag name; in that case
        /// AddDerivationCommandCanExecute returns false.
        /// </summary>
        private CAEXWrapper _selectedCAEXObject;
        private RepositoryItemViewModel _selectedItem;

        private RelayCommand<object> _semanticReferenceCmd;
        private string _status;
        private RelayCommand<object> _showDetailCmd;

        /// <summary>
        /// Setting Name here runs Search, which returns at once because no repository is loaded yet
        /// and _libType is still null.
        /// </summary>
        public FindOnlineViewModel(CAEXWrapper selectedCAEXObject)
        {
            _selectedCAEXObject = selectedCAEXObject;
            _edition = AMLEditionEnumExtension.AMLEditionStringFromVersion(MainViewModel.Instance.CAEXDocument.AutomationMLVersion());
            IClassWithBaseClassReference caex = selectedCAEXObject as IClassWithBaseClassReference;
            if (caex != null)
            {
                Name = caex.Name;
                Title = "Find " + selectedCAEXObject.TagName;
            }
            IsAttributeType = selectedCAEXObject is AttributeFamilyType || selectedCAEXObject is AttributeTypeLibType;
        }

        public ICommand ShowDetailCmd => _showDetailCmd ?? (_showDetailCmd = new RelayCommand<object>(ShowDetailCmdExecute, ShowDetailCmdCanExecute));

        /// <summary>
        /// For a local repository, the full lookup dialog is shown. For any other repository, the
        /// item is fetched and only its description is shown in a message box, and nothing appears
        /// when the fetch returns null.
        /// </summary>
        private void ShowDetailCmdExecute(object parameter)
        {
            IDLookupViewModel vm = new IDLookupViewModel(SelectedItem.ID);
            if (_classRepository.RepositoryType == ClassRepositoryEnum.Local)
            {
                IDLookupDialog dialog = new IDLookupDialog(vm);
                vm.SetItem(_classRepository, _libraryCatalog, SelectedItem.Item);
                dialog.ShowDialog();
            }
            else
            {
                CAEXObject result = vm.GetItem(_classRepository, _libraryCatalog, SelectedItem.Item);
                if (result != null)
                {
                    if (string.IsNullOrWhiteSpace(result.Description))
                    {
                        MessageBox.Show(SelectedItem.ClassName + ": no description available", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show(SelectedItem.ClassName + ": " + result.Description, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
        }

        private bool ShowDetailCmdCanExecute(object parameter) => SelectedItem != null && !string.IsNullOrEmpty(SelectedItem.DownloadLink);

        /// <summary>
        /// Used when the search starts from a library tag name instead of an object; a tag name
        /// outside the four cases leaves Title unchanged.
        /// </summary>
        public FindOnlineViewModel(string libraryTagName)
        {
            _edition = AMLEditionEnumExtension.AMLEditionStringFromVersion(MainViewModel.Instance.CAEXDocument.AutomationMLVersion());
            switch (libraryTagName)
            {
                case "InterfaceClassLib":
                    Title = "Find InterfaceClass";
                    break;
                case "RoleClassLib":
                    Title = "Find RoleClass";
                    break;
                case "SystemUnitClassLib":
                    Title = "Find SystemUnitClass";
                    break;
                case "AttributeTypeLib":
                    Title = "Find AttributeType";
                    break;
            }
        }

        public ICommand AddDerivationCommand => _addDerivationCommand ?? (_addDerivationCommand = new RelayCommand<object>(AddDerivationCommandExecute, AddDerivationCommandCanExecute));

        /// <summary>
        /// Every change reruns Search. FindOnlineAsync first sets the backing field to -1 so that
        /// assigning 0 counts as a change and triggers a search.
        /// </summary>
        public int Cost
        {
            get { return _cost; }
            set { if (Set(ref _cost, value)) Search(); }
        }

        /// <summary>
        /// Only a change to true relabels and searches; a change to false just stores the flag.
        /// </summary>
        public bool FuzzyMatch
        {
            get { return _fuzzyMatch; }
            set
            {
                if (Set(ref _fuzzyMatch, value) && _fuzzyMatch)
                {
                    Label = Matching;
                    Search();
                }
            }
        }

        public bool IsAttributeType { get; set; }

        public bool IsUsed { get => _isUsed; set => Set(ref _isUsed, value); }

        /// <summary>
        /// Same pattern as FuzzyMatch, but it shows the Comparing label. It has the lowest priority
        /// of the three modes in Search.
        /// </summary>
        public bool CharCompare
        {
            get { return _charCompare; }
            set
            {
                if (Set(ref _charCompare, value) && _charCompare)
                {
                    Label = Comparing;
                    Search();
                }
            }
        }

        /// <summary>
        /// Shares the Matching label with FuzzyMatch and takes the highest priority in Search when
        /// several modes are on.
        /// </summary>
        public bool Levensthein
        {
            get { return _levensthein; }
            set
            {
                if (Set(ref _levensthein, value) && _levensthein)
                {
                    Label = Matching;
                    Search();
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (Set(ref _name, value))
                {
                    Search();
                }
            }
        }

        public ICommand PreviewCmd => _previewCmd ?? (_previewCmd = new RelayCommand<object>(PreviewCmdExecute, PreviewCmdCanExecute));

        public ICommand ReferenceCmd => _referenceCommand ?? (_referenceCommand = new RelayCommand<object>(ReferenceCmdExecute, ReferenceCmdCanExecute));

        /// <summary>
        /// Status is cleared on every assignment, even when the same item is set again. A selected
        /// hit without a download link gets a hint, because every command except the semantic
        /// reference needs that link.
        /// </summary>
        public RepositoryItemViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                Status = "";
                if (Set(ref _selectedItem, value) && SelectedItem != null && string.IsNullOrEmpty(SelectedItem.DownloadLink))
                {
                    Status = "No document URI found to reference " + SelectedItem.LibraryName + ". Please check whether a library catalog is available on the server and whether the library is registered.";
                }
            }
        }

        public ICommand SemanticReferenceCmd => _semanticReferenceCmd ??
            (_semanticReferenceCmd = _semanticReferenceCmd = new RelayCommand<object>(SemanticReferenceCmdExecute, SemanticReferenceCmdCanExecute));

        public string Status { get => _status; set => Set(ref _status, value); }

        /// <summary>
        /// Must run after construction before any search can return results. Without a selected
        /// object, the tag name picks the repository type. Otherwise the object's library or family
        /// type does, and an object matching none of the four pairs leaves _repositoryType as it
        /// was.
        /// </summary>
        public async Task FindOnlineAsync(string libraryTagName)
        {
            if (_selectedCAEXObject == null)
            {
                switch (libraryTagName)
                {
                    case "InterfaceClassLib":
                        _repositoryType = typeof(InterfaceClassLibType);
                        _libType = "InterfaceClassLib";
                        break;
                    case "RoleClassLib":
                        _repositoryType = typeof(RoleClassLibType);
                        _libType = "RoleClassLib";
                        break;
                    case "SystemUnitClassLib":
                        _repositoryType = typeof(SystemUnitClassLibType);
                        _libType = "SystemUnitClassLib";
                        break;
                    case "AttributeTypeLib":
                        _repositoryType = typeof(AttributeTypeLibType);
                        _libType = "AttributeTypeLib";
                        break;
                }
            }
            else
            {
                switch (_selectedCAEXObject)
                {
                    case RoleClassLibType _:
                    case RoleFamilyType _:
                        _repositoryType = typeof(RoleClassLibType);
                        _libType = "RoleClassLib";
                        break;

                    case SystemUnitClassLibType _:
                    case SystemUnitFamilyType _:
                        _repositoryType = typeof(SystemUnitClassLibType);
                        _libType = "SystemUnitClassLib";
                        break;

                    case InterfaceClassLibType _:
                    case InterfaceFamilyType _:
                        _repositoryType = typeof(InterfaceClassLibType);
                        _libType = "InterfaceClassLib";
                        break;

                    case AttributeTypeLibType _:
                    case AttributeFamilyType _:
                        _repositoryType = typeof(AttributeTypeLibType);
                        _libType = "AttributeTypeLib";
                        break;
                }
            }
            // Unlike ResetRepositoriesAsync, this discards the error statuses, so a failed load
            // shows up only as Search's missing-catalog message.
            var (classRepo, _) = await AMLLibraryServerConfiguration.ReadOnlyServer.LoadClassRepositoryAsync(_repositoryType);
            var (libraryCatalog, _) = await AMLLibraryServerConfiguration.ReadOnlyServer.LoadLibraryCatalogAsync();
            _classRepository = classRepo;
            _libraryCatalog = libraryCatalog;
            // Example: _cost becomes -1, so Cost = 0 differs, stores 0 and searches. CharCompare =
            // true then sets the label and searches again, using whichever mode has priority.
            _cost = -1;
            Cost = 0;
            CharCompare = true;
        }

        /// <summary>
        /// Needs a class with a base class reference or a library as the target, plus a hit that
        /// has a download link.
        /// </summary>
        private bool AddDerivationCommandCanExecute(object parameter)
        {
            if ((_selectedCAEXObject is IClassWithBaseClassReference || _selectedCAEXObject is ICAEXLibrary) && SelectedItem != null)
            {
                return !string.IsNullOrEmpty(SelectedItem.DownloadLink);
            }
            return false;
        }

        /// <summary>
        /// An async void override, so exceptions from the reload are not observed by the caller.
        /// The reload is skipped until FindOnlineAsync has chosen a repository type.
        /// </summary>
        protected override async void ServerSelectionDone()
        {
            base.ServerSelectionDone();
            Status = "";

            if (!string.IsNullOrEmpty(LibraryServerName) && _repositoryType != null)
                await ResetRepositoriesAsync();
        }

        /// <summary>
        /// On a lost connection, the results and loaded repositories are dropped so that Search
        /// reports the missing catalog instead of searching stale data.
        /// </summary>
        protected override void ConnectionTestedEventHandler(object sender, EventArgs e)
        {
            base.ConnectionTestedEventHandler(sender, e);
            if (!IsConnected)
            {
                ResultList.Clear();
                _classRepository = null;
                _libraryCatalog = null;
                Status = "No connection to server";
            }
        }

        /// <summary>
        /// Both loads complete and both fields are replaced before any status is checked, so a
        /// failed load still overwrites the previous repository. The class repository's status
        /// wins, and any status skips the search.
        /// </summary>
        private async Task ResetRepositoriesAsync()
        {
            var (classRepo, crStatus) = await AMLLibraryServerConfiguration.ReadOnlyServer.LoadClassRepositoryAsync(_repositoryType);
            var (ltRepo, ltStatus) = await AMLLibraryServerConfiguration.ReadOnlyServer.LoadLibraryCatalogAsync();

            _classRepository = classRepo;
            _libraryCatalog = ltRepo;
            if (crStatus != null)
            {
                Status = crStatus;
                return;
            }

            if (ltStatus != null)
            {
                Status = ltStatus;
                return;
            }

            // Status is raised explicitly, because Set inside Search only raises it when its value
            // changes.
            Search();
            RaisePropertyChanged(nameof(ResultList));
            RaisePropertyChanged(nameof(Status));
        }

        /// <summary>
        /// If the hit is not referenced yet, it is referenced first, which opens its own
        /// transaction and dialog. The derivation then needs the alias of the external reference
        /// whose path matches the download link.
        /// </summary>
        private void AddDerivationCommandExecute(object parameter)
        {
            if (_selectedCAEXObject == null)
            {
                return;
            }
            // add reference if it doesn't exist yet.
            if (ReferenceCmdCanExecute(parameter))
            {
                ReferenceCmdExecute(parameter);
            }

            // now derive
            MainViewModel.BeginTransaction("Add Derivation");
            // If the user cancelled the reference dialog, the undo removed the reference, no alias
            // is found, and the derivation stops here.
            string refAlias = MainViewModel.Instance.CAEXDocument.CAEXFile.ExternalReference.FirstOrDefault(e => e.PathAreEqual(SelectedItem.DownloadLink))?.Alias;
            if (string.IsNullOrEmpty(refAlias))
            {
                Status = "No document URI found to reference " + SelectedItem.LibraryName;
                MainViewModel.EndTransaction();
                return;
            }
            // instance
            if (_selectedCAEXObject is IClassWithBaseClassReference instance)
            {
                // The base class path takes the form alias@path, so alias "Lib" and CaexPath
                // "Roles/Robot" give "Lib@Roles/Robot".
                instance.RefBaseClassPath = $"{refAlias}{'@'}{SelectedItem.CaexPath}";
                Status = _selectedCAEXObject.Name() + " derived from " + SelectedItem.CaexPath;
            }
            // library
            else if (_selectedCAEXObject is ICAEXLibrary caexLibrary)
            {
                // The unique name service is registered before the append and unregistered after
                // it, even when no class was appended.
                IUniqueName uniqueName;
                ServiceLocator.BeginService(UniqueNameService.Register, out uniqueName);
                // The new class is named "Sub" plus the hit's class name, for example "SubRobot"
                // for a hit named "Robot".
                switch (caexLibrary)
                {
                    case RoleClassLibType roleLib:
                        instance = roleLib.RoleClass.Append("Sub" + SelectedItem.ClassName);
                        break;

                    case InterfaceClassLibType roleLib:
                        instance = roleLib.InterfaceClass.Append("Sub" + SelectedItem.ClassName);
                        break;

                    case SystemUnitClassLibType systemUnitLib:
                        instance = systemUnitLib.SystemUnitClass.Append("Sub" + SelectedItem.ClassName);
                        break;

                    case AttributeTypeLibType attributeTypeLib:
                        instance = attributeTypeLib.AttributeType.Append("Sub" + SelectedItem.ClassName);
                        break;

                    default:
                        instance = null;
                        break;
                }
                if (instance != null)
                {
                    // The appended class gets a fresh GUID as its ID before its base class path is
                    // set.
                    instance.ID = CAEXObject.NewGUID;
                    instance.RefBaseClassPath = $"{refAlias}{'@'}{SelectedItem.CaexPath}";
                    Status = $"Added " + instance.Name + ", derived from " + SelectedItem.CaexPath;
                }
                ServiceLocator.EndService(UniqueNameService.UnRegister, uniqueName);
            }
            MainViewModel.EndTransaction();
        }

        /// <summary>
        /// Walks the catalog from library type to library name to the version that fits the
        /// document's schema version, then returns the first link ending in ".aml"
        /// (case-sensitive). Any missing level yields an empty string.
        /// </summary>
        private string DocumentPath(RepositoryItemViewModel selectedItem)
        {
            if (_libraryCatalog == null) return string.Empty;
            if (_libraryCatalog[_libType] is not PublicLibraryCatalog.LibraryType type) return string.Empty;
            if (type[selectedItem.LibraryName] is not PublicLibraryCatalog.Library library) return string.Empty;
            var libVersion = library[selectedItem.LibraryVersion, MainViewModel.Instance.CAEXDocument.SchemaVersionString];
            if (libVersion is null) return string.Empty;

            return libVersion.AllDownloadLinks.FirstOrDefault(l => l.Item1.EndsWith(".aml")).Item1;
        }

        private bool PreviewCmdCanExecute(object parameter) => SelectedItem != null && !string.IsNullOrEmpty(SelectedItem.DownloadLink);

        public string DerivationButton => _selectedCAEXObject is ICAEXLibrary ? "Add sublass" : "Make subclass";

        /// <summary>
        /// Resolves the hit's document through the reference resolver service and disposes it once
        /// the preview dialog closes.
        /// </summary>
        private void PreviewCmdExecute(object parameter)
        {
            string errText = null;

            var downloadLink = SelectedItem.DownloadLink;
            if (string.IsNullOrEmpty(downloadLink))
            {
                errText = "No document URI found to reference " + SelectedItem.LibraryName;
                MessageBox.Show(errText, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var caexDocument = MainViewModel.ReferenceResolverService?.ResolveExternalDocument(downloadLink, true).Item1;
            using (caexDocument)
            {
                if (caexDocument is null)
                {
                    MessageBox.Show(errText, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var vm = new AMLLibraryPreviewModel(SelectedItem.LibraryName, caexDocument);
                var window = new AMLLibraryPreview(vm);
                window.ShowDialog();
            }
        }

        /// <summary>
        /// IsUsed is set on the item after a successful reference, so the same hit cannot be
        /// referenced twice through this command.
        /// </summary>
        private bool ReferenceCmdCanExecute(object parameter) => SelectedItem != null && !string.IsNullOrEmpty(SelectedItem.DownloadLink) && !SelectedItem.IsUsed;

        private void ReferenceCmdExecute(object parameter)
        {
            var referenceType = AddReference(SelectedItem.DownloadLink, "FindOnline");
            if (referenceType == null)
            {
                return;
            }

            Status = "ExternalReference to " + referenceType.Path + " created";
            SelectedItem.IsUsed = true;
        }

        /// <summary>
        /// The reference is appended inside a transaction before the split dialog opens, so the
        /// dialog edits an existing reference. On cancel or invalid input, the transaction is ended
        /// and undone, which removes the reference, and null is returned. On success, the dialog's
        /// alias and path are written back.
        /// </summary>
        internal static ExternalReferenceType AddReference(string downloadLink, string title)
        {
            MainViewModel.BeginTransaction("Add External Reference");

            var file = new AMLFileMetaModel(downloadLink);
            // The initial alias comes from the parts of the download link, and the user can change
            // it in the dialog.
            string aliasName = file.AliasNameFromParts;
            // reference type
            var referenceType = MainViewModel.Instance.CAEXDocument.CAEXFile.ExternalReference.Append(("Alias", aliasName), ("Path", downloadLink));

            SplitDialogViewModel dialogViewModel = new SplitDialogViewModel(title)
            {
                Mode = "AML",
                Alias = aliasName,
                Path = downloadLink,
                ExternalReference = referenceType,
                PathIsReadOnly = true
            };
            SplitDialog dialog = new SplitDialog(dialogViewModel);
            dialog.ShowDialog();
            if (!dialogViewModel.IsValid || dialogViewModel.IsCanceled)
            {
                MainViewModel.EndTransaction();
                MainViewModel.Instance.UndoCommand.Execute(null);
                return null;
            }

            referenceType.Alias = dialogViewModel.Alias;
            referenceType.Path = dialogViewModel.Path;

            MainViewModel.EndTransaction();
            return referenceType;
        }

        /// <summary>
        /// Label texts for the comparison mode that was switched on most recently.
        /// </summary>
        private const string Matching = "Exact match", Comparing = "Required char count";
        private bool _charCompare;
        private Type _repositoryType;

        public string Label { get => _label; set => Set(ref _label, value); }
        private string _label;

        /// <summary>
        /// With no repository or an empty name, it returns before clearing ResultList, so earlier
        /// hits stay visible. The mode order is Levensthein, then FuzzyMatch, then CharCompare;
        /// with none set, it returns after clearing, leaving an empty list.
        /// </summary>
        private void Search()
        {
            Status = "";
            if (_classRepository == null)
            {
                if (_libType != null)
                {
                    Status = $"A catalog with registered {_libType} could not be found on {LibraryServerName}!";
                }
                return;
            }

            if (string.IsNullOrWhiteSpace(Name))
            {
                return;
            }

            ResultList.Clear();
            if (Levensthein)
            {
                _classRepository.StringComparisonAlgorithm = StringComparisonAlgorithmEnum.Levensthein;
            }
            else if (FuzzyMatch)
            {
                _classRepository.StringComparisonAlgorithm = StringComparisonAlgorithmEnum.PhoneticFuzzy;
            }
            else if (CharCompare)
            {
                _classRepository.StringComparisonAlgorithm = StringComparisonAlgorithmEnum.StringMatching;
            }
            else
            {
                return;
            }
            var items = _classRepository?.SearchSimilar(Name, Cost);
            foreach (ClassRepositoryItem item in items)
            {
                // Skips hits from another AML edition and hits the catalog marks as archived for
                // their library, version and edition.
                if (_edition != item.AMLEdition || _libraryCatalog?.IsArchived(item.LibraryName, item.LibraryVersion, item.AMLEdition) == true)
                    continue;

                var vm = new RepositoryItemViewModel(item);

                // Left empty when the catalog has no matching library, version or .aml link, which
                // disables preview, reference and derivation for that hit.
                vm.DownloadLink = DocumentPath(vm);
                ResultList.Add(vm);
            }
        }

        /// <summary>
        /// Enabled only for dialogs opened on an attribute family or attribute type library with a
        /// hit that has an ID.
        /// </summary>
        private bool SemanticReferenceCmdCanExecute(object parameter) => IsAttributeType && SelectedItem != null && !string.IsNullOrEmpty(SelectedItem.ID);

        private void SemanticReferenceCmdExecute(object parameter)
        {
            // Acts only when the selected object is an AttributeTypeType; for other selections the
            // command does nothing.
            if (_selectedCAEXObject is AttributeTypeType attributeType)
            {
                MainViewModel.BeginTransaction("Add Semantic Reference");
                // The semantic reference value is the hit's ID prefixed with "AMLID:".
                attributeType.New_RefSemantic("AMLID:" + SelectedItem.ID);
                Status = $"Semantic reference assigned to '{((AttributeTypeType)_selectedCAEXObject).Name}'";
                MainViewModel.EndTransaction();
            }
        }
    }
}
