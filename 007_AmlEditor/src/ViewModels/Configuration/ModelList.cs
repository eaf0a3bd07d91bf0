/*
 * Defines the data contracts for a downloadable catalog of AutomationML example models, plus the
 * logic that opens a model in the editor. After deserialization, ModelCatalog.InitParts links each
 * part to its Model, gives it a group id and preselects one editable AML file and all libraries. A
 * Model groups its AML parts by CAEX version, and SelectedCAEXVersion decides which document and
 * parts are used. Edit either downloads a single document directly or downloads a zip that is
 * extracted into the temp folder. That zip content is then opened as a document or merged as
 * libraries into a new CAEX document. Downloads run on a worker task through
 * WebAccess.DownloadStream, with a failure callback into StartPageViewModel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Aml.Editor.PlugInManager.Web;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.EditorViewModels;
using Aml.Engine.CAEX;

namespace Aml.Editor.ViewModels.Configuration
{
    /// <summary>
    /// With IsRequired set, DataContractSerializer rejects input that lacks the ModelCategories
    /// member.
    /// </summary>
    [DataContract]
    public class ModelCategoriesCatalog
    {
        [DataMember(IsRequired = true)]
        public List<ModelCategory> ModelCategories { get; set; }
    }

    [DataContract]
    public class ModelCategory
    {
        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Description { get; set; }
    }

    /// <summary>
    /// Location and the base PublishDate used below are inherited from Localizable.
    /// </summary>
    [DataContract]
    public class Model : Localizable, INotifyPropertyChanged
    {
        private VersionedPart _selectedCAEXVersion;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called after InitParts changes part selection, so views bound to HasParts refresh.
        /// </summary>
        internal void RefreshProperties()
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.HasParts)));
        }

        [DataMember(IsRequired = true)]
        public string Category { get; set; }

        [DataMember(IsRequired = true)]
        public string Description { get; set; }

        /// <summary>
        /// Prefers the document of the selected CAEX version and falls back to the first document
        /// part. Example: a model has only a CAEX 3.0 document while 2.15 is selected, so
        /// AnyDocument is returned.
        /// </summary>
        public ModelPart Document => this.SelectedCAEXVersion != null ? this.VersionDocument ?? this.AnyDocument : this.AnyDocument;

        public ModelPart VersionDocument => this.Parts?
            .FirstOrDefault(p => p.IsDocument && p.CAEXVersion == this.SelectedCAEXVersion.CAEXVersion);

        public ModelPart AnyDocument => this.Parts?.FirstOrDefault(p => p.IsDocument);

        /// <summary>
        /// Does nothing if Parts is null; callers run this right after catalog load, and each model's
        /// parts share that model's group id.
        /// </summary>
        internal void InitParts(int groupId)
        {
            foreach (var part in this.Parts ?? Enumerable.Empty<ModelPart>())
            {
                part.Model = this;
                part.GroupID = groupId;
            }
        }

        public bool HasDocument => this.Document != null && this.Parts?.Any(p => p.IsDocument) == true;
        public bool HasParts => this.Parts?.Any(p => p.IsAML) == true;

        [DataMember(IsRequired = true)]
        public string Name { get; set; }

        [DataMember(IsRequired = true)]
        public List<ModelPart> Parts { get; set; }

        /// <summary>
        /// Only AML parts are used. Groups are ordered by the newest PublishDate inside each group,
        /// descending, so the version with the most recent part comes first. The list is rebuilt on
        /// every access.
        /// </summary>
        public List<VersionedPart> PartVersions => this.Parts?.Where(p => p.IsAML).GroupBy(p => p.CAEXVersion).
            OrderByDescending(g => g.ToList().Max(p => p.PublishDate)).Select(g => new VersionedPart(g.Key, g.ToList())).ToList()
                                                   ?? new List<VersionedPart>();

        /// <summary>
        /// Uses the chosen document's date when the model has a document, otherwise the stored base
        /// value.
        /// </summary>
        public override DateTime PublishDate
        {
            get => !this.HasDocument ? base.PublishDate : this.Document?.PublishDate ?? base.PublishDate;
            set => base.PublishDate = value;
        }

        /// <summary>
        /// Without an explicit choice the getter yields the first entry of PartVersions, the most
        /// recently published version. The setter notifies every property that depends on the
        /// selection.
        /// </summary>
        public VersionedPart SelectedCAEXVersion
        {
            get => this._selectedCAEXVersion ?? this.PartVersions?.FirstOrDefault();
            set
            {
                this._selectedCAEXVersion = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.SelectedCAEXVersion)));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Document)));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.SelectedDocuments)));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.PublishDate)));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsRecent)));
            }
        }

        public IEnumerable<ModelPart> SelectedDocuments =>
            this.Parts.Where(p => p.IsDocument && p.CAEXVersion == this.SelectedCAEXVersion?.CAEXVersion);

        /// <summary>
        /// True only when exactly one part is selected and its Location parses as an absolute URI.
        /// </summary>
        private bool IsSingleExternalPartSelected => this.SelectedParts.Count() == 1 &&
                                                     !string.IsNullOrEmpty(this.SelectedParts.First().Location) &&
                                                     Uri.TryCreate(this.SelectedParts.First().Location,
                                                         UriKind.Absolute, out _);

        private IEnumerable<ModelPart> SelectedParts => this.Parts.Where(p => p.IsSelected);

        /// <summary>
        /// A single selected part with an absolute URI is loaded directly. Otherwise the model's
        /// own location decides: a ".zip" extension (case-sensitive match) goes through the archive
        /// path, anything else loads directly.
        /// </summary>
        public void Edit(string location)
        {
            if (this.IsSingleExternalPartSelected)
            {
                this.LoadDocumentFromUri();
            }
            else
            {
                if (Path.GetExtension(location) == ".zip")
                {
                    this.LoadFromArchive();
                }
                else
                {
                    this.LoadDocumentFromUri();
                }
            }
        }

        /// <summary>
        /// An http or https partLocation is handed to the shell and nothing is downloaded.
        /// Otherwise the model Location must be an absolute, non-file URI, a document part must
        /// exist and show must be true before the download starts.
        /// </summary>
        public void Load(string partLocation, bool show)
        {
            if (!string.IsNullOrEmpty(partLocation) &&
                Uri.TryCreate(partLocation, UriKind.Absolute, out var uriResult) &&
                (uriResult.Scheme == Uri.UriSchemeHttps || uriResult.Scheme == Uri.UriSchemeHttp))
            {
                // UnescapeDataString turns escapes such as %20 back into plain characters before
                // the shell opens the address.
                System.Diagnostics.Process.Start(
                    new System.Diagnostics.ProcessStartInfo
                    {
                        UseShellExecute = true,
                        FileName = Uri.UnescapeDataString(uriResult.ToString())
                    });
                return;
            }

            if (string.IsNullOrEmpty(this.Location))
            {
                return;
            }

            if (!Uri.TryCreate(this.Location, UriKind.Absolute, out var uri))
            {
                return;
            }

            if (uri.Scheme == Uri.UriSchemeFile)
            {
                return;
            }


            // Takes the first document part, independent of the selected CAEX version.
            var doc = this.Parts.FirstOrDefault(p => p.IsDocument);
            if (doc == null)
            {
                return;
            }

            if (!show)
            {
                return;
            }

            // Download the part stream and refresh the view accordingly

            Task.Run(async () =>
                await WebAccess.DownloadStream(this.Location, doc.LoadFromZipArchiveContent,
                    () => { StartPageViewModel.AccessToLinkedDataNotPossible(this.Location); }));
        }

        /// <summary>
        /// Same as Load(partLocation, true).
        /// </summary>
        public void Load(string partLocation) => this.Load(partLocation, true);

        #region Download model main document and all referenced libraries.

        /// <summary>
        /// Asks the editor to unload the current file first; if that is declined, nothing is
        /// downloaded.
        /// </summary>
        public void LoadFromArchive()
        {
            if (!MainViewModel.Instance.UnloadFile(out _, false, true))
            {
                return;
            }

            if (string.IsNullOrEmpty(this.Location))
            {
                return;
            }


            if (!Uri.TryCreate(this.Location, UriKind.Absolute, out var uri))
            {
                return;
            }

            if (uri.Scheme == Uri.UriSchemeFile)
            {
                return;
            }

            Task.Run(async () =>
                await WebAccess.DownloadStream(this.Location, stream =>
                    {
                        // The stream callback runs off the UI thread, so extraction and loading
                        // are marshalled onto the view's dispatcher.
                        MainViewModel.Instance.View.Dispatcher.Invoke(() =>
                        {
                            // leaveOpen is true, so disposing the archive leaves the downloaded
                            // stream open.
                            using var zip = new ZipArchive(stream, ZipArchiveMode.Read, true);

                            // Takes the top folder of the first entry, e.g. "Example/model.aml"
                            // gives "Example". Its earlier copy in temp is deleted because
                            // ExtractToDirectory skips files that already exist.
                            var dirToDelete = zip.Entries[0].FullName.Split('\\', '/').FirstOrDefault();

                            if (!string.IsNullOrEmpty(dirToDelete))
                            {
                                var dir = Path.Combine(Path.GetTempPath(), dirToDelete);
                                // Deletes only when the combined path still resolves inside the
                                // temp folder.
                                if (IsInsideDirectory(dir, Path.GetTempPath()) && Directory.Exists(dir))
                                {
                                    Directory.Delete(dir, true);
                                }
                            }

                            ExtractToDirectory(zip, Path.GetTempPath());

                            // Opening a document wins; libraries are imported only when no
                            // selected editable document could be loaded.
                            if (this.EditDocument())
                            {
                                return;
                            }

                            this.EditLibraries();
                        });
                    },
                    () => { StartPageViewModel.AccessToLinkedDataNotPossible(this.Location); }));
        }

        /// <summary>
        /// Picks the selected editable AML part, limited to the selected CAEX version when there is
        /// one. An http or https location is downloaded directly. Any other location is treated as
        /// relative to the temp folder and must exist there. Returns true when a load was started.
        /// </summary>
        private bool EditDocument()
        {
            var doc = this.SelectedCAEXVersion != null
                ? this.Parts.FirstOrDefault(p =>
                    p.CAEXVersion == this.SelectedCAEXVersion.CAEXVersion && p.IsEditableAML && p.IsSelected)
                : this.Parts.FirstOrDefault(p => p.IsEditableAML && p.IsSelected);

            if (doc == null)
            {
                return false;
            }

            if (!doc.HasLocation)
            {
                return false;
            }

            if (Uri.TryCreate(doc.Location, UriKind.Absolute, out var uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri?.Scheme == Uri.UriSchemeHttps))
            {
                this.LoadDocumentFromUri();
                return true;
            }


            if (string.IsNullOrEmpty(doc.Location))
            {
                return false;
            }

            var location = Path.Combine(Path.GetTempPath(), doc.Location);
            if (!File.Exists(location))
            {
                return false;
            }

            MainViewModel.Instance.Load(location, true, true);
            return true;
        }

        /// <summary>
        /// Creates a new empty CAEX document: schema 2.15 when the version string starts with "CAEX
        /// 2.15", else 3.0. Every selected library of that version is passed in as a pair of its
        /// temp path and its model name.
        /// </summary>
        private void EditLibraries()
        {
            var caexVersion = "CAEX 2.15";
            if (this.SelectedCAEXVersion != null)
            {
                caexVersion = this.SelectedCAEXVersion.CAEXVersion;
            }

            var importViewModel = new LibraryImportFromMultipleFileViewModel(
                CAEXDocument.New_CAEXDocument(caexVersion.StartsWith("CAEX 2.15")
                    ? CAEXDocument.CAEXSchema.CAEX215
                    : CAEXDocument.CAEXSchema.CAEX30),
                this.Parts.Where(p => p.PartType == ModelPartTypeEnum.AMLLibrary &&
                                      p.IsSelected && p.CAEXVersion == caexVersion).Select(
                    lib => (Path.Combine(Path.GetTempPath(), lib.Location), lib.Model.Name)).ToArray());

            // The new document becomes the editor's current document before any library is
            // imported into it.
            MainViewModel.Instance.CAEXDocument = importViewModel.TargetDocument;

            MetaDataInformationViewModel.SetAmlEditorMetaInformation(
                importViewModel.TargetDocument.CAEXFile);

            // false sorts before true, so files whose libraries have no dependencies are imported
            // before those that do.
            foreach (var file in importViewModel.FileImports
                         .OrderBy(f => f.ImportedLibraries.HasDependencies).ToList())
            {
                // Every imported object is merged and selected, and existing objects of the same
                // identity are marked for replacement.
                foreach (var exp in file.ImportedLibraries.CAEXObjectCollection.ToList())
                {
                    exp.Merge = true;
                    if (exp.IsExisting)
                    {
                        exp.DeleteExisting = true;
                    }

                    exp.IsSelected = true;
                }

                file.ImportLibraries();
            }
        }

        /// <summary>
        /// Skips directory entries (empty Name), entries that resolve outside the target such as
        /// "../x", and files already present. Parent folders are created as needed.
        /// </summary>
        private static void ExtractToDirectory(ZipArchive zipArchive, string dirToUnzipTo)
        {
            foreach (var zipArchiveEntry in zipArchive.Entries)
            {
                if (string.IsNullOrEmpty(zipArchiveEntry.Name))
                {
                    continue;
                }

                var fullPath = Path.GetFullPath(Path.Combine(dirToUnzipTo, zipArchiveEntry.FullName));
                if (!IsInsideDirectory(fullPath, dirToUnzipTo))
                {
                    continue;
                }

                if (File.Exists(fullPath))
                {
                    continue;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                zipArchiveEntry.ExtractToFile(fullPath);
            }
        }

        private static bool IsInsideDirectory(string path, string baseDirectory)
        {
            var basePath = Path.GetFullPath(baseDirectory);
            // The trailing separator stops a sibling such as "C:\Temp2\a" from matching the base
            // "C:\Temp".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            // Both sides are normalized with GetFullPath and compared case-insensitively.
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        #endregion Download model main document and all referenced libraries.

        #region Edit document

        /// <summary>
        /// Defaults to "CAEX 2.15" when no version is selected. The selected editable AML part of
        /// that version is downloaded from its own Location, and the stream is handed to
        /// LoadAsDocument.
        /// </summary>
        private void LoadDocumentFromUri()
        {
            var caexVersion = "CAEX 2.15";
            if (this.SelectedCAEXVersion != null)
            {
                caexVersion = this.SelectedCAEXVersion.CAEXVersion;
            }


            var doc = this.Parts.FirstOrDefault(p =>
                p.IsEditableAML && p.IsSelected && p.CAEXVersion == caexVersion);

            if (doc == null)
            {
                return;
            }

            if (!doc.HasLocation)
            {
                return;
            }

            // Download the part stream and refresh the view accordingly

            Task.Run(async () =>
                await WebAccess.DownloadStream(doc.Location!, doc.LoadAsDocument,
                    () => { StartPageViewModel.AccessToLinkedDataNotPossible(doc.Location); }));
        }

        #endregion
    }

    [DataContract]
    public class ModelCatalog
    {
        /// <summary>
        /// Category names ordered by the newest model in each category, newest first.
        /// </summary>
        public List<string> AvailableCategories => this.Models?.GroupBy(m => m.Category).
                OrderByDescending(g => g.ToList().Max(p => p.PublishDate)).Select(g=>g.Key).ToList();
        
        /// <summary>
        /// Pairs this catalog with each category name, so ModelsOfCategory can find the models from
        /// the tuple alone.
        /// </summary>
        public List<Tuple<ModelCatalog, string>> Categories =>
            this.Models?.GroupBy(m => m.Category).Select(g => Tuple.Create(this, g.Key)).ToList();

        [DataMember(IsRequired = true)]
        public List<Model> Models { get; set; }

        /// <summary>
        /// A tuple sorts with ModelComparer (date, then name) descending, and a plain string sorts
        /// by date only. Any other argument, including null, gives an empty list.
        /// </summary>
        public List<Model> ModelsOfCategory(object category)
        {
            switch (category)
            {
                case Tuple<ModelCatalog, string> categories:
                    return categories.Item1.Models?.Where(m => m.Category == categories.Item2)
                        .OrderByDescending(m => m, new ModelComparer()).ToList() ?? new List<Model>();
                case string selectedCategory:
                    return this.Models?.Where(m => m.Category == selectedCategory)
                        .OrderByDescending(m => m.PublishDate).ToList() ?? new List<Model>();
                default:
                    return new List<Model>();
            }
        }

        internal void InitParts()
        {
            // Group ids count up from 0 in the order of Models, so every part of one model gets
            // the same id.
            var groupId = 0;
            foreach (var model in this.Models)
            {
                model.InitParts(groupId++);

                // Select the first (latest) editable file
                var doc = model.Parts?.FirstOrDefault(p => p.IsEditableAML);
                if (doc != null)
                {
                    doc.IsSelected = true;
                }

                // Select all libraries by default
                model.Parts?.Where(p => p.PartType == ModelPartTypeEnum.AMLLibrary).ToList()
                    .ForEach(p => p.IsSelected = true);

                // Notifies HasParts after the selection changes above.
                model.RefreshProperties();
            }
        }
    }

    /// <summary>
    /// Compares by PublishDate, then by Name with ordinal rules as a tie-breaker. A null on either
    /// side counts as equal. With OrderByDescending, later dates come first, and equal dates list
    /// names in reverse ordinal order.
    /// </summary>
    internal class ModelComparer : IComparer<Model>
    {
        public int Compare(Model x, Model y)
        {
            if (x == null || y == null)
            {
                return 0;
            }

            if (x.PublishDate != y.PublishDate)
            {
                return x.PublishDate.CompareTo(y.PublishDate);
            }

            return string.Compare(x.Name, y.Name, StringComparison.Ordinal);

        }
    }
}
