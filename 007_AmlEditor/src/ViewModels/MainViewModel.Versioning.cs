/*
 * Creates new versions of AutomationML documents and their libraries, applies redirections to
 * external reference paths, and finds newer versions of referenced external documents. Both entry
 * points, CreateVersion for the open document and CreateLibraryVersions for an external one, show
 * the version selection dialog and unload the open file. They then set the static IsVersioning
 * flag and hand over to either the delta extension path or CreateDocumentVersionAsync.
 * InitializeExternals rebuilds ExternalReferenceFiles on the UI dispatcher. While IsVersioning is
 * set, or when update reporting is configured, it also calls CheckForUpdatedVersions and offers
 * the upgrade dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.Util;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.AmlObjects.Extensions;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Services.Interfaces;
using Aml.Engine.Services.Model;
using Aml.Engine.Streaming;
using Aml.Engine.Resources.Files;
using System.Threading.Tasks;
using System.Text.Json;
using System.ComponentModel;
using Aml.Engine.XML;

namespace Aml.Editor.ViewModels
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Returns false when the external document cannot be resolved, the dialog is cancelled or
        /// the open file is not unloaded. The resolved document is disposed when the using block
        /// ends, which is after the awaited versioning call has completed.
        /// </summary>
        private async Task<bool> CreateLibraryVersions(AMLExternalsViewModel externalFilesViewModel)
        {
            // Redirections are cleared and the document at this path is unloaded before resolving,
            // so the resolve below works on the path exactly as given.
            ReferenceResolverService.ClearRedirection();
            ReferenceResolverService.UnloadDocument(externalFilesViewModel.Path);

            // Item1 of the returned tuple is the document; null means the path could not be
            // resolved.
            using (CAEXDocument externalDocument = ReferenceResolverService.ResolveExternalDocument(externalFilesViewModel.Path, false).Item1)
            {
                if (externalDocument == null)
                {
                    return false;
                }

                var versionSelection = new VersionSelectionViewModel(externalDocument);
                new VersionSelectionDialog(versionSelection).ShowDialog();

                if (versionSelection.Result != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }

                // The open document must be unloaded before the versioning result replaces it; a
                // false result stops everything here.
                if (!UnloadFile(out _, false, true)) return false;
                // While this static flag is set, InitializeExternals runs the update check even
                // when EnableVersionUpdateReport is off.
                IsVersioning = true;

                bool success;
                // The delta path is chosen only when both flags are set; any other combination
                // creates a full document version.
                if (versionSelection.IsValidExtension && versionSelection.IsDeltaExtension)
                    success = await CreateLibraryExtendedDeltaVersions(externalFilesViewModel, externalDocument, versionSelection);
                else
                    success = await CreateDocumentVersionAsync(externalFilesViewModel, externalDocument, versionSelection);
                IsVersioning = false;
                return success;
            }
        }

        public RelayCommand<object> CreateDocumentVersionCommand
        {
            get
            {
                // The command is created on first access and then reused.
                return this._createDocumentVersionCommand ?? (this._createDocumentVersionCommand = new RelayCommand<object>(this.CreateVersionCommandExecute, this.CreateVersionCommandCanExecute));
            }
        }

        private bool CreateVersionCommandCanExecute(object obj)
        {
            // Enabled only when a document is loaded and its CAEXFile holds at least one library.
            return CAEXDocument?.CAEXFile?.Any() ?? false;
        }

        private async void CreateVersionCommandExecute(object arg)
        {
            // Command handlers cannot return a Task, so the task of CreateVersion is awaited
            // inside an async void handler.
            await CreateVersion();
        }


        /// <summary>
        /// Versions the document open in the editor and returns true only when the chosen
        /// versioning path succeeds.
        /// </summary>
        internal async Task<bool> CreateVersion()
        {
            var versionSelection = new VersionSelectionViewModel(CAEXDocument);
            new VersionSelectionDialog(versionSelection).ShowDialog();

            if (versionSelection.Result != System.Windows.Forms.DialogResult.OK)//Cancelled
            {
                return false;
            }

            // Saving to a stream and loading it again gives an independent copy, taken before the
            // document is unloaded below.
            CAEXDocument CAEXDocument1 = CAEXDocument.LoadFromStream(CAEXDocument.SaveToStream(true), false);
            
            // Work on a copy
            string path = FilePath;

            // A document without a file is saved first, so that the new version has a path it can
            // reference.
            if (path == NOFILE)
            {
                if (!SaveAMLFile("")) return false;
                path = FilePath;
            }
            else
            {
                // For a saved document, unloading yields the path of the file being versioned.
                if (!UnloadFile(out path, false, true)) return false;
            }

            var externalFilesViewModel = new AMLExternalsViewModel();
            if (!Uri.TryCreate(path, UriKind.Absolute, out Uri fileUri))
            {
                MessageBox.Show("Could not create a file URL for the saved file", "AMLEditor",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            externalFilesViewModel.Path = fileUri.ToString();
            // The copy gets the bare file name, Base.aml in the example, and the alias is derived
            // from that name's parts.
            CAEXDocument1.CAEXFile.FileName = Path.GetFileName(externalFilesViewModel.Path);
            AMLFileMetaModel fileModel = new AMLFileMetaModel(CAEXDocument1.CAEXFile.FileName, AMLFileContentType.Any);
            externalFilesViewModel.Alias = fileModel.AliasNameFromParts;
            IsVersioning = true;
            bool success;
            if (versionSelection.IsValidExtension && versionSelection.IsDeltaExtension)
                success = await CreateLibraryExtendedDeltaVersions(externalFilesViewModel, CAEXDocument1, versionSelection);
            else
                success = await CreateDocumentVersionAsync(externalFilesViewModel, CAEXDocument1, versionSelection);
            IsVersioning = false;
            return success;
        }

        /// <summary>
        /// Builds a new, otherwise empty document that references the base document as an
        /// extension. It adds one empty library per base library, each with a revision that points
        /// back to the base library. The result is saved under a versioned file name.
        /// </summary>
        private async Task<bool> CreateLibraryExtendedDeltaVersions(AMLExternalsViewModel externalFilesViewModel, CAEXDocument externalDocument, VersionSelectionViewModel versionSelection)
        {
            // Externals are not initialized while the new document is created; they are
            // initialized once, explicitly, after the references are in place.
            SkipInitializeExternals = true;
            CreateNewDocument();
            // The editor meta information of the fresh document is removed, so that only the
            // entries written below end up in the new file.
            MetaDataInformationViewModel.DeleteAmlEditorMetaInformation(CAEXDocument.CAEXFile);
            SkipInitializeExternals = false;

            var referencedDocument = CAEXDocument;
            // Non-version references of the base are copied, so that the new document can resolve
            // the same externals as its base.
            foreach (var source in externalDocument.CAEXFile.ExternalReference)
            {
                if (!source.IsVersionReference)
                {
                    referencedDocument.CAEXFile.ExternalReference.Import(source);
                }
            }
            // The base document itself is referenced with Version "Extension"; this is what
            // IsExtensionReference finds below.
            referencedDocument.CAEXFile.ExternalReference.Append(
                ("Alias", externalFilesViewModel.Alias),
                ("Path", externalFilesViewModel.Path),
                ("Version", "Extension")
            );
            // With isExtension true, the update report names extended references as such.
            InitializeExternals(referencedDocument, true);
            var extensionRef = referencedDocument.CAEXFile.ExternalReference.First(e => e.IsExtensionReference);
            // If a reference copied from the base comes before the appended one, First returns it
            // and its path differs; the libraries are then taken from the document at that path.
            if (extensionRef.Path != externalFilesViewModel.Path)
            {
                // Reload the external document from the extended document
                var extendedDoc = ReferenceResolverService.ResolveExternalDocument(extensionRef.Path, false).Item1;
                if (extendedDoc != null)
                    externalDocument = extendedDoc;
            }
            // The file model starts from the base file name; setting Version and Extension makes
            // FileNameFromParts produce the name of the new file.
            var fileModel = new AMLFileMetaModel(externalDocument.CAEXFile.FileName, AMLFileContentType.Any);
            fileModel.Version = versionSelection.NewVersion;
            fileModel.Extension = versionSelection.ExtensionText;

            var file = externalDocument.CAEXFile.AMLFile();
            BeginTransaction("Create Document extended Delta Version");
            foreach (var externalLibrary in externalDocument.CAEXFile)
            {
                // The selection must list each base library by name, otherwise First throws.
                var versionInfo = versionSelection.Libraries.First(l => l.LibraryName == externalLibrary.Name);
                // Only an empty library of the same tag is created, so for example a base
                // RoleClassLib yields an empty RoleClassLib with the extended name and no classes.
                ICAEXLibrary library = CAEXElementFactory.Create(referencedDocument, externalLibrary.TagName) as ICAEXLibrary;
                library.Name = versionInfo.LibraryNameExtended;
                // Import returns the library as held by the new document, and the following edits
                // are made on that instance.
                library = referencedDocument.CAEXFile.Import(library as CAEXWrapper) as ICAEXLibrary;
                RevisionType revision = library.New_Revision(DateTime.Now, Environment.UserName);
                library.Version = versionInfo.NewVersion;
                // OldVersion links the delta library to the base library through the alias of the
                // extension reference.
                revision.OldVersion = externalLibrary.ExternalPath(extensionRef.Alias);
                revision.MakeExtension(versionSelection.ExtensionText);
            }
            // Looks for the base file's meta information whose WriterVendorURL ends with the base
            // file name.
            var baseMetaInfo = file.GetMetaInformation().FirstOrDefault(s => !string.IsNullOrEmpty(s.WriterVendorURL) && s.WriterVendorURL.EndsWith(externalDocument.CAEXFile.FileName));
            var metaFile = referencedDocument.CAEXFile.AMLFile();

            var did = new Aml.Editor.ViewModels.Publication.DocumentIdentification(fileModel, referencedDocument);
            // The file name is set before ProvideSourceDocumentInformation reads the document.
            referencedDocument.CAEXFile.FileName = fileModel.FileNameFromParts + ".aml";
            did.ProvideSourceDocumentInformation(referencedDocument, fileModel.ContentType, out string sourceDocumentIdentification, out string sourceDocumentRevision, out string vendorUrl, out string writerVendor, out string writerVendorId);

            // The identification of the new document is written first; one of the branches below
            // then adds a second entry describing the base.
            metaFile.SetMetaInformation(
                    sourceDocumentIdentification,
                    writerVendor,
                    vendorUrl,
                    writerVendorId,
                    sourceDocumentRevision,
                    sourceDocumentRevision,
                    XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Unspecified),
                    "",
                    "");
            // Meta information found in the base file is carried over field by field.
            if (baseMetaInfo != null)
            {
                metaFile.SetMetaInformation(
                    baseMetaInfo.WriterName,
                    baseMetaInfo.WriterID,
                    baseMetaInfo.WriterVendor,
                    baseMetaInfo.WriterVendorURL,
                    baseMetaInfo.WriterVersion,
                    baseMetaInfo.WriterVendor,
                    baseMetaInfo.LastWritingDateTime,
                    baseMetaInfo.WriterProjectTitle,
                    baseMetaInfo.WriterProjectID);
            }
            else
            {
                // Without a matching entry, the base identification is derived from the base
                // document itself. Project title and ID come from its first meta entry, or stay
                // null when there is none.
                var firstMetaInfo = file.GetMetaInformation().FirstOrDefault();
                var baseFileModel = new AMLFileMetaModel(externalDocument.CAEXFile.FileName, AMLFileContentType.Any);
                var baseDid = new Aml.Editor.ViewModels.Publication.DocumentIdentification(baseFileModel, externalDocument);
                baseDid.ProvideSourceDocumentInformation(externalDocument, baseFileModel.ContentType, out sourceDocumentIdentification, out sourceDocumentRevision, out vendorUrl, out writerVendor, out writerVendorId);

                metaFile.SetMetaInformation(
                    sourceDocumentIdentification,
                    writerVendor,
                    vendorUrl,
                    writerVendorId,
                    sourceDocumentRevision,
                    sourceDocumentRevision,
                    XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Unspecified),
                    firstMetaInfo?.WriterProjectTitle,
                    firstMetaInfo?.WriterProjectID);
            }

            // Closes the transaction opened above, so the library and meta information changes
            // form a single transaction.
            EndTransaction();

            // Library signatures are updated only after the new file has been saved successfully.
            if (SaveVersion(fileModel))
            {
                await Instance.UpdateLibrarySignaturesAsync(CAEXDocument, false);
                return true; ; // Success
            }
            return false;
        }

        public static bool IsVersioning { get; set; }

        private bool TransformationProtocol(IAMLEditionTransform transformer, string message, Aml.Editor.Views.Controls.LogViewer logViewer)
        {
            // Error messages are logged in error style and return false, so that the caller can
            // stop the transformation; all other messages return true.
            if (transformer.IsError(message))
            {
                logViewer.WriteLine(message, Aml.Editor.Views.Controls.StringStyleEnum.errorText);
                return false;
            }
            else
            {
                logViewer.WriteLine(message);
                return true;
            }
        }

        /// <summary>
        /// Gives every class of the library a new version and a revision pointing at its old
        /// location. Libraries of other types match no case, so no class is changed.
        /// </summary>
        private void CreateClassVersions(CAEXObject library, string alias, VersionSelectionViewModel versionSelection)
        {
            // The library gets a fresh ID when it has none.
            if (string.IsNullOrWhiteSpace(library.ID)) library.ID = CAEXObject.NewGUID;


            IEnumerable<IClassWithBaseClassReference> classes = Array.Empty<IClassWithBaseClassReference>();

            switch (library)
            {
                case RoleClassLibType:
                    classes = library.Descendants<RoleFamilyType>();
                    break;
                case InterfaceClassLibType:
                    classes = library.Descendants<InterfaceFamilyType>();
                    break;
                case SystemUnitClassLibType:
                    classes = library.Descendants<SystemUnitFamilyType>();
                    break;
                case AttributeTypeLibType:
                    classes = library.Descendants<AttributeFamilyType>();
                    break;
            }
            foreach (var cl in classes)
            {
                RevisionType revision = cl.New_Revision(DateTime.Now, Environment.UserName);
                // When no version can be read, 1.0.0 is used. Example: 2.3.4 becomes 2.4.0 with
                // IncrementMinor and 2.3.5 without it.
                var currentVersion = cl.SemanticVersion("1.0.0") ?? new Engine.Resources.Files.SemanticVersion(1, 0, 0);
                Engine.Resources.Files.SemanticVersion newVersion;
                if (versionSelection.IncrementMinor)
                {
                    newVersion = new Engine.Resources.Files.SemanticVersion(currentVersion.Version.Major, currentVersion.Version.Minor + 1, 0);
                }
                else
                {
                    newVersion = new Engine.Resources.Files.SemanticVersion(currentVersion.Version.Major, currentVersion.Version.Minor, currentVersion.Version.Build + 1);
                }
                cl.Version = newVersion.ToNormalizedString();
                if (string.IsNullOrWhiteSpace(cl.ID)) cl.ID = CAEXObject.NewGUID;
                // OldVersion is the alias, an @ and the CAEX path of the class, for example
                // BaseLib@RoleLib/Robot.
                revision.OldVersion = $"{alias}{'@'}{cl.CAEXPath()}";
            }
        }

        /// <summary>
        /// Saves under the name built from the model's parts plus ".aml" and, on success, stores
        /// the absolute URI of the saved file in the model.
        /// </summary>
        private bool SaveVersion(AMLFileMetaModel fileModel)
        {
            if (!Instance.SaveAMLFile(fileModel.FileNameFromParts + ".aml"))
            {
                return false;
            }
            fileModel.URL = new Uri(Instance.FilePath, UriKind.Absolute).ToString();
            return true;
        }

        /// <summary>
        /// Rebuilds the redirection set in three stages. Server profile *.redirect.json files are
        /// applied first, then the global redirections, and finally the local Redirections.json in
        /// folder. The first two stages also rewrite matching external reference paths, while the
        /// local file only registers redirections.
        /// </summary>
        private void DeserializeRedirections(CAEXDocument document, string folder)
        {
            var pathUpdated = false;
            void ChangeExternalPath(KeyValuePair<string, string> redirection)
            {
                // Only the first reference whose path matches the redirection key is changed.
                var externalReference = document.CAEXFile.ExternalReference.FirstOrDefault(l => l.PathAreEqual(redirection.Key));
                if (externalReference != null)
                {
                    externalReference.Path = redirection.Value;
                    pathUpdated = true; // Success
                }
            }


            void LoadRedirections(string jsonFile, bool updateExternals, bool fromFile)
            {
                // Each JSON entry maps an ExternalAddress to a RedirectionAddress.
                List<ExternalRedirection> redirections = JsonSerializer.Deserialize<List<ExternalRedirection>>(File.ReadAllText(jsonFile));

                foreach (var redirection in redirections)
                {
                    if (fromFile)
                    {
                        // check if redirection address is valid
                        if (!File.Exists(Path.Combine(Path.GetDirectoryName(FilePath), redirection.RedirectionAddress)))
                            continue; // don't create redirection
                    }
                    ReferenceResolverService?.SetRedirection(redirection.ExternalAddress, redirection.RedirectionAddress);
                    if (updateExternals)
                        ChangeExternalPath(new KeyValuePair<string, string>(redirection.ExternalAddress, redirection.RedirectionAddress));
                }
            }

            // Without a resolver service nothing is registered, but the reference paths are still
            // changed.
            ReferenceResolverService?.ClearRedirection();
            var folderInfo = new DirectoryInfo(AMLUtils.ServerProfileFolder);
            // Without a server profile folder only the global and local redirections are applied.
            if (folderInfo.Exists)
            {
                foreach (var redirectionFile in folderInfo.EnumerateFiles("*.redirect.json"))
                {
                    LoadRedirections(redirectionFile.FullName, true, false);
                }
            }
            foreach (var redirection in StartPageViewModel.GlobalRedirections)
            {
                ReferenceResolverService?.SetRedirection(redirection.Key, redirection.Value);
                ChangeExternalPath(redirection);
            }

            var localRedirectionFilename = Path.Combine(folder, "Redirections.json");
            if (File.Exists(localRedirectionFilename))
            {
                LoadRedirections(localRedirectionFilename, false, true);
            }

            // The status text is set only when at least one reference path was actually changed.
            if (pathUpdated)
                StatusText = $"External reference paths in {document.CAEXFile.FileName} have been redirected!";
        }

        public ICommand CheckUpdateCommand
        {
            get
            {
                return _checkUpdateCommand ?? (_checkUpdateCommand =
                    new RelayCommand<object>(CheckUpdateCommandExecute, CheckUpdateCommandCanExecute));
            }
        }

        /// <summary>
        /// Recomputes the available versions and shows the update dialog only when at least one
        /// reference has a newer version.
        /// </summary>
        private void CheckUpdateCommandExecute(object parameter)
        {
            CheckForUpdatedVersions(CAEXDocument, ExternalReferenceFiles);
            if (ExternalReferenceFiles.All(e => e.NewVersions.Count == 0))
            {
                MessageBox.Show("You use the latest versions of available libraries", "AMLEditor",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var updateViewModel = new VersionUpdateViewModel(ExternalReferenceFiles);
            new VersionUpdateDialog(updateViewModel).ShowDialog();
        }

        private bool CheckUpdateCommandCanExecute(object parameter)
        {
            // Needs a loaded document with at least one external reference that is not a
            // container.
            return CAEXDocument != null && ExternalReferenceFiles.Count > 0 && !IsContainer;
        }

        /// <summary>
        /// When set, InitializeExternals skips the update check entirely.
        /// </summary>
        internal static bool NoUpgrades { get; set; }

        /// <summary>
        /// Runs synchronously on the UI dispatcher. A null document unloads the views of all
        /// references and empties the list. Any other document gets a fresh list of its non-version
        /// references, followed by the optional update check.
        /// </summary>
        internal void InitializeExternals(CAEXDocument document, bool isExtension = false)
        {
            View.Dispatcher.Invoke(() =>
            {
                if (document == null)
                {
                    if (ExternalReferenceFiles != null)
                    {
                        foreach (var doc in ExternalReferenceFiles)
                        {
                            UnloadExternalViews(doc);
                        }

                        ExternalReferenceFiles?.Clear();
                    }
                }
                else
                {
                    // A new collection is assigned, and the property notifications at the end
                    // refresh the bindings.
                    ExternalReferenceFiles = new();
                    foreach (var externalReference in document.CAEXFile.ExternalReference)
                    {
                        if (externalReference.IsVersionReference)
                            continue;
                        var externalFile = new ExternalReferenceViewModel(externalReference);
                        ExternalReferenceFiles.Add(externalFile);
                    }

                    if (AlwaysViewExternals)
                    {
                        // Load all external documents
                        View.Dispatcher.InvokeAsync(async () =>
                        {
                            // Load all external references and update CheckUpdate status
                            await LoadAllExternalsAsync();
                        });
                    }

                }
                // The upgrade prompt needs a document, upgrades not suppressed, reporting or
                // versioning active, and no container.
                if ((document != null) && !NoUpgrades)
                {
                    if (AMLConfig.EnableVersionUpdateReport || IsVersioning)
                    {
                        if (!IsContainer)
                        {
                            CheckForUpdatedVersions(document, ExternalReferenceFiles);
                            var status = new StringBuilder();
                            var labelsWithNewVersions = 0;
                            foreach (var reference in ExternalReferenceFiles)
                            {
                                if (reference.NewVersions.Count > 0)
                                {
                                    labelsWithNewVersions++;
                                    if (reference.ExternalReference.IsExtensionReference & isExtension)
                                    {
                                        status.AppendLine($"A new version for the extended {reference.Name} is available.");
                                    }
                                    else
                                    {
                                        status.AppendLine($"A new version for {reference.Name} is available.");
                                    }
                                }
                            }

                            // For example, two references with newer versions give two lines and
                            // the plural question; a single one gives the singular question.
                            if (labelsWithNewVersions > 0)
                            {
                                if (labelsWithNewVersions > 1)
                                {
                                    status.AppendLine("Would you like to upgrade to new versions?");
                                }
                                else
                                {
                                    status.AppendLine("Would you like to upgrade to the new version?");
                                }

                                if (MessageBox.Show(status.ToString(), "AMLEditor",
                                    MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                                    MessageBoxResult.Yes)
                                {
                                    var updateViewModel = new VersionUpdateViewModel(ExternalReferenceFiles);
                                    new VersionUpdateDialog(updateViewModel).ShowDialog();
                                }
                            }
                        }
                    }
                }
                RaisePropertyChanged(nameof(HasExternals));
                RaisePropertyChanged(nameof(ExternalReferenceFiles));
                RaisePropertyChanged(nameof(CanShowExternals));
            });
        }

        /// <summary>
        /// Fills NewVersions of each reference with newer documents of the same AutomationML
        /// edition that are not archived.
        /// </summary>
        private void CheckForUpdatedVersions(CAEXDocument document, ObservableCollection<ExternalReferenceViewModel> externalReferenceFiles)
        {
            string docEdition = document.AutomationMLVersion().AMLEditionStringFromVersion();

            // Follows the version chain: every newly found version is searched again for its own
            // newer versions.
            void FindNewVersions(ExternalReferenceViewModel externalReference, string path)
            {
                // now add new versions
                var documentPaths = DocumentStreaming.NewDocumentVersions(path);
                foreach (var documentPath in documentPaths)
                {
                    var model = new AMLFileMetaModel(documentPath, AMLFileContentType.Any);
                    if (model.Edition != docEdition) continue;
                    if (ViewModels.LibraryServer.AMLLibraryServerConfiguration.IsArchived(documentPath))
                        continue;

                    // The check by file name avoids duplicates and ends the recursion when a
                    // version is reached a second time.
                    if (!externalReference.NewVersions.Any(e => e.NewVersion.FileName == model.FileName))
                    {
                        externalReference.NewVersions.Add(new VersionUpdateViewModel.DocVersion(externalReference, model));
                        FindNewVersions(externalReference, documentPath);
                    }
                }
            }

            // Pairs each reference with the reference its path extends, which may be null.
            var extensions = externalReferenceFiles.Select(e => (vm: e, ExtRef: AMLExternalsViewModel.ExtensionReference(e.ExternalReference.Path))).ToList();
            foreach (var extRef in externalReferenceFiles)
            {
                // check that the file is not a extension
                if (extensions.Any(e => e.ExtRef?.Path == extRef.ExternalReference.Path))
                    continue;
                extRef.NewVersions.Clear();
                var path = extRef.ExternalReference.Path;
                FindNewVersions(extRef, path);
            }
        }
    }
}
