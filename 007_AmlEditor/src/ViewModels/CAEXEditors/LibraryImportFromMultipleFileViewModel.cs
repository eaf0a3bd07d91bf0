/*
 * Collects AutomationML libraries from several sources into one selection list for a dialog, then
 * imports the chosen ones into a target document when OK is pressed. One constructor loads local
 * file paths; the other lists external sources by name and download link, and checking one
 * downloads an .aml or .zip file and adds the libraries it holds. Each loaded source becomes a
 * LibraryImportFromFileViewModel kept in FileImports, and its libraries are merged into
 * ImportedLibraries. Libraries that share a name are flagged IsDouble and watched for selection
 * changes. Toggling Merge on a library loads or drops the files it references. On OK, imports with
 * no dependencies run first, then the rest in dependency order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.PlugInManager.Web;
using Aml.Editor.ViewModels.EditorViewModels;
using Aml.Engine.CAEX;

namespace Aml.Editor.ViewModels.CAEXEditors
{
    public sealed class LibraryImportFromMultipleFileViewModel : DialogViewModel
    {
        #region Fields and Properties

        private string _importDirectory;

        private CAEXCollectionSelectionViewModel<CAEXObjectSelectionViewModel> _importedLibraries;
        private CAEXObjectSelectionViewModel _selectedLibrary;
        /// <summary>
        /// Every import is built against this document, including the ones created later by the
        /// download callbacks.
        /// </summary>
        internal readonly CAEXDocument TargetDocument;
        /// <summary>
        /// AddImport checks HasItems on the combined ImportedLibraries, not on the new source. Once
        /// any library has arrived, every later source that loads is kept here.
        /// </summary>
        public readonly List<LibraryImportFromFileViewModel> FileImports = new List<LibraryImportFromFileViewModel>();

        public static string AutomationMLDownloadPage => StartPageViewModel.QuaviFenDownloadPage;


        /// <summary>
        /// Assigned only by the external-sources constructor, so it stays null when the dialog is
        /// built from file paths.
        /// </summary>
        public CAEXCollectionSelectionViewModel<CAEXObjectSelectionViewModel> ExternalAutomationMLSources { get; }

        public string ImportDirectory
        {
            get => _importDirectory;
            set
            {
                Set(ref _importDirectory, value);
                // UseFileImport is computed from ImportDirectory, so bound views need this extra
                // notification to refresh it.
                RaisePropertyChanged("UseFileImport");
            }
        }

        public LibraryImportFromFileViewModel.ImportedCategoriesEnum ImportedCategories
        {
            get
            {
                // ORs together the flags of every import, starting from Nothing. One import
                // reporting A and another reporting B give A|B, and an empty FileImports gives
                // Nothing.
                return FileImports.Aggregate(LibraryImportFromFileViewModel.ImportedCategoriesEnum.Nothing,
                    (current, import) => current | import.ImportedCategories);
            }
        }

        public CAEXCollectionSelectionViewModel<CAEXObjectSelectionViewModel> ImportedLibraries
        {
            get => _importedLibraries;
            set => Set(ref _importedLibraries, value);
        }

        /// <summary>
        /// True only when the external-sources constructor is used.
        /// </summary>
        public bool ImportFromAML { get; }

        public bool UseFileImport => !string.IsNullOrEmpty(this.ImportDirectory);

        #endregion

        #region Constructor

        public LibraryImportFromMultipleFileViewModel(CAEXDocument targetDocument,
            IEnumerable<(string, string)> filenames)
        {
            this.HasOkButton = true;
            this.HasCancelButton = true;
            this.HasCloseButton = false;

            this.ImportedLibraries = new CAEXCollectionSelectionViewModel<CAEXObjectSelectionViewModel>();

            TargetDocument = targetDocument;
            this.ImportFromAML = false;

            // The second tuple element is ignored. Each path that loads overwrites
            // ImportDirectory, so the last one that loads decides it, and the process-wide current
            // directory is moved there as well.
            foreach ((string path, string _) in filenames)
            {
                if (this.AddImport(targetDocument, path))
                {
                    this.ImportDirectory = Path.GetDirectoryName(path);
                    if (this.ImportDirectory != null) Directory.SetCurrentDirectory(this.ImportDirectory);
                }
            }

            this.ImportedLibraries.CaexCollection.SortDescriptions.Add(new SortDescription("Name",
                ListSortDirection.Ascending));

            // Grouping runs once, after every file has been added. Two files that each hold a
            // library named X put both entries in one group, so both are flagged and subscribed,
            // and SelectedPropertyChanged then keeps their flags in step with selection.
            foreach (IGrouping<string, CAEXObjectSelectionViewModel> group in
                this.ImportedLibraries.CAEXObjectCollection.GroupBy(lib => lib.Name))
            {
                if (group.Count() <= 1) continue;

                foreach (CAEXObjectSelectionViewModel caex in group)
                {
                    caex.IsDouble = true;
                    PropertyChangedEventManager.AddHandler(caex, this.SelectedPropertyChanged, "IsSelected");
                }
            }

            // Set already notified when the collection was created, but items were added since
            // then, so the view is told again.
            this.RaisePropertyChanged("ImportedLibraries");
        }

        /// <summary>
        /// Each key is the display name, Item1 is the download link and Item2 is the category. A
        /// non-null category argument replaces the category of every entry.
        /// </summary>
        public LibraryImportFromMultipleFileViewModel(CAEXDocument targetDocument, Dictionary<string, (string, string)> externalSources, string category = null)
        {
            this.HasOkButton = true;
            this.HasCancelButton = true;
            this.HasCloseButton = false;

            this.ImportedLibraries = new CAEXCollectionSelectionViewModel<CAEXObjectSelectionViewModel>();
            this.ExternalAutomationMLSources = new CAEXCollectionSelectionViewModel<CAEXObjectSelectionViewModel>();

            this.ImportFromAML = true;
            this.ExternalAutomationMLSources.ImportFromAML = true;

            TargetDocument = targetDocument;
            foreach (string key in externalSources.Keys)
            {
                AddExternalSource(key, externalSources[key].Item1, category ?? externalSources[key].Item2);
            }

            this.ExternalAutomationMLSources.CaexCollection.SortDescriptions.Add(new SortDescription("Name",
                ListSortDirection.Ascending));

            this.ImportedLibraries.CaexCollection.SortDescriptions.Add(new SortDescription("Name",
                ListSortDirection.Ascending));

            this.RaisePropertyChanged("ImportedLibraries");
            this.RaisePropertyChanged("ExternalAutomationMLSources");
        }

        #endregion Constructor

        #region Methods

        private void AddExternalSource(string filename, string downloadLink, string category = null)
        {
            // A category that is derived and gets no match keeps 100, which becomes the prefix
            // "101. unknown type". A given category that is missing from LibTypes gets -1 from
            // IndexOf and no prefix.
            int typeIndex = 100;
            if (string.IsNullOrEmpty(category))
            {
                category = "unknown type";
                // An entry matches when the file name starts with Item1, or contains any
                // space-separated word of Item2, ignoring case. The first match wins.
                var libType = MainViewModel.Instance.LibTypes.FirstOrDefault(l =>
                    filename.StartsWith(l.Item1) ||
                    l.Item2.Split(' ').Any(i => filename.ToLower().Contains(i.ToLower())));
                if (libType.Item1 != null || libType.Item2 != null)
                {
                    category = libType.Item2;
                    typeIndex = MainViewModel.Instance.LibTypes.IndexOf(libType);
                }
            }
            else
            {
                var libType = MainViewModel.Instance.LibTypes.FirstOrDefault(l => l.Item2 == category);
                typeIndex = MainViewModel.Instance.LibTypes.IndexOf(libType);
            }
            if (typeIndex >= 0)
            {
                // The position in LibTypes becomes a one-based prefix. Index 2 with category X
                // gives "3. X".
                category = $"{typeIndex + 1}. {category}";
            }

            var selectedLibrary = new CAEXObjectSelectionViewModel()
            {
                Category = category,
                Name = filename,
                SourceFileName = downloadLink,
            };

            // Checking or unchecking this entry starts a download or a removal through
            // ExternalSourceSelectionChanged.
            PropertyChangedEventManager.AddHandler(selectedLibrary, this.ExternalSourceSelectionChanged,
                "IsSelected");

            this.ExternalAutomationMLSources.CAEXObjectCollection.Add(selectedLibrary);
        }

        /// <summary>
        /// Returns false only when no source document could be loaded. A file that loads but holds
        /// no libraries still returns true.
        /// </summary>
        private bool AddImport(CAEXDocument targetDocument, string filename)
        {
            LibraryImportFromFileViewModel vm = new LibraryImportFromFileViewModel(targetDocument, filename);
            if (vm.SourceDocument == null) return false;

            foreach (CAEXObjectSelectionViewModel caex in vm.ImportedLibraries.CAEXObjectCollection)
            {
                this.ImportedLibraries.AddCaexItem(caex);
                PropertyChangedEventManager.AddHandler(caex, this.MergePropertyChanged, "Merge");
                // Libraries already present in the target start unchecked, and new ones start
                // checked.
                caex.IsSelected = !caex.IsExisting;
            }

            if (this.ImportedLibraries.HasItems) this.FileImports.Add(vm);
            return true;
        }

        /// <summary>
        /// Returns null if anything throws while loading. Callers use a non-null result to set
        /// OriginalFile, and RemoveImport(CAEXObjectSelectionViewModel) later matches on
        /// OriginalFile.
        /// </summary>
        private LibraryImportFromFileViewModel AddImport(CAEXDocument targetDocument, Stream contentStream)
        {
            try
            {
                LibraryImportFromFileViewModel vm = new LibraryImportFromFileViewModel(targetDocument, contentStream);

                foreach (CAEXObjectSelectionViewModel caex in vm.ImportedLibraries.CAEXObjectCollection)
                {
                    this.ImportedLibraries.AddCaexItem(caex);
                    PropertyChangedEventManager.AddHandler(caex, this.MergePropertyChanged, "Merge");
                    caex.IsSelected = !caex.IsExisting;
                }

                if (this.ImportedLibraries.HasItems) this.FileImports.Add(vm);
            
                return vm;
            }
            catch{}

            return null;
        }


        /// <summary>
        /// The sender is stored in _selectedLibrary, which the download callbacks read later for
        /// OriginalFile and for the error message. The suffix test is case-sensitive, so a link
        /// ending in neither .zip nor .aml does nothing.
        /// </summary>
        private async void ExternalSourceSelectionChanged(object sender, PropertyChangedEventArgs e)
        {
            this._selectedLibrary = sender as CAEXObjectSelectionViewModel;
            if (this._selectedLibrary == null)
            {
                return;
            }

            if (!this._selectedLibrary.IsSelected)
            {
                // Unchecking drops every import that came from this link, for example all .aml
                // entries of one zip.
                this.RemoveImport(_selectedLibrary);
                return;
            }

            if (_selectedLibrary.SourceFileName.EndsWith(".zip"))
            {
                await WebAccess.DownloadStream(_selectedLibrary.SourceFileName, LoadZipContent,
                    () =>
                    {
                        StartPageViewModel.AccessToLinkedDataNotPossible(this._selectedLibrary.SourceFileName);
                    });
            }
            else if (_selectedLibrary.SourceFileName.EndsWith(".aml"))
            {
                await WebAccess.DownloadStream(_selectedLibrary.SourceFileName, LoadAMLFile,
                    () =>
                    {
                        StartPageViewModel.AccessToLinkedDataNotPossible(this._selectedLibrary.SourceFileName);
                    });
            }
        }

        private void LoadAMLFile(Stream stream)
        {
            // The work runs on the view's dispatcher thread because it changes collections that
            // the view displays.
            MainViewModel.Instance.View.Dispatcher.Invoke(() =>
            {
                var vm = AddImport(TargetDocument, stream);
                if (vm == null)
                {
                    return;
                }

                vm.OriginalFile = _selectedLibrary.SourceFileName;

                // Duplicates are recomputed across all libraries after each download. Only entries
                // not yet flagged get a handler, so an entry that is already flagged is not
                // subscribed a second time.
                foreach (var group in
                    this.ImportedLibraries.CAEXObjectCollection.GroupBy(lib => lib.Name))
                    if (group.Count() > 1)
                        foreach (var caek in group)
                            if (!caek.IsDouble)
                            {
                                caek.IsDouble = true;
                                PropertyChangedEventManager.AddHandler(caek, this.SelectedPropertyChanged, "IsSelected");
                            }
            });
        }

        private void LoadZipContent(Stream stream)
        {
            MainViewModel.Instance.View.Dispatcher.Invoke(() =>
            {
                // leaveOpen is true, so disposing the archive leaves the downloaded stream open.
                using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read, true))
                {
                    // Only entries whose name ends in .aml are read. An entry whose name contains
                    // characters invalid in a file name is skipped.
                    foreach (ZipArchiveEntry entry in archive.Entries.Where(entry => entry.Name.EndsWith(".aml")))
                    {
                        string filename = Path.GetFileName(entry.FullName);
                        if (filename.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                        {
                            // Each entry is copied to memory because an entry stream may not
                            // support seeking. The copy is rewound to its start before it is
                            // handed on.
                            MemoryStream exStream = new MemoryStream();
                            var contentStream = entry.Open();
                            contentStream.CopyTo(exStream);
                            exStream.Position = 0;
                            var vm = AddImport(TargetDocument, exStream);
                            if (vm == null)
                            {
                                // A failed entry is skipped, and the remaining entries are still
                                // processed.
                                continue;
                            }

                            vm.OriginalFile = _selectedLibrary.SourceFileName;

                            foreach (var group in this.ImportedLibraries.CAEXObjectCollection.GroupBy(lib =>
                                         lib.Name))
                                if (group.Count() > 1)
                                    foreach (var caek in group)
                                        if (!caek.IsDouble)
                                        {
                                            caek.IsDouble = true;
                                            PropertyChangedEventManager.AddHandler(caek, this.SelectedPropertyChanged, "IsSelected");
                                        }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// For each dependency of the toggled library: turning Merge on loads the referenced file
        /// by path unless an import with that SourceFilePath already exists, and turning it off
        /// removes that import.
        /// </summary>
        private void MergePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = sender as CAEXObjectSelectionViewModel;
            if (vm == null || e.PropertyName != "Merge")
            {
                return;
            }

            // Reference is compared with SourceFilePath and also passed as a path to the file
            // overload of AddImport.
            foreach (ExternalReferenceImportModel externalReference in ((CAEXObjectSelectionViewModel)sender).Dependencies)
            {
                var dependendFile = this.FileImports.FirstOrDefault(f => f.SourceFilePath == externalReference.Reference);

                if (vm.Merge)
                {
                    if (dependendFile == null && this.AddImport(TargetDocument, externalReference.Reference))
                        this.RaisePropertyChanged("ImportedLibraries");
                }
                else
                {
                    this.RemoveImport(externalReference.Reference);
                    this.RaisePropertyChanged("ImportedLibraries");
                }
            }
        }

        /// <summary>
        /// Both lists are copied with ToList before they are changed, because removing items while
        /// a lazy query enumerates them would break the enumeration.
        /// </summary>
        private void RemoveImport(CAEXObjectSelectionViewModel selectedFile)
        {
            foreach (LibraryImportFromFileViewModel import in
                this.FileImports.Where(f => f.OriginalFile == selectedFile.SourceFileName).ToList())
            {
                this.FileImports.Remove(import);
                foreach (CAEXObjectSelectionViewModel lib in
                    this.ImportedLibraries.CAEXObjectCollection.Where(l =>
                        import.ImportedLibraries.CAEXObjectCollection.Contains(l)).ToList())
                    this.ImportedLibraries.CAEXObjectCollection.Remove(lib);
            }
        }

        /// <summary>
        /// Only the first import with a matching SourceFilePath is removed. Its Merge handlers are
        /// detached so the removed libraries no longer trigger loads.
        /// </summary>
        private void RemoveImport(string filename)
        {
            var import = this.FileImports.FirstOrDefault(i => i.SourceFilePath == filename);

            if (import == null) return;

            foreach (CAEXObjectSelectionViewModel lib in import.ImportedLibraries.CAEXObjectCollection)
            {
                this.ImportedLibraries.CAEXObjectCollection.Remove(lib);
                PropertyChangedEventManager.RemoveHandler(lib, this.MergePropertyChanged, "Merge");
            }

            this.FileImports.Remove(import);
        }

        /// <summary>
        /// Recomputes IsDouble for every group of same-named libraries. With three libraries named
        /// X and two of them checked, those two are flagged. With exactly one checked, none are
        /// flagged. With none checked, all flags follow IsSelected and are false.
        /// </summary>
        private void SelectedPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsSelected")
            {
                return;
            }

            foreach (IGrouping<string, CAEXObjectSelectionViewModel> group in
                this.ImportedLibraries.CAEXObjectCollection.GroupBy(l => l.Name))
            {
                if (group.Count() <= 1) continue;

                if (group.Count(l => l.IsSelected) == 1)
                {
                    foreach (CAEXObjectSelectionViewModel caex in group)
                    {
                        caex.IsDouble = false;
                    }
                }
                else
                {
                    foreach (CAEXObjectSelectionViewModel caex in group)
                    {
                        caex.IsDouble = caex.IsSelected;
                    }
                }
            }
        }

        #endregion

        #region Commands

        protected override async void OkCommandExecute(object parameter)
        {
            // Both queries are lazy and are evaluated when their loops below run.
            IEnumerable<LibraryImportFromFileViewModel> importsWithoutDependencies = this.FileImports.Where(import =>
                import.ImportedLibraries.CAEXObjectCollection.All(c => !c.HasDependencies));
            IOrderedEnumerable<LibraryImportFromFileViewModel> importsWithDependencies = this.FileImports
                .Where(import => import.ImportedLibraries.CAEXObjectCollection.Any(c => c.HasDependencies))
                .OrderBy(import => import, new ImportFileComparer());

            // Imports whose libraries have no dependencies go first, so the files that later
            // imports reference are already in the target when those imports run.
            foreach (LibraryImportFromFileViewModel import in importsWithoutDependencies) import.ImportLibraries();

            foreach (LibraryImportFromFileViewModel import in importsWithDependencies) import.ImportLibraries();

            // The base command runs after all imports, and the library signatures are refreshed
            // only after that.
            base.OkCommandExecute(parameter);

            await MainViewModel.Instance.UpdateLibrarySignaturesAsync(null, false);
        }

        /// <summary>
        /// Orders two imports by direct reference only. If a library in x depends on y's file path,
        /// x sorts after y (1). If y depends on x, x sorts first (-1). Otherwise they compare equal
        /// (0).
        /// </summary>
        private class ImportFileComparer : IComparer<LibraryImportFromFileViewModel>
        {
            public int Compare(LibraryImportFromFileViewModel x, LibraryImportFromFileViewModel y)
            {
                string xFilePath = x?.SourceFilePath;
                string yFilePath = y?.SourceFilePath;

                if (x != null && x.ImportedLibraries.CAEXObjectCollection.Any(l =>
                        l.Dependencies.Any(d =>
                            d.Reference == yFilePath)))
                {
                    return 1;
                }

                if (y != null && y.ImportedLibraries.CAEXObjectCollection.Any(l =>
                        l.Dependencies.Any(d =>
                            d.Reference == xFilePath)))
                {
                    return -1;
                }

                return 0;
            }
        }
        #endregion
    }
}
