/*
 * Connects the main view model to content outside the open document: external reference libraries,
 * container packages, library-server files and download pages listed on the start page. An
 * external reference enters ExternalReferenceFiles through UpdateExternalReferenceList, has its
 * document resolved and its libraries shown by LoadExternalsAsync, and is torn down through
 * CloseExternalViews, UnloadExternalViews and UnloadExternalView. The same partial class also
 * switches the open document between CAEX 2.15 and 3.0, keeps a single active library tree through
 * ActiveHierarchy, and wires undo and zoom commands. Most views are refreshed by raising
 * property-change notifications by name after the shared collections change.
 */
using Aml.Editor.Logger;
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.PlugInManager.Web;
using Aml.Editor.Util;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Editor.Views;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Files;
using Aml.Toolkit.ViewModel;
using Infragistics.Windows.DockManager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Cursor = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;
using File = System.IO.File;
using Path = System.IO.Path;

namespace Aml.Editor.ViewModels
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// </summary>
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Returns true only when the page was read and every matching library type was passed to
        /// Download; it returns false when offline, when the connectivity probe fails, when
        /// LibTypes is null, on cancellation, or on any other exception, which is logged.
        /// </summary>
        private async Task<bool> SearchAutomationMLPage(string webPage, CancellationToken ct)
        {
            try
            {
                if (IsOffline || !await WebAccess.CheckInternetConnectivity(webPage, 1000))
                {
                    return false;
                }
                // The connectivity probe can take a while, so cancellation is checked again before
                // the download starts.
                ct.ThrowIfCancellationRequested();

                using var client = new HttpClient();

                var stream = await client.GetStreamAsync(webPage, ct);
                var doc = new HtmlAgilityPack.HtmlDocument();
                doc.Load(stream);

                doc.DocumentNode.SelectNodes("//h2");
                // Each download entry on the page is a div whose class is exactly download-single;
                // its description paragraph is matched against the library types below.
                var downloads = doc.DocumentNode.SelectNodes("//div[@class='download-single']");

                if (Instance.LibTypes == null) return false;

                // LibTypes holds (tag, info) pairs copied from the start page configuration in
                // StartPageViewModel_ConfigurationIsLoaded.
                foreach (var (tag, info) in Instance.LibTypes)
                {
                    // The trailing space keeps tags from matching longer words: with tag "AML" the
                    // name is "AML ", so "AML Library" matches but "AMLX Library" does not. A
                    // description that starts with info matches too.
                    var name = tag.Trim() + " ";

                    var nodes = downloads
                                      .Select(n => n.SelectSingleNode(".//p[@class='description']"))
                                      .Where(n => n.InnerText.StartsWith(name) || n.InnerText.StartsWith(info))
                                      .ToList();
                    await Download(nodes, info, ct);
                }

                return true;
            }
            catch (OperationCanceledException)
            {
                return false; // canceled silently
            }
            catch (Exception e)
            {
                LoggerService.GetTextLogger()?.WriteException(e);
                return false;
            }
        }

        /// <summary>
        /// Starts one SearchAutomationMLPage task per configured tool page, all sharing one token,
        /// and waits until every task has finished before updating the import state.
        /// </summary>
        private async Task SearchForAutomationMlFiles()
        {
            var cts = new CancellationTokenSource();
            var ct = cts.Token;
            IsLoadingFromCloud = true;
            var tasks = new List<Task<bool>>();
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // With no pages configured, default settings are loaded first so the loop below
                // has pages to search.
                if (StartPageViewModel.AMLToolPages.Count == 0)
                {
                    MessageViewModel.StartData.LoadDefaultSettings();
                }
                // The page list is copied with ToList before the tasks are started.
                StartPageViewModel.AMLToolPages.ToList().ForEach(page =>
                {
                    tasks.Add(SearchAutomationMLPage(page, ct));
                });
                // Awaiting on the captured context keeps the remaining lines on the UI thread.
                await Task.WhenAll(tasks);
            }
            catch (Exception e)
            {
                LoggerService.GetTextLogger()?.WriteException(e);
            }

            // The cursor and loading flag are reset after the try block, so this also happens when
            // WhenAll throws.
            Cursor.Current = Cursors.Default;

            IsLoadingFromCloud = false;
            // Import is enabled only when _automationMlFiles exists and is not empty after all
            // searches have finished; RaiseCanExecuteChanged then makes bound controls query the
            // command again.
            CanImportFromAutomationML = _automationMlFiles != null && !_automationMlFiles.IsEmpty;
            _importFromAMLCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        ///   Gets called when an the SelectedElements property of an library changed. Sets the navigator property to the first item in the list
        /// </summary>
        private AMLNodeViewModel Select(AMLNodeViewModel node)
        {
            UpdateBindings();

            return node;
        }

        private bool SetAMLDefaultApplicationCommandCanExecute(object parameter) => true;

        private void SetAMLDefaultApplicationCommandExecute(object parameter)
        {
            // The false argument is passed straight to RegistryHandler; this command can always
            // execute.
            RegistryHandler.CheckAndCreateRegistryKeys(false);
        }

        /// <summary>
        ///   Gets called when the configuration of the start page has been loaded
        /// </summary>
        private void StartPageViewModel_ConfigurationIsLoaded(object sender, EventArgs e)
        {
            // Only a StartPageViewModel sender is handled; any other sender is ignored.
            if (sender is StartPageViewModel model)
            {
                // New collections are built instead of reusing the model's, and property changes
                // are raised by name so bound views pick up the new instances.
                WebPages = new ObservableCollection<NavigationItem>(model.WebPages);
                HelpPages = new ObservableCollection<NavigationItem>(model.HelpPages);
                LibTypes = new ObservableCollection<(string, string)>(model.LibraryTypes);
                RaisePropertyChanged("HelpPages");
                RaisePropertyChanged("WebPages");
                RaisePropertyChanged("LibTypes");
            }
        }

        /// <summary>
        /// Called when the CAEX 3 setting changes; it transforms the open document to the selected
        /// schema, or puts the setting back when the user declines or the transformation step
        /// fails.
        /// </summary>
        private void Switch()
        {
            // _donotSwitch is set while the setting is being put back, so a call that arrives
            // during that write returns at once and does not start another transformation.
            if (_donotSwitch)
            {
                return;
            }

            if (CAEX3Enabled)
            {
                // Nothing needs to happen when there is no document or it already uses CAEX 3.
                if (CAEXDocument != null && !DocumentExists_CAEX3)
                {
                    if (UpgradeResponse() && TransformDocument(CAEXDocument))
                    {
                        return;
                    }

                    // Declined or failed: the setting is returned to CAEX 2.15 so it matches the
                    // document that is still open.
                    _donotSwitch = true;
                    AMLConfig.Instance.SetPropertyValue("EnableCAEX3", false);
                    _donotSwitch = false;
                }
            }
            else if (CAEXDocument != null && DocumentExists_CAEX3)
            {
                if (DowngradeResponse() && TransformDocument(CAEXDocument))
                {
                    return;
                }

                _donotSwitch = true;
                AMLConfig.Instance.SetPropertyValue("EnableCAEX3", true);
                _donotSwitch = false;
            }
        }

        /// <summary>
        /// Returns false only when the current, modified document has to be saved first and
        /// SaveAsCurrentAMLFileToDisk returns false. In every other case it returns true, also when
        /// the transformation gave no new document and the message box is shown.
        /// </summary>
        private bool TransformDocument(CAEXDocument document)
        {
            if (document == CAEXDocument && IsModified && !SaveAsCurrentAMLFileToDisk("")) return false;

            // The target schema follows the new value of CAEX3Enabled: CAEX 3.0 when it is set,
            // CAEX 2.15 otherwise.
            var result = TransformationService.TransformTo(
                document, 
                CAEX3Enabled
                    ? CAEXDocument.CAEXSchema.CAEX3_0
                    : CAEXDocument.CAEXSchema.CAEX2_15);

            // A result counts as transformed only when it is non-null and its schema differs from
            // the source; the old file is unloaded before CAEXDocument is replaced.
            if (result != null && result.Schema != document.Schema)
            {
                UnloadFile(out _, false, true);
                CAEXDocument = result;
            }
            else
            {
                MessageBox.Show("Transformation not successfull", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            return true;
        }

        private bool UndoCommandCanExecute(object parameter)
        {
            return CanUndo;
        }

        /// <summary>
        /// After undo, library signatures are updated, because the undone change may have touched
        /// library content.
        /// </summary>
        private async void UndoCommandExecute(object parameter)
        {
            UndoRedoService.Undo(CAEXDocument);

            // update signature if necessary
            await UpdateLibrarySignaturesAsync(null, false);
        }

        private void UndoRedoService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateBindings();
        }

        /// <summary>
        /// Returns defaultName when no external reference alias equals it; otherwise it returns the
        /// name with its trailing digits stripped plus one more than the largest number used by
        /// aliases sharing that stem.
        /// </summary>
        private string UniqueAlias(string defaultName)
        {
            var digits = new[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            var strippedDefaultName = defaultName.TrimEnd(digits);
            var refs = CAEXDocument.CAEXFile.ExternalReference;
            var isUnique = true;
            // Returns early because Max throws on an empty sequence.
            if (refs.Count == 0)
            {
                return defaultName;
            }

            // The selector also sets isUnique, and Max runs it for every reference, so isUnique
            // reflects all aliases once Max returns.
            var maxPostfix = refs.Max(element =>
            {
                var name = element.Alias;
                if (name == defaultName)
                {
                    isUnique = false;
                }

                // All trailing digits are stripped. Example: defaultName "Lib1" with aliases
                // "Lib", "Lib1" and "Lib3" gives stem "Lib" and numbers 0, 1 and 3; "Lib1" is
                // taken, so the result is "Lib4".
                var strippedName = name.TrimEnd(digits);
                if (strippedName != strippedDefaultName)
                {
                    return 0;
                }

                var num = 0;
                var extension = name.Remove(0, strippedName.Length);
                if (extension.Length > 0)
                {
                    // The suffix is made only of digits, but one beyond the Int32 range makes
                    // Convert.ToInt32 throw an OverflowException.
                    num = Convert.ToInt32(extension);
                }

                return num;
            });
            return isUnique ? defaultName : strippedDefaultName + (maxPostfix + 1);
        }

        /// <summary>
        ///   Unloads the document and all related views
        /// </summary>
        /// <param name="document"></param>
        private void UnloadDocument(CAEXDocument document)
        {
            View.Dispatcher.Invoke(() => LibrarySignature?.UnloadAll());

            ReferenceResolverService?.ClearRedirection();

            document?.Unload();
        }

        private bool UpgradeResponse()
        {
            // An empty CAEX file is upgraded without asking, because it has no content to lose.
            if (CAEXDocument != null && CAEXDocument.CAEXFile.IsEmpty)
            {
                return true;
            }

            return MessageBox.Show(
                "Your document is based on CAEX 2.15. Do you want to carry out a transformation to CAEX 3.0?",
                "AMLEditor",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Enabled while ZoomFactor is above ZoomMinimum; executing subtracts LargeZoomChange and
        /// stores the result through AMLConfig.
        /// </summary>
        private bool ZoomInCommandCanExecute(object parameter)
        {
            return ZoomFactor > ZoomMinimum;
        }

        private void ZoomInCommandExecute(object parameter)
        {
            var factor = ZoomFactor - LargeZoomChange;
            AMLConfig.Instance.SetPropertyValue("ZoomFactor", factor);
        }

        /// <summary>
        /// Enabled while ZoomFactor is below ZoomMaximum; executing adds LargeZoomChange.
        /// </summary>
        private bool ZoomOutCommandCanExecute(object parameter)
        {
            return ZoomFactor < ZoomMaximum;
        }

        private void ZoomOutCommandExecute(object parameter)
        {
            var factor = ZoomFactor + LargeZoomChange;
            AMLConfig.Instance.SetPropertyValue("ZoomFactor", factor);
        }

        /// <summary>
        /// Downloads a container from the read-only library server into the temp folder under the
        /// server file's name and opens it from there. Any error is logged and shown in a message
        /// box.
        /// </summary>
        private async Task LoadContainerAsync(AMLFileMetaModel fileModel)
        {
            try
            {
                var library = await AMLLibraryServerConfiguration.ReadOnlyServer.GetLibraryService();
                // Without a library service nothing is downloaded or loaded.
                if (library == null) return;

                var stream = await library.GetStreamAsync(fileModel.URL);
                var tempDir = Path.GetTempPath();
                var fileName = Path.GetFileName(fileModel.FilePath);
                var containerFilePath = Path.Combine(tempDir, fileName);

                // File.Create replaces any earlier temp file with the same name.
                using (var fileStream = File.Create(containerFilePath))
                {
                    await stream.CopyToAsync(fileStream);
                    stream.Close();
                    fileStream.Close();
                }

                // The file is loaded only after the using block has closed it, so the copied data
                // is complete on disk.
                Instance.LoadContainer(containerFilePath, true);
            }
            catch (Exception e)
            {
                LoggerService.GetTextLogger().WriteException(e);
                MessageBox.Show(e.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Saves an external document into the external library folder next to the current file.
        /// Example: current file C:\Work\Plant.aml and external file name Lib.aml give
        /// C:\Work\&lt;ExternalLibFolderName&gt;\Lib.aml.
        /// </summary>
        internal void SaveExternal(CAEXDocument externalDocument)
        {
            // Nothing is saved while the document has no real path (empty or NOFILE), because the
            // target folder is derived from it.
            if (string.IsNullOrEmpty(FilePath) || FilePath == NOFILE || externalDocument?.CAEXFile == null)
            {
                return;
            }

            var path = Path.Combine(ExternalLibFolderName, externalDocument.CAEXFile.FileName);

            var absolutePath = Path.Combine(Path.GetDirectoryName(FilePath), path);

            var dir = Path.GetDirectoryName(absolutePath);
            // The external library folder is created on first use.
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            externalDocument.SaveToFile(absolutePath, true);
        }

        /// <summary>
        /// Only one library tree is active at a time; setting a new one deactivates the others and
        /// clears their selections.
        /// </summary>
        public AMLLibraryViewModel ActiveHierarchy
        {
            get { return _activeHierarchy; }
            set
            {
                // inUse blocks re-entry while the other libraries are being changed; null and the
                // current value are ignored.
                if (inUse || _activeHierarchy == value || value == null)
                {
                    return;
                }

                inUse = true;
                // When the attribute tree is chosen, the other libraries and externals keep their
                // state.
                if (value != AttributeTree)
                {
                    // Only the first five entries of Libraries are handled here.
                    for (var i = 0; i < 5; i++)
                    {
                        if (Libraries[i] != value)
                        {
                            Libraries[i].IsActive = false;
                            // ClearSelections runs while RaiseNotifySelection is false, and the
                            // flag is set back to true afterwards.
                            Libraries[i].RaiseNotifySelection = false;
                            Libraries[i].ClearSelections();
                            Libraries[i].RaiseNotifySelection = true;
                        }
                    }

                    var externalFiles = ExternalReferenceFiles;
                    if (externalFiles != null)
                    {
                        for (var j = 0; j < externalFiles.Count; j++)
                        {
                            // Each external reference view is given the new value so that it can
                            // deactivate its own library views.
                            externalFiles[j].MakeInactive(value);
                        }
                    }
                }

                // IsActive and UpdateBindings are applied only when Set reports a change.
                if (Set(ref _activeHierarchy, value, "ActiveHierarchy"))
                {
                    _activeHierarchy.IsActive = true;
                    UpdateBindings();
                }

                inUse = false;
            }
        }

        public bool AllowShowExternals => AMLConfig.ResolveExternals;

        public AMLExternalsViewModel AMLExternalModels
        {
            get => _aMLExternalModels;
            set => Set(ref _aMLExternalModels, value, "AMLExternalModels");
        }

        public AMLAttributeTreeViewModel AttributeTree
        {
            // The attribute tree lives in the Libraries slot AR, so setting this property replaces
            // that slot.
            get => Libraries[AR] as AMLAttributeTreeViewModel;
            set => Libraries[AR] = value;
        }

        public AMLLibraryViewModel AttributeTypeLib => Libraries[AT];

        /// <summary>
        /// The externals node is shown only when the document has external references and the
        /// configuration allows externals to be resolved.
        /// </summary>
        public bool CanShowExternals => HasExternals && AllowShowExternals;

        public bool HasExternals => ExternalReferenceFiles?.Any() ?? false;

        public AMLLibraryViewModel InstanceHierarchy => Libraries[IH];

        public AMLLibraryViewModel InterfaceClassLib => Libraries[IC];

        public RelayCommand<object> LoadExternalFileCommand { get; private set; }

        public RelayCommand<object> ReferenceToAMLCommand { get; private set; }

        public RelayCommand<object> ReferenceToFileCommand { get; private set; }

        public RelayCommand<object> ReferenceToServerCommand { get; private set; }

        public AMLLibraryViewModel RoleClassLib => Libraries[RC];

        /// <summary>
        /// An empty tooltip is returned while externals can be shown.
        /// </summary>
        public string ShowExternalsToolTip => CanShowExternals ? "" : "No externals are referenced in this document";

        public AMLLibraryViewModel SystemUnitClassLib => Libraries[SC];

        /// <summary>
        /// Returns the set of CAEX element names a library tree shows, chosen by tag name, and null
        /// for any other tag.
        /// </summary>
        internal static HashSet<string> LibTemplate(string caexTagname)
        {
            switch (caexTagname)
            {
                case "SystemUnitClassLib":
                    // These two cases copy their template before removing InternalLink, so the
                    // shared template keeps it; the other cases return the template sets
                    // themselves.
                    var systemUnitClassLibTemplate = AMLTreeViewTemplate.CompleteSystemUnitClassLibTree.ToHashSet();
                    systemUnitClassLibTemplate.Remove("InternalLink");
                    return systemUnitClassLibTemplate;
                case "RoleClassLib":
                    return AMLTreeViewTemplate.ExtendedRoleClassLibTree;
                case "InstanceHierarchy":
                    var instanceHierarchyTemplate = new HashSet<string>(AMLTreeViewTemplate.CompleteInstanceHierarchyTree);
                    instanceHierarchyTemplate.Remove("InternalLink");
                    return instanceHierarchyTemplate;
                case "InterfaceClassLib":
                    return AMLTreeViewTemplate.InterfaceClassLibTree;
                case "AttributeTypeLib":
                    return AMLTreeViewTemplate.AttributeTypeLibTree;
                case "Attribute":
                    return new HashSet<string> { "Attribute" };
                default:
                    return null;
            }
        }

        /// <summary>
        ///   Loads referenced document from container package when available.
        /// </summary>
        /// <returns>
        ///   Returns the loaded document if the package part is available, otherwise null
        /// </returns>
        internal static CAEXDocument LoadPackagePart(string referencePath)
        {
            var container = Instance?.AMLContainerEditor;
            if (container == null)
            {
                return null;
            }

            if (!container.AMLContainerParts.TryGetValue(referencePath, out var editor))
            {
                return null;
            }

            if (editor.PackagePart == null)
            {
                return null;
            }

            // The part stream is opened read-only and disposed once the document has been loaded
            // from it.
            using var stream = editor.PackagePart.GetStream(FileMode.Open, FileAccess.Read);
            return CAEXDocument.LoadFromStream(stream, false);
        }

        internal string ExternalLibFolder(string directory) => Path.Combine(directory, ExternalLibFolderName);

        internal void LibrarySelectionChanged(object sender, AmlNodeEventArgs e)
        {
            PropagateSelectionEventToPlugins(e.Source?.CAEXObject);
        }

        /// <summary>
        /// A reference inside a container is resolved in this order: the document already attached
        /// to the view model, the reference resolver, then the package part. Otherwise only the
        /// resolver is used.
        /// </summary>
        internal async Task LoadExternalsAsync(ExternalReferenceViewModel externalReferenceViewModel)
        {
            if (IsContainerPart && IsReferenceInContainer(externalReferenceViewModel.ExternalReference))
            {
                // if this document is located in a container, extern library has to be loaded from the package
                try
                {
                    var externalDocument = externalReferenceViewModel.ExternalDocument
                        ?? (await ReferenceResolverService.LoadOrGetReferencedDocumentAsync(externalReferenceViewModel.ExternalReference)).Item1
                        ?? LoadPackagePart(externalReferenceViewModel.ExternalReference.Path);

                    if (externalDocument == null)
                    {
                        return;
                    }

                    // The document is registered with the resolver, and the returned instance is
                    // the one whose libraries are loaded.
                    externalDocument = await ReferenceResolverService
                        ?.RegisterExternalDocumentAsync(externalReferenceViewModel.ExternalReference, externalDocument);
                    LoadLibrariesFromExternal(externalDocument, externalReferenceViewModel);

                    await UpdateLibrarySignaturesAsync(externalDocument, false);
                    RaisePropertyChanged("CanShowExternals");
                }
                catch (Exception e)
                {
                    // Errors in the container path are shown to the user and not logged.
                    MessageBox.Show(e.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                return;
            }

            if (ReferenceResolverService != null)
            {
                // not in container, load default referencing behaviour
                var externalDocument = externalReferenceViewModel.ExternalDocument;
                // A document already attached to the view model is reused and is not resolved
                // again.
                if (externalDocument == null)
                {
                    (externalDocument, var errorMessage) =
                        ReferenceResolverService.LoadOrGetReferencedDocument(
                            externalReferenceViewModel.ExternalReference);
                    if (externalDocument == null)
                    {
                        // When resolving fails, the resolver's message is shown and no libraries
                        // are loaded.
                        MessageBox.Show(errorMessage, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }

                if (externalDocument != null)
                {
                    LoadLibrariesFromExternal(externalDocument, externalReferenceViewModel);

                    await UpdateLibrarySignaturesAsync(externalDocument, false);
                    RaisePropertyChanged("CanShowExternals");
                }
            }
        }

        /// <summary>
        /// Tag names that are not listed leave the active hierarchy unchanged.
        /// </summary>
        internal void SetActiveHierarchy(string arguments)
        {
            switch (arguments)
            {
                case "InstanceHierarchy":
                    ActiveHierarchy = InstanceHierarchy;
                    break;
                case "SystemUnitClassLib":
                    ActiveHierarchy = SystemUnitClassLib;
                    break;
                case "RoleClassLib":
                    ActiveHierarchy = RoleClassLib;
                    break;
                case "InterfaceClassLib":
                    ActiveHierarchy = InterfaceClassLib;
                    break;
                case "AttributeTypeLib":
                    ActiveHierarchy = AttributeTypeLib;
                    break;
            }
        }

        /// <summary>
        /// Closes every visible library pane whose library belongs to this external reference and
        /// clears its tab data; the external document's signatures are unloaded first.
        /// </summary>
        internal void UnloadExternalViews(ExternalReferenceViewModel externalView)
        {
            if (externalView.ExternalDocument != null)
            {
                LibrarySignature.UnloadDocument(externalView.ExternalDocument);
            }

            // collect views to unload
            var libraryViews = View.DockingManager.GetPanes(PaneNavigationOrder.VisibleOrder)
                .OfType<AMLLibraryView>()
                .ToList();

            // unload external libraries and all views
            foreach (var view in libraryViews)
            {
                if (view.DataContext is not AMLLibraryViewModel library || !externalView.IsLibraryView(library))
                {
                    // only handle views for this external
                    continue;
                }

                try
                {
                    // close view and clear tab data for opened external
                    view.ExecuteCommand(ContentPaneCommands.Close);
                    externalView.HideLibraryView(library);
                }
                catch (Exception e)
                {
                    // A pane that fails to close is logged and the remaining panes are still
                    // handled.
                    LoggerService.GetTextLogger()?.WriteException(e);
                }
            }
        }

        /// <summary>
        /// Removes the local copy of an external file, drops its redirection and loaded document,
        /// and sets the reference's path and alias to the given values.
        /// </summary>
        internal void UnloadExternalView(ExternalReferenceType externalReference, string path, string alias)
        {
            if (ExternalReferenceFiles == null || externalReference == null)
            {
                return;
            }

            // find view model for our file
            var external = ExternalReferenceFiles.FirstOrDefault(f => f.ExternalReference.Equals(externalReference));
            if (external == null)
            {
                return;
            }

            // check if external reference file exists and delete in case
            var file = Path.Combine(ExternalLibFolder(Path.GetDirectoryName(FilePath)), external.ExternalDocument?.CAEXFile?.FileName ?? Path.GetFileName(externalReference.Path));
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            else
            {
                var name = Path.GetFileName(externalReference.Path);
                file = Path.Combine(ExternalLibFolder(Path.GetDirectoryName(FilePath)), name);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }

            // Redirection and unloading use the current path, so they have to run before the path
            // is overwritten.
            ReferenceResolverService.ClearRedirection(externalReference.Path);
            ReferenceResolverService.UnloadDocument(externalReference.Path);
            // revert CAEXFileRefernece to correct value
            externalReference.Path = path;
            externalReference.Alias = alias;

            external.ExternalReference = externalReference;
        }

        /// <summary>
        ///   Updates the ExternalReferences list, that is shown in the node Externals, when an ExternalInterface is added/removed/edited to the currently opened CAEX file
        /// </summary>
        internal void UpdateExternalReferenceList(ExternalReferenceType caex = null, bool reload = false)
        {
            // Update an existing entry (path, alias)
            if (ExternalReferenceFiles != null)
            {
                if (caex != null)
                {
                    // find the library and update
                    var externalFile = ExternalReferenceFiles.FirstOrDefault(f => f.ExternalReference.Equals(caex));
                    if (externalFile == null)
                    {
                        return;
                    }

                    // replace external reference type
                    externalFile.ExternalReference = caex;
                    // force update alias and path
                    externalFile.RaisePropertyChanged("DisplayName");
                    RaisePropertyChanged("ExternalReferenceFiles");

                    // reload all opened library views in order to ensure that their tag content etc. is updated
                    if (reload)
                    {
                        // With reload, open views are closed first, then the external is loaded
                        // again through the Dispatcher, which queues the call instead of running
                        // it here.
                        UnloadExternalViews(externalFile);

                        View.Dispatcher.InvokeAsync(async () => { await LoadExternalsAsync(externalFile); });
                    }
                    else
                    {
                        externalFile.UpdateDisplay();
                    }
                }
                // remove the deleted caex file reference
                else
                {
                    // A copy of the list is iterated because CloseExternalViews removes entries
                    // from ExternalReferenceFiles.
                    foreach (var external in ExternalReferenceFiles.ToList())
                    {
                        if (!CAEXDocument.CAEXFile.ExternalReference.Contains(external.ExternalReference))
                        {
                            CloseExternalViews(external.ExternalReference);
                        }
                    }
                }
            }

            if (ExternalReferenceFiles == null)
            {
                ExternalReferenceFiles = [];
            }

            // first check the collection that in each external file has an entry
            foreach (var external in CAEXDocument.CAEXFile.ExternalReference)
            {
                if (ExternalReferenceFiles.Any(f => f.ExternalReference.Equals(external)))
                {
                    continue;
                }

                // Version references never get an entry of their own.
                if (external.IsVersionReference == false) // external reference was added
                {
                    ExternalReferenceFiles.Add(new ExternalReferenceViewModel(external));
                }
            }

            RaisePropertyChanged("HasExternals");
            RaisePropertyChanged("ExternalReferenceFiles");
            RaisePropertyChanged("CanShowExternals");
        }

        /// <summary>
        /// Removes the view model for this reference and closes its panes; an unknown reference
        /// does nothing. InvalidateRequerySuggested makes WPF query command CanExecute states
        /// again.
        /// </summary>
        internal void CloseExternalViews(ExternalReferenceType external)
        {
            var viewModel = ExternalReferenceFiles.FirstOrDefault(vm => vm.ExternalReference.Equals(external));
            if (viewModel == null)
            {
                return;
            }

            ExternalReferenceFiles.Remove(viewModel);
            UnloadExternalViews(viewModel);
            RaisePropertyChanged("CanShowExternals");
            CommandManager.InvalidateRequerySuggested();
        }

        internal void CloseAllExternalViews()
        {
            if (CAEXDocument == null || CAEXDocument.CAEXFile == null)
            {
                return;
            }

            // CloseExternalViews removes entries from ExternalReferenceFiles, not from the
            // document's reference list, so this loop can safely run over that list.
            foreach (var externalReference in CAEXDocument.CAEXFile.ExternalReference)
            {
                CloseExternalViews(externalReference);
                ReferenceResolverService?.UnloadExternalDocument(externalReference);
            }
        }
    }
}
