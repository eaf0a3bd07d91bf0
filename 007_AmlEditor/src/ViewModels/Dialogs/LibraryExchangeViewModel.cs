/*
 * Lets the user replace or supplement libraries in the open CAEX document whose published
 * signatures are not verified, using public versions of the same libraries. On construction it
 * collects the unverified libraries from the main view model's library signature. For each one it
 * builds LibraryViewModel rows from the public versions with the same name, library type and CAEX
 * version, and a filtered collection view shows only the rows of the selected unverified library.
 * Rows marked as added or exchanged enable the OK command. That command groups them by resolvable
 * download link, then either redirects an external reference or downloads and imports the
 * libraries, and finally refreshes all library signatures.
 */
using Aml.Editor.MVVMBase;
using Aml.Editor.Util;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Resources.Catalogue;
using Aml.Engine.Resources.Files;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace Aml.Editor.ViewModels.Dialogs
{
    public class LibraryExchangeViewModel : DialogViewModel
    {
        /// <summary>
        /// One public version offered for one unverified library. It keeps its added and exchanged
        /// flags mutually exclusive and calls back into its owning dialog.
        /// </summary>
        public class LibraryViewModel : ViewModelBase
        {
            bool _isAdded;
            bool _isEnabled = true;
            bool _isExchanged;

            public string Description => ExchangeVersion.Description;

            public bool IsAdded
            {
                get => _isAdded;
                set
                {
                    Set(ref _isAdded, value);
                    // Adding and exchanging exclude each other, so choosing add clears exchange,
                    // which in turn re-enables the row.
                    if (IsAdded)
                        IsExchanged = false;
                }
            }

            public bool IsEnabled
            {
                // Rows for external libraries always report disabled, whatever the stored flag
                // holds.
                get => _isEnabled && !AMLUnverifiedLibrary.IsExternal;
                set => Set(ref _isEnabled, value);
            }

            public bool IsExchanged
            {
                get => _isExchanged;
                set
                {
                    Set(ref _isExchanged, value);
                    // A row stays disabled while it is exchanged; clearing the flag enables it
                    // again, and the setter returns before touching the other rows.
                    IsEnabled = !IsExchanged;
                    if (!IsExchanged)
                        return;
                    IsAdded = false;
                    // Clears IsExchanged on every other row of the same selected unverified
                    // library, so at most one alternative per library is exchanged at a time.
                    LibraryExchangeViewModel.ToggleExchange(this);
                }
            }

            /// <summary>
            /// Must be set before IsExchanged becomes true, because that setter calls
            /// ToggleExchange on it; PopulateVersionAlternatives sets it in the initializer.
            /// </summary>
            public LibraryExchangeViewModel LibraryExchangeViewModel { get; internal set; }
            internal AMLLibraryServerConfiguration.VerifiedLibrary AMLUnverifiedLibrary { get; set; }
            internal PublicLibraryCatalog.LibraryVersion ExchangeVersion { get; set; }
            public string Server { get; internal set; }
            public string Version => ExchangeVersion.Version;
        }

        readonly string _schemaVersion;
        string _description;
        string _information;
        bool _isSigned;
        AMLLibraryServerConfiguration.VerifiedLibrary _selecteUnverifiedLibrary;
        string _version;
        private static object _myLock = new object();

        public ObservableCollection<LibraryViewModel> AlternativeLibraries { get; } =
            new ObservableCollection<LibraryViewModel>();

        public LibraryExchangeViewModel()
        {
            // Without a signature or an open document the dialog stays empty, and
            // UnverifiedLibraries remains null.
            if(MainViewModel.Instance.LibrarySignature == null || MainViewModel.Instance.CAEXDocument == null)
            { return; }
            // Flattens the nested dictionaries of published documents into one list of libraries
            // whose Verified flag is false.
            UnverifiedLibraries = MainViewModel.Instance.LibrarySignature.PublishedDocuments.Values
                .SelectMany(v => v.Values).Where(l => !l.Verified).ToList();
            SelectedUnverifiedLibrary = UnverifiedLibraries?.FirstOrDefault();
            // With no unverified library, no filter is installed and no rows are built.
            if (SelectedUnverifiedLibrary == null)
                return;
            // The filter is installed before the rows are added, so only the selected library's
            // alternatives ever appear.
            AlternativeLibraryCollection.Filter = SelectAlternatives;
            _schemaVersion = SelectedUnverifiedLibrary.Version.CAEXVersion;
            PopulateVersionAlternatives();
        }

        /// <summary>
        /// GetDefaultView returns the same view for the same collection, so the filter set in the
        /// constructor and the Refresh in SelectedUnverifiedLibrary act on the view the UI binds
        /// to.
        /// </summary>
        public ListCollectionView AlternativeLibraryCollection =>
            (CollectionViewSource.GetDefaultView(AlternativeLibraries) as ListCollectionView)!;

        public string Description
        {
            get => _description;
            set => Set(ref _description, value);
        }

        public string Information
        {
            get => _information;
            set => Set(ref _information, value);
        }

        public bool IsSigned
        {
            get => _isSigned;
            set => Set(ref _isSigned, value);
        }
        
        public AMLLibraryServerConfiguration.VerifiedLibrary SelectedUnverifiedLibrary
        {
            get => _selecteUnverifiedLibrary;
            set
            {
                // Refreshes only when the selection really changed, which re-runs
                // SelectAlternatives for every row.
                if (Set(ref _selecteUnverifiedLibrary, value)) 
                    AlternativeLibraryCollection.Refresh();
            }
        }
        public List<AMLLibraryServerConfiguration.VerifiedLibrary> UnverifiedLibraries { get; set; }

        public string Version
        {
            get => _version;
            set => Set(ref _version, value);
        }

        protected override bool OkCommandCanExecute(object parameter)
        {
            // OK stays disabled until at least one alternative is marked as added or exchanged.
            return AlternativeLibraries.Any(a => a.IsExchanged || a.IsAdded);
        }

        protected override async void OkCommandExecute(object parameter)
        {
            // Rows that share a first resolvable download link form one group, so a package
            // containing several libraries is fetched once.
            var exchangeGroups =
                AlternativeLibraries.Where(l => l.IsAdded || l.IsExchanged)
                    .GroupBy(l => GetDownloadLink(l.ExchangeVersion))
                    .ToList();

            AMLDownloader? downloader = null;
            foreach (var exchange in exchangeGroups)
            {
                var exchangeVersions = exchange.Where(d => d.IsAdded || d.IsExchanged).ToList();
                List<CAEXDocument> libraries;
                // Versions without a resolvable link get a null key and are skipped entirely.
                if (exchange.Key == null)
                    continue;
                // If any row in the group belongs to an external library, the group only redirects
                // the external reference and nothing is imported.
                var external = exchangeVersions.FirstOrDefault(v => v.AMLUnverifiedLibrary.IsExternal);
                if (external != null)
                {
                    ChangeExternal(exchange.Key, external);
                    continue;
                }

                // Links ending in .zip go through one AMLDownloader, created on first use and
                // reused for later groups. Any other link is resolved as a single external
                // document.
                if (exchange.Key.EndsWith(".zip"))
                {
                    if (downloader == null)
                        downloader = new AMLDownloader();
                    libraries = await downloader.DownloadAml(exchange.Key);
                }
                else
                {
                    var referenceResolverService = MainViewModel.ReferenceResolverService;
                    var document = await referenceResolverService.ResolveExternalDocumentAsync(exchange.Key);
                    libraries = new List<CAEXDocument>(1) { document.Document };
                }

                // Iterates over a snapshot, because lib.Remove below changes CAEXFile during the
                // loop.
                foreach (var lib in MainViewModel.Instance.CAEXDocument.CAEXFile.ToList())
                {
                    // Matches a library of the open document by the name and current version of
                    // the unverified library, then searches the downloads for a library of that
                    // name carrying the chosen exchange version.
                    var exchangedLibrary =
                        exchangeVersions.FirstOrDefault(e =>
                            e.AMLUnverifiedLibrary.LibraryName == lib.Name && e.AMLUnverifiedLibrary.Version.Version == lib.Version);
                    if (exchangedLibrary != null)
                    {
                        var downloaded = libraries.FirstOrDefault(d => d.CAEXFile.Any(l =>
                            l.Name == lib.Name && l.Version == exchangedLibrary.Version));
                        if (downloaded != null)
                        {
                            var lib1 = downloaded.FindByPath(lib.Name, true);
                            if (lib1 != null)
                                Import(MainViewModel.Instance.CAEXDocument.CAEXFile, lib1);

                            // Only an exchange removes the old library; an add leaves the old and
                            // the new version side by side in the document.
                            if (exchangedLibrary.IsExchanged)
                                lib.Remove();
                        }
                    }
                }
            }

            // Signatures are rebuilt after the imports so that verification state reflects the new
            // libraries before the dialog closes.
            await MainViewModel.Instance.UpdateAllLibrarySignaturesAsync();
            base.OkCommandExecute(parameter);
        }

        /// <summary>
        /// Finds the first external reference of the open document whose path equals any download
        /// link of the unverified version. It hands that reference to the main view model with the
        /// new URL and an alias, then updates the reference list; later matches are ignored.
        /// </summary>
        void ChangeExternal(string documentUrl, LibraryViewModel externalExchange)
        {
            bool IsDownloadLink(ExternalReferenceType external)
            {
                return externalExchange.AMLUnverifiedLibrary.Version.AllDownloadLinks.Any(f =>
                    external.PathAreEqual(f.DownloadLink));
            }

            foreach (var r in MainViewModel.Instance.CAEXDocument.CAEXFile.ExternalReference)
            {
                if (IsDownloadLink(r))
                {
                    var alias = r.Alias;
                    // A reference that already points to the new URL keeps its alias; otherwise
                    // the alias is derived from the new URL.
                    if (!r.PathAreEqual(documentUrl))
                    {
                        var model = new AMLFileMetaModel(documentUrl);
                        alias = model.AliasNameFromParts;
                    }

                    MainViewModel.Instance.UnloadExternalView(r, documentUrl, alias);
                    MainViewModel.Instance.UpdateExternalReferenceList(r, true);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the first download link the reference resolver can resolve. Failing that, it
        /// recurses into Revision and walks the revision chain until a link is found or the
        /// revision is null.
        /// </summary>
        string? GetDownloadLink(ISignedLibraryVersion? libraryVersion)
        {
            if (libraryVersion == null)
                return null;
            foreach (var link in libraryVersion.DownloadLinks)
            {
                if (MainViewModel.ReferenceResolverService.CanResolve(link))
                    return link;
            }
            return GetDownloadLink(libraryVersion.Revision);
        }

        static object MyLock => _myLock;

        /// <summary>
        /// Dispatches on the library type; any other CAEX object yields null and nothing is
        /// imported.
        /// </summary>
        CAEXObject? Import(CAEXFileType cAEXFile, CAEXObject caexObject)
        {
            return caexObject switch
            {
                InstanceHierarchyType item => cAEXFile.ImportInstanceHierarchy(item),
                InterfaceClassLibType item => cAEXFile.ImportInterfaceClassLib(item),
                RoleClassLibType item => cAEXFile.ImportRoleClassLib(item),
                SystemUnitClassLibType item => cAEXFile.ImportSystemUnitClassLib(item),
                AttributeTypeLibType item => cAEXFile.ImportAttributeTypeLib(item),
                _ => null
            };
        }

        /// <summary>
        /// Builds one row per public version returned for each unverified library, queried by
        /// library name, library type and CAEX version. Each row holds the unverified library
        /// object that SelectAlternatives and ToggleExchange compare with ==.
        /// </summary>
        void PopulateVersionAlternatives()
        {
            AlternativeLibraries.Clear();
            foreach (var unverifiedLibrary in UnverifiedLibraries)
            {
                var alternativeLibraries = AMLLibraryServerConfiguration.AllPublicLibraryVersions(unverifiedLibrary.LibraryName,
                    unverifiedLibrary.LibType, unverifiedLibrary.Version.CAEXVersion);
                foreach (var library in alternativeLibraries)
                {
                    AlternativeLibraries.Add(new LibraryViewModel
                    {
                        AMLUnverifiedLibrary = unverifiedLibrary,
                        ExchangeVersion = library.Version,
                        Server = library.Server,
                        LibraryExchangeViewModel = this
                    });
                }
            }
        }

        private bool SelectAlternatives(object obj)
        {
            return obj is LibraryViewModel library && library.AMLUnverifiedLibrary == SelectedUnverifiedLibrary;
        }

        void ToggleExchange(LibraryViewModel libraryViewModel)
        {
            foreach (var alternative in AlternativeLibraries)
            {
                if (alternative.AMLUnverifiedLibrary == SelectedUnverifiedLibrary && alternative != libraryViewModel)
                    alternative.IsExchanged = false;
            }
        }
    }
}
