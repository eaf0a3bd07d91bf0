/*
 * Removes one published AML document from a library server in two steps. ReadDependenciesAsync
 * finds this document's download URL and downloads the file lists of the read profile's example,
 * library-collection and library data. It scans the external references of those files and sorts
 * the ones that match into plain users, newer versions and older versions, and the result sets
 * CanDelete and the Information text. DeleteCommandExecute is enabled only while CanDelete holds.
 * It removes forward version references from the older versions and re-uploads them, unregisters
 * the document's libraries from the library and class catalogues, uploads those catalogues,
 * deletes the file and refreshes the cached signatures. The list of older versions is the state
 * the two steps share, so the analysis has to run before the command.
 */
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Editor.Views.Controls;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Resources.Catalogue;
using Aml.Engine.Resources.Files;
using Aml.Engine.Services;
using Aml.Engine.Services.Interfaces;
using Aml.Engine.Services.LibraryService;
using Aml.Engine.Services.Model;
using Aml.Engine.Services.Signing;
using Aml.Engine.Streaming;
using Aml.Engine.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Aml.Editor.ViewModels.Dialogs
{
    /// <summary>
    /// Dialog model for deleting one file resource. LogViewer and ProgressBar have to be assigned
    /// before ReadDependenciesAsync or the delete command runs, because both are used without a
    /// null check.
    /// </summary>
    public class DeleteLibraryViewModel : Aml.Editor.ViewModels.CAEXEditors.DialogViewModel
    {
        /// <summary>
        /// The published file being deleted; its FileModel supplies the name, content type, edition
        /// and semantic version, and its DataProfile and DeleteResourceAsync are used by the delete
        /// steps.
        /// </summary>
        private readonly AMLLibraryServerAdminViewModel.FileResource _resource;
        /// <summary>
        /// Supplies the server configuration, the service name and the Service used for every read
        /// and upload.
        /// </summary>
        private readonly AMLLibraryServerAdminViewModel _serverAdminViewModel;

        /// <summary>
        /// Files that hold a version reference to this document and count as older versions.
        /// CalculateDependenciesAsync fills it and sets each entry's Alias to the referencing
        /// alias, and UpdateOldVersionAsync reads it during the delete.
        /// </summary>
        private List<Aml.Engine.Resources.Files.AMLFileMetaModel> _oldVersions = new List<AMLFileMetaModel>();
        public DeleteLibraryViewModel(AMLLibraryServerAdminViewModel serverAdminViewModel, AMLLibraryServerAdminViewModel.FileResource resource)
        {
            _serverAdminViewModel = serverAdminViewModel;
            _resource = resource;
            ViewLog = true;
        }

        /// <summary>
        /// Set only by CalculateDependenciesAsync; it stays false when the analysis returns early
        /// because no download URL could be resolved.
        /// </summary>
        private bool _canDelete;

        public bool CanDelete
        {
            get { return _canDelete; }
            set { Set(ref _canDelete, value, "CanDelete"); }
        }


        private RelayCommand<object> _deleteCommand;
        public ICommand DeleteCommand
        {
            get
            {
                // The command is created on first access; ReadDependenciesAsync refreshes it with
                // a null-conditional call since it may not exist yet.
                return _deleteCommand ?? (_deleteCommand = _deleteCommand = new RelayCommand<object>(DeleteCommandExecute, DeleteCommandCanExecute));
            }
        }


        public string FileName
        {
            get { return _resource.Name; }
        }

        private string _information;
        public string Information
        {
            get { return _information; }
            set { Set(ref _information, value, "Information"); }
        }

        /// <summary>
        /// Shortcut to the admin model's service; catalogue loading, uploads and the public-key
        /// fallback in IsVerified all go through it.
        /// </summary>
        internal AMLLibraryServerViewModel Service => _serverAdminViewModel.Service;

        public LogViewer LogViewer { get; internal set; }
        public System.Windows.Controls.ProgressBar ProgressBar { get; internal set; }

        private string _progressMessage;
        public string ProgressMessage
        {
            get { return _progressMessage; }
            set { Set(ref _progressMessage, value, "ProgressMessage"); }
        }

        private int _progressValue;
        public int ProgressValue
        {
            get { return _progressValue; }
            set { Set(ref _progressValue, value, "ProgressValue"); }
        }

        private bool _viewLog;
        public bool ViewLog
        {
            get { return _viewLog; }
            set { Set(ref _viewLog, value, "ViewLog"); }
        }

        /// <summary>
        /// Entry point of the analysis. BeginDelete sets the busy flag and the wait cursor so the
        /// delete command stays disabled while the scan runs, and EndDelete clears both. This
        /// method awaits without ConfigureAwait(false), so its lines after the await resume on the
        /// context it was called on, even though the scan itself continues off that context.
        /// </summary>
        internal async Task ReadDependenciesAsync()
        {
            BeginDelete();
            // Progress<T> captures the synchronization context that exists when it is constructed
            // and posts each report to it; ReportProgress still goes through the progress bar's
            // dispatcher.
            Progress<int> progress = new Progress<int>(ReportProgress);
            LogViewer.Write("Dependencies: ", StringStyleEnum.label);
            LogViewer.WriteLine("Analysis started.");
            await CalculateDependenciesAsync(progress);
            _deleteCommand?.RaiseCanExecuteChanged();
            LogViewer.Write("Dependencies: ", StringStyleEnum.label);
            LogViewer.WriteLine("Analysis completed.");
            EndDelete();
        }

        /// <summary>
        /// True between BeginDelete and EndDelete, during both the analysis and the delete;
        /// DeleteCommandCanExecute returns false while it is set.
        /// </summary>
        private bool _isDeleting = false;


        /// <summary>
        /// Resolves this document's download URL through the read profile and returns without a
        /// message when there is none, leaving CanDelete false and Information unchanged. Otherwise
        /// it gathers the listings of all three data profile groups, reads the external references
        /// of every other .aml file and compares each reference path to the URL, ignoring case.
        /// </summary>
        private async Task CalculateDependenciesAsync(IProgress<int> progress)
        {
            // Files that reference the document without a version reference; any entry blocks
            // deletion.
            List<Aml.Engine.Resources.Files.AMLFileMetaModel> usedIn = new List<AMLFileMetaModel>();
            _oldVersions = new List<AMLFileMetaModel>();
            // Files that are newer versions of this document; any entry also blocks deletion.
            List<Aml.Engine.Resources.Files.AMLFileMetaModel> newVersions = new List<AMLFileMetaModel>();


            var readServer = _serverAdminViewModel.Configuration.LibraryServerWithReadProfile(_serverAdminViewModel.ServiceName);
            string url = readServer != null
                ? await readServer.GetDownloadURI(_resource.FileModel.ContentType, _resource.FileModel.FileName, null,
                    Engine.Services.Model.AMLEditionEnumExtension.AMLEditionFromEditionString(_resource.FileModel.Edition))
                : null;
            if (String.IsNullOrEmpty(url))
                return;
            // Combined result of all listings; a profile that returns no files adds only its error
            // text, if any, to the log.
            List<AMLFileMetaModel> files = new List<AMLFileMetaModel>();

            if (readServer.LibraryServer.ExampleData != null)
            {
                foreach (AMLLibraryServerDataProfile profile in readServer.LibraryServer.ExampleData)
                {
                    // ConfigureAwait(false) lets the rest of this method continue off the UI
                    // thread. LogViewer writes and the CanDelete and Information setters may
                    // therefore run on a pool thread, and ReportProgress and the delete command's
                    // change notice marshal to the dispatcher for that reason.
                    var result = await readServer.GetFilesAsync(profile).ConfigureAwait(false);
                    // Item1 is the file list and Item2 an error text, and the error is logged only
                    // when the list is empty.
                    if (result.Item1.Count > 0)
                        files.AddRange(result.Item1);
                    else if (result.Item2 != null)
                        LogViewer.WriteLine(result.Item2, StringStyleEnum.errorText);
                }
            }
            if (readServer.LibraryServer.LibrayCollectionData != null)
            {
                foreach (AMLLibraryServerDataProfile profile in readServer.LibraryServer.LibrayCollectionData)
                {
                    var result = await readServer.GetFilesAsync(profile).ConfigureAwait(false);
                    if (result.Item1.Count > 0)
                        files.AddRange(result.Item1);
                    else if (result.Item2 != null)
                        LogViewer.WriteLine(result.Item2, StringStyleEnum.errorText);
                }
            }
            if (readServer.LibraryServer.LibraryData != null)
            {
                foreach (AMLLibraryServerDataProfile profile in readServer.LibraryServer.LibraryData)
                {
                    var result = await readServer.GetFilesAsync(profile).ConfigureAwait(false);
                    if (result.Item1.Count > 0)
                        files.AddRange(result.Item1);
                    else if (result.Item2 != null)
                        LogViewer.WriteLine(result.Item2, StringStyleEnum.errorText);
                }
            }

            // Progress percentage: with 8 files the third one reports 3 * 100 / 8 = 37 after
            // integer division, and the last reports 100. An empty list never enters the loop, so
            // total is never used as a zero divisor.
            int total = files.Count;
            int index = 0;
            foreach (var metaModel in files)
            {
                // Progress is reported before the skip checks, so skipped files still advance the
                // bar.
                progress.Report(++index * 100 / total);
                // Skips the document's own entry in the listings.
                if (string.Equals(metaModel.URL, url, StringComparison.OrdinalIgnoreCase))
                    continue;
                // Only AML files are parsed for references; other files in the listings are
                // skipped.
                if (!metaModel.URL.EndsWith(".aml", StringComparison.OrdinalIgnoreCase))
                    continue;
                // The external references declared in the file at that URL are read and put into a
                // list before the comparison loop.
                foreach (ExternalReferenceType reference in DocumentStreaming.ReadExternalReferenceType(metaModel.URL).ToList())
                {
                    if (string.Equals(reference.Path, url, StringComparison.OrdinalIgnoreCase))
                    {
                        // A version reference with the Version text "OldVersion" means the scanned
                        // file points back to this document as its predecessor, so it is recorded
                        // as a newer version. Any other non-empty Version text records the scanned
                        // file as an older version.
                        if (reference.IsVersionReference)
                        {
                            if (!string.IsNullOrEmpty(reference.Version))
                            {
                                if (reference.Version == "OldVersion")
                                {
                                    LogViewer.Write("New version: ", StringStyleEnum.label);
                                    LogViewer.WriteLine(metaModel.URL ?? "");
                                    newVersions.Add(metaModel);
                                }
                                else
                                {
                                    LogViewer.Write("Old version: ", StringStyleEnum.label);
                                    LogViewer.WriteLine(metaModel.URL ?? "");
                                    _oldVersions.Add(metaModel);
                                    // The alias under which the older file references this
                                    // document is kept so DeleteForwardVersionReferences can find
                                    // that reference later.
                                    metaModel.Alias = reference.Alias;
                                }
                            }
                            else
                            {
                                // Without Version text the semantic versions decide. With this
                                // document at 1.2.0, a scanned file at 1.3.0 counts as newer,
                                // while 1.1.0 or an equal 1.2.0 counts as older.
                                if (_resource.FileModel.SemanticVersion < metaModel.SemanticVersion)
                                {
                                    LogViewer.Write("New version: ", StringStyleEnum.label);
                                    LogViewer.WriteLine(metaModel.URL ?? "");
                                    newVersions.Add(metaModel);
                                }
                                else
                                {
                                    LogViewer.Write("Old version: ", StringStyleEnum.label);
                                    LogViewer.WriteLine(metaModel.URL ?? "");
                                    _oldVersions.Add(metaModel);
                                    metaModel.Alias = reference.Alias;
                                }
                            }
                        }
                        else
                        {
                            // A plain external reference means the scanned file uses this
                            // document's content.
                            LogViewer.Write("Used in: ", StringStyleEnum.label);
                            LogViewer.WriteLine(metaModel.URL ?? "");
                            usedIn.Add(metaModel);
                        }
                    }
                }
            }
            // First decision: only users block deletion here; newer versions reset it to false
            // further down.
            CanDelete = usedIn.Count == 0;
            string reason = "";
            if (CanDelete)
            {
                ProgressBar.Dispatcher.Invoke(() => _deleteCommand.RaiseCanExecuteChanged());
                // The restore hint depends on whether the service has backup data configured.
                if (this.Service.LibraryServer.BackupData != null)
                    reason = "The deleted document can be restored from the backup folder.";
                else
                    reason = "The deleted document can not be restored.";
            }

            // The Information text follows a fixed priority: users, then newer versions, then
            // older versions, then the free case. Only the last case appends the restore hint
            // computed above.
            if (usedIn.Count > 0)
                Information = $"This document is referenced in {usedIn.Count} other published documents and cannot be deleted. " +
                    $"If it were deleted, all documents using this document would become invalid.";
            else if (newVersions.Count > 0)
            {
                CanDelete = false;
                Information = $"{newVersions.Count} new versions of this document exist. The document cannot be deleted as the version history could no longer be restored.";
            }
            else if (_oldVersions.Count > 0)
                Information = $"This published AML document is a new version of an older published AML document and is not yet referenced by any other published AML document available. " +
                    $"This action performes an undo of an already published library: this deletes the published document and removes version references from the previous version. " +
                    $"The deleted document can be restored from the backup folder.";
            else
                Information = $"This document is not used in any other published document and could be deleted without invalidating other documents. " + reason;
        }

        /// <summary>
        /// Enabled only after an analysis allowed deletion, while no analysis or delete is running,
        /// and while the resource is not marked as deleted.
        /// </summary>
        private bool DeleteCommandCanExecute(object obj)
        {
            return CanDelete && !_isDeleting && !_resource.IsDeleted;
        }

        /// <summary>
        /// Removes this document's forward link from one older version and re-uploads that version.
        /// Every element that uses the stored alias is looked up, and each one whose XML element is
        /// named NewVersion has its parent element removed; then the external reference declaration
        /// for the alias is removed. The second result is true when any element used the alias, not
        /// only NewVersion ones.
        /// </summary>
        internal async Task<(bool, bool)> DeleteForwardVersionReferences(CAEXDocument Document, Aml.Engine.Resources.Files.AMLFileMetaModel fileModel)
        {
            var usedAlias = MainViewModel.LookupService.ElementsWithAliasReference(Document.CAEXFile, fileModel.Alias, "").ToList();
            foreach (var Ref in usedAlias)
            {
                var caexRef = Ref as CAEXReference;
                if (caexRef != null)
                {
                    if (caexRef.Element.Name.LocalName == "NewVersion")
                    {
                        caexRef.Element.Parent.Remove();
                    }
                }
            }
            var externalDefinition = Document.ExternalReferenceFromAlias(fileModel.Alias);           // Remove reference iteself
            externalDefinition.Remove(false);
            LogViewer.Write("VersionRef: ", StringStyleEnum.label);
            LogViewer.WriteLine($"Forward version reference in {Document.CAEXFile.FileName} deleted.");
            // The document is uploaded to this resource's data profile; a failure is logged here
            // and also returned to the caller.
            var (success, message) = await Service.UploadDocumentAsync(Document, _resource.DataProfile, true);
            if (!success)
            {
                LogViewer.Write("Upload: ", StringStyleEnum.errorHeader);
                LogViewer.WriteLine(message, StringStyleEnum.errorText);
            }
            return (success, usedAlias.Count > 0);
        }

        /// <summary>
        /// Removes every library version whose download links contain this document's URL from the
        /// loaded library catalogue, drops libraries left without versions, and removes the
        /// matching classes from the class repositories. It returns (true, message) when there is
        /// nothing to do, and (false, message) only when the catalogue fails to load or the URL
        /// cannot be resolved.
        /// </summary>
        internal async Task<(bool, string)> DeleteCatalogEntriesAsync()
        {
            if (Service.LibCatalogData() == null)
                return (true, string.Format("No configuration for {0} data", "Catalogue"));

            // Removed (library name, version) pairs grouped by the library type's CAEXType, so
            // each class repository below is loaded once per type.
            var removedLibraries = new Dictionary<string, List<(string, string)>>();
            var (libCatalog, error) = await Service.LoadLibraryCatalogAsync();
            if (error != null)
                return (false, error);

            var readServer = _serverAdminViewModel.Configuration.LibraryServerWithReadProfile(_serverAdminViewModel.ServiceName);
            // The URL is built with the default content type and this profile's edition; a
            // catalogue version matches only if one of its download links equals it, ignoring
            // case.
            string url = readServer != null
                ? await readServer.GetDownloadURI(default(AMLFileContentType), _resource.FileModel.FileName, null, _resource.DataProfile.AutomationMLEdition)
                : null;
            if (url == null)
                return (false, "Document URL not registered.");

            foreach (PublicLibraryCatalog.LibraryType libraryType in libCatalog.LibraryTypes)
            {
                // The collections are copied with ToList so entries can be removed from the
                // originals inside the loops.
                foreach (PublicLibraryCatalog.Library library in libraryType.Libraries.ToList())
                {
                    foreach (PublicLibraryCatalog.LibraryVersion version in library.Versions.ToList())
                    {
                        if (version.DownloadLinks.Any(link => string.Equals(link, url, StringComparison.OrdinalIgnoreCase)))
                        {
                            if (!removedLibraries.TryGetValue(libraryType.CAEXType, out var removed))
                            {
                                removed = new List<(string, string)>();
                                removedLibraries[libraryType.CAEXType] = removed;
                            }
                            library.Versions.Remove(version);
                            removed.Add((version.LibraryName(), version.Version));
                        }
                    }
                    // A library whose last version was removed is dropped from its library type as
                    // well.
                    if (library.Versions.Count == 0)
                        libraryType.Libraries.Remove(library);
                }
            }

            // When no catalogue entry matched, the class repositories are left untouched too.
            if (removedLibraries.Count == 0)
                return (true, "Document libraries are not registered.");

            // Each removed library version is logged by name and version before the summary line.
            foreach (var (libName, libVersion) in removedLibraries.SelectMany(r => r.Value))
                LogViewer.WriteLine($"Library {libName} {libVersion} unregistered.");
            LogViewer.Write("Library Catalogue: ", StringStyleEnum.label);
            LogViewer.WriteLine("Library registration reset.");

            if (Service.ClassCatalogData() == null)
                return (true, "Classes are not registered");

            foreach (var removedLibrary in removedLibraries)
            {
                (ClassRepository, string) loaded = default;
                // The CAEXType key selects the class repository to load. Any other key leaves
                // loaded at its default, so repository is null and the removal is skipped.
                switch (removedLibrary.Key)
                {
                    case "RoleClassLib":
                        loaded = await Service.LoadClassRepositoryAsync(typeof(RoleClassLibType));
                        break;
                    case "SystemUnitClassLib":
                        loaded = await Service.LoadClassRepositoryAsync(typeof(SystemUnitClassLibType));
                        break;
                    case "InterfaceClassLib":
                        loaded = await Service.LoadClassRepositoryAsync(typeof(InterfaceClassLibType));
                        break;
                    case "AttributeTypeLib":
                        loaded = await Service.LoadClassRepositoryAsync(typeof(AttributeTypeLibType));
                        break;
                }
                ClassRepository repository = loaded.Item1;
                foreach (var (libName, libVersion) in removedLibrary.Value)
                    repository?.RemoveClasses(libName, libVersion);
            }
            return (true, null);
        }

        /// <summary>
        /// Runs DeleteForwardVersionReferences for each older version found by the analysis,
        /// resolving each one through the reference resolver service. The first document that
        /// cannot be loaded or uploaded stops the loop and returns false, which aborts the delete;
        /// documents handled before it stay uploaded. An empty list returns true at once.
        /// </summary>
        private async Task<bool> UpdateOldVersionAsync()
        {
            if (_oldVersions.Count == 0)
                return true;
            foreach (AMLFileMetaModel metaModel in _oldVersions)
            {
                var (Document, _)  = MainViewModel.ReferenceResolverService.ResolveExternalDocument(metaModel.URL, false);
                if (Document != null)
                {
                    var (uploaded, newSignature) = await DeleteForwardVersionReferences(Document, metaModel);
                    if (!uploaded)
                    {
                        LogViewer.Write("VersionRef: ", StringStyleEnum.errorHeader);
                        LogViewer.WriteLine("Upload of modified previous version " + metaModel.Version + " failed", StringStyleEnum.errorText);
                        return false;
                    }
                    // The repair changes the revisions in the server's library catalogue, not the
                    // document; the catalogue is uploaded after this step.
                    if (newSignature)
                    {
                        RemoveLibrarySignatures(Document);
                    }
                }
                else
                {
                    LogViewer.Write("VersionRef: ", StringStyleEnum.errorHeader);
                    LogViewer.WriteLine("Referenced document version could not be loaded", StringStyleEnum.errorText);
                    return false;
                }
            }
            return true;
        }



        /// <summary>
        /// Sets the busy flag and the wait cursor; EndDelete clears both.
        /// </summary>
        private void BeginDelete()
        {
            _isDeleting = true;
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
        }

        private void EndDelete()
        {
            _isDeleting = false;
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Runs the delete in a fixed order. Older versions are handled first, and any failure
        /// there stops the delete before anything else changes. The catalogue, class repository and
        /// library catalogue steps only log their errors and continue. The file is then deleted,
        /// and the cached library signatures are refreshed last.
        /// </summary>
        private async void DeleteCommandExecute(object arg)
        {
            BeginDelete();

            // remove version reference from files and upload updated document
            if (!await UpdateOldVersionAsync())
            {
                LogViewer.Write("VersionRef: ", StringStyleEnum.errorHeader);
                LogViewer.WriteLine("Delete library aborted due to errors", StringStyleEnum.errorText);
                EndDelete();
                return;
            }

            // remove library entries
            var (success, message) = await DeleteCatalogEntriesAsync();
            // A success that carries a message, such as no catalogue configured or no matching
            // libraries, is not logged.
            if (!success)
            {
                LogViewer.Write("Library Catalogue: ", StringStyleEnum.errorHeader);
                LogViewer.WriteLine(message, StringStyleEnum.errorText);
            }

            // remove class repositories
            if (Service.ClassCatalogData() != null)
            {
                var (s, m) = await Service.UploadClassRepositories();
                if (!s)
                {
                    LogViewer.Write("Class Catalogue: ", StringStyleEnum.errorHeader);
                    LogViewer.WriteLine(m, StringStyleEnum.errorText);
                }
                else
                {
                    LogViewer.Write("Class Catalogue: ", StringStyleEnum.label);
                    LogViewer.WriteLine("successfully updated");
                }
            }

            // update library catalog
            if (Service.LibCatalogData() != null)
            {
                string m = await Service.UploadLibraryCatalogAsync();
                if (!String.IsNullOrEmpty(m))
                {
                    LogViewer.Write("Libraries Catalogue: ", StringStyleEnum.errorHeader);
                    LogViewer.WriteLine(m, StringStyleEnum.errorText);
                }
                else
                {
                    LogViewer.Write("Libraries Catalogue: ", StringStyleEnum.label);
                    LogViewer.WriteLine("successfully updated");
                }
            }


            // delete document
            await this._resource.DeleteResourceAsync((x) =>
            {
                // The callback gets a success flag and a message. On success the wait cursor is
                // reset before the modal message box opens. The signature refresh below still runs
                // after a failed delete.
                if (!x.Item1)
                {
                    LogViewer.Write("Delete: ", StringStyleEnum.errorHeader);
                    LogViewer.WriteLine(x.Item2, StringStyleEnum.errorText);
                }
                else
                {
                    LogViewer.Write("Delete: ", StringStyleEnum.label);
                    LogViewer.WriteLine("successfully deleted");
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    MessageBox.Show("Library document deleted", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            });

            // update library signatures cached in MainViewModel
            await MainViewModel.Instance.UpdateLibrarySignaturesAsync(null, false);
            EndDelete();
        }

        /// <summary>
        /// For each element of the document that the service recognises as a public library
        /// version, walks its revision chain and unlinks the first revision whose signature does
        /// not verify. The ECDSA signing service is registered for the walk and unregistered
        /// afterwards.
        /// </summary>
        private void RemoveLibrarySignatures(CAEXDocument document)
        {
            var signService = ECDSASigningService.Register();
            //      Suche nach PublicLibrary-Attribut in Library, Check Signatures, remove corrupted signatures,
            //      error messages und signatures
            foreach (var library in document.CAEXFile)
            {
                if (Service.IsPublicLibraryVersion(library, out var libVersion))
                {
                    // find corrupted signature
                    PublicLibraryCatalog.LibraryRevision corruptedRevision = libVersion.Revision;
                    // The walk goes down the revision chain from the newest revision to the first
                    // one that does not verify. That revision is the one unlinked.
                    while (corruptedRevision != null)
                    {
                        // A null result from IsVerified counts as not verified. If every revision
                        // verifies, the walk ends with null and nothing is changed.
                        if (!(IsVerified(signService, library, corruptedRevision) ?? false))
                            break;
                        corruptedRevision = corruptedRevision.Revision;
                    }
                    if (corruptedRevision != null)
                    {
                        ISignedLibraryVersion currentLibVersion = libVersion;
                        while (currentLibVersion != null)
                        {
                            // Example: with the chain version, R3, R2, R1, where R3 verifies and
                            // R2 does not, the walk moves on to R3, whose Revision becomes R1. R2
                            // is dropped, and R1 is kept without having been checked. The library
                            // is logged once and the loop ends.
                            if (currentLibVersion.Revision == corruptedRevision)
                            {
                                currentLibVersion.Revision = corruptedRevision.Revision;
                                LogViewer.Write("Signature: ", StringStyleEnum.label);
                                LogViewer.WriteLine($"{libVersion.LibraryName()}, {libVersion.SemanticVersion} updated.");
                                currentLibVersion = null;
                            }
                            else
                            {
                                currentLibVersion = currentLibVersion.Revision;
                            }
                        }
                    }
                }
            }
            ECDSASigningService.UnRegister();
        }

        /// <summary>
        /// Returns false when the revision has no signature or no public key can be found. The key
        /// comes from the revision's related library version, with the catalogue's public key as a
        /// fallback. Otherwise it returns the signing service's result, which may be null.
        /// </summary>
        private bool? IsVerified(ECDSASigningService signService, CAEXObject library, PublicLibraryCatalog.LibraryRevision revision)
        {
            if (String.IsNullOrEmpty(revision.Signature))
                return false;
            string publicKey = revision.RelatedLibraryVersion.PublicKey;
            if (String.IsNullOrEmpty(publicKey))
                publicKey = Service.LibraryCatalog.PublicKey;
            if (String.IsNullOrEmpty(publicKey))
                return false;

            return signService.VerifySignature(library, revision.Signature, publicKey);
        }

        private void ReportProgress(int value)
        {
            // Dispatcher.Invoke runs synchronously at Render priority, so the bar can be updated
            // from whichever thread reports progress.
            ProgressBar.Dispatcher.Invoke(() => ProgressBar.Value = value, System.Windows.Threading.DispatcherPriority.Render);
        }

    }
}
