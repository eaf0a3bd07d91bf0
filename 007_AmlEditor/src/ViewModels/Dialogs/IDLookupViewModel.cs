/*
 * Looks up an attribute type by its class ID on a library server chosen in the dialog and loads
 * the library document that defines it. Once a server is selected, FindOnlineAsync loads the
 * server's attribute type repository and public library catalog, takes the first repository item
 * with that ID and passes it to SetItem. SetItem turns the item into a download URL through
 * DocumentPath, resolves that document with the editor's reference resolver and finds the type by
 * its CAEX path, exposing both the item and the type through bound properties. The resolved
 * document stays in _document until the dialog closes, when it is unloaded. GetItem follows the
 * same path for any repository kind but leaves the properties untouched.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Resources.Catalogue;
using Aml.Engine.Services.LibraryService;

namespace Aml.Editor.ViewModels.Dialogs
{
    public class IDLookupViewModel : ServerDialogViewModel
    {
        private ClassRepository _classRepository;
        private PublicLibraryCatalog _libraryCatalog;
        private string _classID;
        private CAEXDocument _document;
        private AttributeFamilyType _attributeType;
        private RepositoryItemViewModel _attributeTypeItem;

        public IDLookupViewModel(string classID)
        {
            _classID = classID;
            Title = "Attribute Type, identified by " + _classID;
        }

        public async Task FindOnlineAsync()
        {
            // Both loads run before either error is checked, and the fields are assigned whatever
            // came back. Each error member of the tuples is null on success.
            var (repo, versionErrorResult) = await SelectedServer.LoadClassRepositoryAsync(typeof(AttributeTypeLibType));
            var (lib, libraryCatalogErrorResult) = await SelectedServer.LoadLibraryCatalogAsync();

            _classRepository = repo;
            _libraryCatalog = lib;

            // The repository error is checked first, so when it fails the catalog error is never
            // shown.
            if (versionErrorResult != null)
            {
                AMLLibraryServerViewModel.ShowNoConnectionMessage(
                    versionErrorResult, true);
                return;
            }

            if (libraryCatalogErrorResult != null)
            {
                AMLLibraryServerViewModel.ShowNoConnectionMessage(
                    libraryCatalogErrorResult, true);
                return;
            }

            // Several repository items can share an ID; only the first is used. When there is no
            // match, both properties are cleared and the dialog shows nothing.
            var result = _classRepository.RepositoryItemsFromID(_classID).FirstOrDefault();
            if (result != null)
            {
                SetItem(_classRepository, _libraryCatalog, result);

            }
            else
            {
                AttributeType = null;
                AttributeTypeItem = null;
            }
        }

        /// <summary>
        /// The repository and catalog are stored first because DocumentPath reads _libraryCatalog.
        /// Returns the found type, or null when item is null, when the document cannot be loaded,
        /// or when the object at the path is not an AttributeFamilyType.
        /// </summary>
        internal CAEXObject SetItem(ClassRepository classRepository, PublicLibraryCatalog libraryCatalog, ClassRepositoryItem item)
        {
            _classRepository = classRepository;
            _libraryCatalog = libraryCatalog;

            if (item != null)
            {
                // The item view model is set before loading because its library name and version
                // feed DocumentPath. It stays set even if loading then fails.
                AttributeTypeItem = new RepositoryItemViewModel(item);
                var path = DocumentPath(AttributeTypeItem, ClassRepositoryEnum.AttributeTypes);
                // If no resolver service exists, the null-conditional chain yields null and the
                // same error box appears as for a failed load.
                _document = MainViewModel.ReferenceResolverService?.ResolveExternalDocument(path, true).Item1;
                if (_document == null)
                {
                    MessageBox.Show("Library " + item.LibraryName + " could not be loaded.",
                                    "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                    return null;
                }

                AttributeType = _document.FindByPath(item.CaexPath, true) as AttributeFamilyType;

                return AttributeType;
            }

            return null;
        }

        /// <summary>
        /// Works like SetItem for any repository type. The catalog section follows
        /// classRepository.RepositoryType, and the found object is returned as it is, without
        /// updating AttributeType or AttributeTypeItem.
        /// </summary>
        internal CAEXObject GetItem(ClassRepository classRepository, PublicLibraryCatalog libraryCatalog, ClassRepositoryItem item)
        {
            _classRepository = classRepository;
            _libraryCatalog = libraryCatalog;

            if (item != null)
            {
                var selectedItem = new RepositoryItemViewModel(item);
                var path = DocumentPath(selectedItem, classRepository.RepositoryType);

                _document = MainViewModel.ReferenceResolverService?.ResolveExternalDocument(path, true).Item1;
                if (_document == null)
                {
                    MessageBox.Show("Library " + item.LibraryName + " could not be loaded.",
                                    "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                    return null;
                }

                return _document.FindByPath(item.CaexPath, true);
            }

            return null;
        }

        protected override void ConnectionTestedEventHandler(object sender, System.EventArgs e)
        {
            base.ConnectionTestedEventHandler(sender, e);

            // When a connection test ends disconnected, any result still shown from the previous
            // server is cleared.
            if (!IsConnected)
            {
                try
                {
                    AttributeType = null;
                    AttributeTypeItem = null;
                }
                catch
                {
                }
            }
        }

        protected override async void ServerSelectionDone()
        {
            base.ServerSelectionDone();

            // The lookup runs only when a server was picked and the ID is not blank; otherwise the
            // dialog stays empty.
            if (SelectedServer != null && !string.IsNullOrWhiteSpace(_classID))
            {
                await FindOnlineAsync();
            }
        }

        protected override void CloseCommandExecute(object parameter)
        {
            base.CloseCommandExecute(parameter);

            // Only the most recently resolved document is held in _document, because each SetItem
            // or GetItem call replaces it, so only that one is unloaded here.
            _document?.Unload();
        }

        public AttributeFamilyType AttributeType
        {
            get
            {
                return _attributeType;
            }

            set
            {
                Set(ref _attributeType, value);
            }
        }

        public RepositoryItemViewModel AttributeTypeItem
        {
            get
            {
                return _attributeTypeItem;
            }

            set
            {
                Set(ref _attributeTypeItem, value);
            }
        }

        /// <summary>
        /// Maps an item to the URL of its library file. The repository type picks the catalog
        /// section, the item's library name picks the library, and the item's version together with
        /// the schema version of the open editor document picks the version entry. Any lookup that
        /// finds nothing, or a repository type with no case, yields an empty string.
        /// </summary>
        internal string DocumentPath(RepositoryItemViewModel selectedItem, ClassRepositoryEnum repositoryType)
        {
            PublicLibraryCatalog.LibraryType libraryType = null;
            switch (repositoryType)
            {
                case ClassRepositoryEnum.AttributeTypes:
                    libraryType = _libraryCatalog["AttributeTypeLib"];
                    break;
                case ClassRepositoryEnum.SystemUnits:
                    libraryType = _libraryCatalog["SystemUnitClassLib"];
                    break;
                case ClassRepositoryEnum.Roles:
                    libraryType = _libraryCatalog["RoleClassLib"];
                    break;
                case ClassRepositoryEnum.Interfaces:
                    libraryType = _libraryCatalog["InterfaceClassLib"];
                    break;
            }

            if (libraryType == null)
            {
                return string.Empty;
            }

            var library = libraryType[selectedItem.LibraryName];
            if (library == null)
            {
                return string.Empty;
            }

            var version = library[selectedItem.LibraryVersion, MainViewModel.Instance.CAEXDocument.SchemaVersionString];
            if (version == null)
            {
                return string.Empty;
            }

            // Of the version's download links, only the first whose URL ends in ".aml" is used.
            // For links "lib.zip" then "lib.aml", the result is "lib.aml".
            var url = version.AllDownloadLinks.Where(l => l.Item1.EndsWith(".aml")).Select(l => l.Item1).FirstOrDefault();

            return url ?? string.Empty;
        }
    }
}
