/*
 * Holds the main window's command handlers and the helpers behind them: paired CanExecute/Execute
 * methods for libraries, navigation, merging, importing and loading, plus document viewing,
 * validation and library-signature refreshing. Opening a document runs through ViewDocument or the
 * external-file handler, which set CAEXDocument and then call DocumentLoadActions. That starts a
 * BackgroundWorker whose completion raises FileLoaded, resumes updates and calls UpdateBindings.
 * UpdateBindings re-queries command availability and raises property notifications on the UI
 * dispatcher, except while _isSilent is set. Web imports fan out one download task per HTML list
 * node and record each zip holding AML content in the shared _automationMlFiles dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Aml.Editor.Logger;
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.Util;
using Aml.Editor.Views.Dialogs;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Editor.ViewModels.Items;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Files;
using HtmlAgilityPack;
using Microsoft.Win32;

namespace Aml.Editor.ViewModels
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Queues signature loads on the view's dispatcher without waiting for them. The main
        /// document is included only when signed editing is off and is passed false, while each
        /// loaded external reference document is passed true. If View is null, nothing is queued.
        /// </summary>
        internal void UpdateAllLibrarySignatures()
        {
            if (!SignedEditAllowed && (CAEXDocument is not null))
                View?.Dispatcher.InvokeAsync(async () => await LibrarySignature?.LoadDocumentLibraries(CAEXDocument, false));

            View?.Dispatcher.InvokeAsync(async () =>
            {
                foreach (var referenceFile in ExternalReferenceFiles)
                {
                    if (referenceFile.ExternalDocument is not null)
                        await LibrarySignature?.LoadDocumentLibraries(referenceFile.ExternalDocument, true);
                }
            });
        }

        /// <summary>
        /// Runs the same loads as UpdateAllLibrarySignatures, but one after another on the caller's
        /// context, so callers can await the whole refresh.
        /// </summary>
        internal async Task UpdateAllLibrarySignaturesAsync()
        {
            if (!SignedEditAllowed && (CAEXDocument is not null))
                await LibrarySignature?.LoadDocumentLibraries(CAEXDocument, false);

            foreach (var referenceFile in ExternalReferenceFiles)
            {
                if (referenceFile.ExternalDocument is not null)
                    await LibrarySignature?.LoadDocumentLibraries(referenceFile.ExternalDocument, true);
            }
        }

        internal void UpdateBindings()
        {
            // Invoke is synchronous, so the caller blocks until every notification below has been
            // raised on the UI thread.
            View?.Dispatcher.Invoke(() =>
            {
                // DoSelectedCommandExecute sets _isSilent while it runs a batch of actions, so the
                // refresh is skipped until it clears the flag and calls this method once.
                if (_isSilent)
                    return;
                
                // Property names are passed as strings, so renaming any of these properties
                // requires changing the string as well.
                RaisePropertyChanged("DocumentExists");
                RaisePropertyChanged("DocumentExists_CAEX3");
                ((RelayCommand)_addLibraryCommand)?.RaiseCanExecuteChanged();
                ((RelayCommand)_undoCommand)?.RaiseCanExecuteChanged();
                ((RelayCommand)_navigationSelectionChangedCommand)?.RaiseCanExecuteChanged();
                ((RelayCommand)_forwardCommand)?.RaiseCanExecuteChanged();
                ((RelayCommand)_backCommand)?.RaiseCanExecuteChanged();
                ((RelayCommand)_saveCAEXSchemaCommand)?.RaiseCanExecuteChanged();
                ((RelayCommand)_addLibraryCommand)?.RaiseCanExecuteChanged();
                ((RelayCommand)_importFromFileCommand)?.RaiseCanExecuteChanged();
                ((RelayCommand)_importFromAMLCommand)?.RaiseCanExecuteChanged();
                ((RelayCommand)_maximizeActiveViewCommand)?.RaiseCanExecuteChanged();
                ((RelayCommand)_mergeCommand)?.RaiseCanExecuteChanged();
                ((RelayCommand)_redoCommand)?.RaiseCanExecuteChanged();
                ((RelayCommand)_saveLayoutCommand)?.RaiseCanExecuteChanged();
                ((RelayCommand)_saveAsCommand)?.RaiseCanExecuteChanged();
                ((RelayCommand)_saveAMLCommand)?.RaiseCanExecuteChanged();
                ((RelayCommand)_saveSplitModelPartsCommand)?.RaiseCanExecuteChanged();
                ((RelayCommand)_closeCommand)?.RaiseCanExecuteChanged();
                ((RelayCommand)_openFolderCommand)?.RaiseCanExecuteChanged();
                ((RelayCommand)_openAMLContainerCommand)?.RaiseCanExecuteChanged();
                RaisePropertyChanged("CanUndo");
                RaisePropertyChanged("CanRedo");
                RaisePropertyChanged("RedoActions");
                RaisePropertyChanged("UndoActions");
                RaisePropertyChanged("IsModified");
                // The container editor tracks its own IsModified flag, so it is notified
                // separately from this view model.
                AMLContainerEditor?.RaisePropertyChanged("IsModified");
                _activeHierarchy?.UpdateBinding();
                ConsistencyCheck?.UpdateBinding();
                // Enabled when the open document is CAEX 3, or when no document is open and CAEX 3
                // mode is on. For example, CAEX3Enabled true with no document gives true, but an
                // open CAEX 2.15 document gives false.
                AttributeTypeLib.IsEnabled = DocumentExists_CAEX3 || (CAEX3Enabled && (CAEXDocument is null));

            });
        }

        /// <summary>
        /// The _updateSignatures flag stops the refresh even when force is true. Signed editing or
        /// a missing LibrarySignature stops it only when force is false.
        /// </summary>
        internal async Task UpdateLibrarySignaturesAsync(CAEXDocument document = null, bool force = false)
        {
            if (!_updateSignatures)
                return;

            if (SignedEditAllowed || LibrarySignature is null)
            {
                if (!force)
                    return;
            }

            // Falls back to the main document. The second argument below is true only for any
            // other document, which matches the external-reference flag used in
            // UpdateAllLibrarySignatures.
            var doc = document ?? CAEXDocument;
            if (doc is null || doc.CAEXFile == null || !doc.CAEXFile.Any())
                return;
            
            // ConfigureAwait(false) lets the continuation resume off the UI context, which is
            // harmless here because nothing runs after the await.
            await LibrarySignature.LoadDocumentLibraries(doc, !ReferenceEquals(doc, CAEXDocument)).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns true for a valid document. For an invalid one with save set, a Yes/No prompt
        /// lists the errors: No returns false, Yes falls through to true. Without save, the
        /// SchemaErrors dialog receives the document itself and false is returned, so the collected
        /// error text is used only in the prompt.
        /// </summary>
        internal bool Validate(CAEXDocument document, bool save = false)
        {
            if (!document.Validate(out var errorResults))
            {
                StringBuilder errors = new StringBuilder();
                errors.AppendLine(
                    $"The AMLDocument {document.CAEXFile.FileName} is invalid, according to the current CAEX version!\n\r");
                foreach (string error in errorResults)
                {
                    errors.AppendLine($"{error}");
                }

                if (save)
                {
                    errors.AppendLine("\n\rDo you want to save it anyway?\n\r");
                    // The factors are assigned through the type name, so they stay in effect for
                    // later FlexibleMessageBox calls as well.
                    FlexibleMessageBox.MAX_HEIGHT_FACTOR = 0.5;
                    FlexibleMessageBox.MAX_WIDTH_FACTOR = 0.5;
                    if (FlexibleMessageBox.Show(errors.ToString(), "AMLEditor",
                            System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question)
                        == System.Windows.Forms.DialogResult.No)
                        return false;
                }
                else
                {
                    // The dialog is modal and Invoke waits for it, so false is returned only after
                    // the user closes the error window.
                    View.Dispatcher?.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        Window schemaErrors = new SchemaErrors(document);
                        schemaErrors.Owner = View;
                        schemaErrors.ShowDialog();
                    }));

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Makes the CAEX 3 setting match the document's schema before showing it. With autoSwitch,
        /// a mismatch clears CAEXDocument, flips EnableCAEX3 and then assigns the document. If that
        /// config change reaches EditModeChanged, the null document makes it refresh bindings
        /// rather than call Switch. A CAEX 2.15 document without autoSwitch is assigned and then
        /// passed to Switch. filePath is applied only when the mode does not change.
        /// </summary>
        internal void ViewDocument(CAEXDocument document, bool autoSwitch, bool asFile = true, string filePath = "")
        {
            if (CAEX3Enabled)
            {
                if (document.Schema == CAEXDocument.CAEXSchema.CAEX2_15 && autoSwitch)
                {
                    CAEXDocument = null;
                    AMLConfig.Instance.SetPropertyValue("EnableCAEX3", false);
                    CAEXDocument = document;
                }

                else if (document.Schema == CAEXDocument.CAEXSchema.CAEX2_15 && !autoSwitch)
                {
                    CAEXDocument = document;
                    Switch();
                }
                else
                {
                    if (!string.IsNullOrEmpty(filePath))
                        document.CAEXFile.FileName = filePath;

                    CAEXDocument = document;
                }
            }
            else
            {
                if (document.Schema != CAEXDocument.CAEXSchema.CAEX2_15)
                {
                    CAEXDocument = null;
                    AMLConfig.Instance.SetPropertyValue("EnableCAEX3", true);
                    CAEXDocument = document;
                }
                else
                {
                    if (!string.IsNullOrEmpty(filePath))
                        document.CAEXFile.FileName = filePath;

                    CAEXDocument = document;
                }
            }

            // A real rooted file is recorded in the recent-files history, announced to plugins and
            // timestamped from disk. A non-file document gets a modification date one second
            // before now.
            if (asFile)
            {
                if (FilePath != NOFILE && Path.IsPathRooted(FilePath))
                {
                    AMLUtils.UpdateRecentFilesHistory(FilePath);
                    PropagateFileOpenEventToPlugins(FilePath, false);
                    FileModificationDate = new FileInfo(FilePath).LastWriteTime;
                }
            }
            else
            {
                FileModificationDate = DateTime.Now - TimeSpan.FromSeconds(1);
            }

            DocumentLoadActions();
        }

        /// <summary>
        /// Treats fileName as a directory path, creates the directory if it is missing, then adds
        /// one rule to its existing ACL and writes the ACL back.
        /// </summary>
        private static void AddDirectorySecurity(string fileName, string account, FileSystemRights rights,
            AccessControlType controlType)
        {
            DirectoryInfo dInfo = new DirectoryInfo(fileName);
            if (!dInfo.Exists)
            {
                dInfo = Directory.CreateDirectory(fileName);
            }

            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            dSecurity.AddAccessRule(new FileSystemAccessRule(account, rights, controlType));
            dInfo.SetAccessControl(dSecurity);
        }

        /// <summary>
        /// The dialog allows a single selection. ImportFromFileCommandExecute switches on
        /// Multiselect after creating it.
        /// </summary>
        private static OpenFileDialog CreateOpenFileDialogWithAMLFilter()
        {
            return new OpenFileDialog()
            {
                Title = "Select AML file",
                DefaultExt = "aml",
                Filter = "AML Files (*.aml)|*.aml",
                CheckFileExists = true
            };
        }

        /// <summary>
        /// Adds a leading slash when one is missing, so "lib/a.aml" becomes "/lib/a.aml" while
        /// "/lib/a.aml" is returned unchanged.
        /// </summary>
        private static string LocalPath(string path)
        {
            return !path.StartsWith("/") ? $"/{path}" : path;
        }

        /// <summary>
        /// Only a plugin that is still active when deleted is sent Terminate, together with the
        /// current file path.
        /// </summary>
        private static void PluginManagerViewModel_PluginDeletedEvent(object sender, IAMLEditorPlugin plugin)
        {
            if (plugin != null && plugin.IsActive)
                plugin.ExecuteCommand(PluginCommandsEnum.Terminate, Instance.FilePath);
        }

        /// <summary>
        /// Accepts a server certificate only when there are no SSL policy errors of any kind.
        /// </summary>
        private static bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain,
            SslPolicyErrors policyErrors)
        {
            return policyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// The four CAEX 2.15 library kinds need only an open document, AttributeTypeLib needs a
        /// CAEX 3 document, and any other value or a non-string parameter is refused.
        /// </summary>
        private bool AddLibraryCommandCanExecute(object parameter)
        {
            return parameter is string mode
                ? mode switch
                {
                    "InstanceHierarchy" or "RoleClassLib" or "SystemUnitClassLib" or "InterfaceClassLib" => DocumentExists,
                    "AttributeTypeLib" => DocumentExists_CAEX3,
                    _ => false
                }
                : false;
        }

        private void AddLibraryCommandExecute(object parameter)
        {
            // Wraps the append in a transaction labelled "Add " plus the parameter. An unmatched
            // mode still opens and closes an empty transaction.
            BeginTransaction("Add " + parameter);

            if (parameter is string mode)
            {
                switch (mode)
                {
                    case "InstanceHierarchy" :
                        CAEXDocument.CAEXFile.InstanceHierarchy.Append();
                        break;
                    case "RoleClassLib" :
                        CAEXDocument.CAEXFile.RoleClassLib.Append();
                        break;
                    case "SystemUnitClassLib" : 
                        CAEXDocument.CAEXFile.SystemUnitClassLib.Append();
                        break;
                    case "InterfaceClassLib" :
                        CAEXDocument.CAEXFile.InterfaceClassLib.Append();
                        break;
                    case "AttributeTypeLib" :
                        CAEXDocument.CAEXFile.AttributeTypeLib.Append();
                        break;
                }
                    
            }
            
            EndTransaction();
        }

        private bool BackCommandCanExecute(object parameter)
        {
            return Navigator.CanGoBack;
        }

        private void BackCommandExecute(object parameter)
        {
            // Moving back changes both directions' availability, so both commands re-query
            // CanExecute.
            Navigator.GoBack();
            ((RelayCommand)_backCommand)?.RaiseCanExecuteChanged();
            ((RelayCommand)_forwardCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The event arguments are not inspected, so this runs the same way whether or not the work
        /// was cancelled.
        /// </summary>
        private void BackgroundWorker_DocumentLoadActionsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            FileLoaded?.Invoke(this, true);
            ResumeUpdate();
            UpdateBindings();
        }

        /// <summary>
        /// Because this handler is async void, the BackgroundWorker regards the work as finished at
        /// the first await. The backgroundLoadActionsWorkDone event, set on both paths below, is
        /// what marks the interface class update as actually done.
        /// </summary>
        private async void BackgroundWorker_DoDocumentLoadActions(object sender, DoWorkEventArgs e)
        {
            await UpdateInterfaceClassList(false);
            // Cancellation is checked only after the interface class list update has finished, not
            // during it.
            if(backgroundLoadActions.CancellationPending)
            {
                e.Cancel = true;
                backgroundLoadActionsWorkDone.Set();
                return;
            }
            backgroundLoadActionsWorkDone.Set();
        }

        private bool CloseCommandCanExecute(object parameter)
        {
            return CAEXDocument != null;
        }

        private void CloseCommandExecute(object parameter)
        {
            // The second argument is false. The backup file is then removed if it exists.
            UnloadFile(out _, false);
            if (File.Exists(_backupFile))
                File.Delete(_backupFile);
        }

        private void DocumentLoadActions()
        {
            Aml.Toolkit.ViewModel.Graph.IlGraph.GetBrushForConnection("", out _);

            // Each load creates a fresh worker. The done-event is reset before the start, so
            // anything waiting on it blocks until this run signals.
            backgroundLoadActions = new BackgroundWorker();
            backgroundLoadActions.DoWork += BackgroundWorker_DoDocumentLoadActions;
            backgroundLoadActions.WorkerSupportsCancellation = true;
            backgroundLoadActions.RunWorkerCompleted += BackgroundWorker_DocumentLoadActionsCompleted;
            backgroundLoadActionsWorkDone.Reset();
            backgroundLoadActions.RunWorkerAsync();
        }

        /// <summary>
        /// Marks the item selected, counts the selected entries in its list, and runs the item's
        /// action that many times. For example, three selected entries call Action(CAEXDocument)
        /// three times. Bindings stay silent during the loop and refresh once afterwards.
        /// </summary>
        private void DoSelectedCommandExecute(object parameter)
        {
            if(CAEXDocument is null)
                return;
            
            _isSilent = true;
            
            if (parameter is ItemBrowserViewModel item)
            {
                item.IsSelected = true;
                
                int selected = item.ItemsList.Count(i => i.IsSelected);
                for (int index = 0; index < selected; index++)
                {
                    item.Action(CAEXDocument);
                }
            }
            
            _isSilent = false;
            
            UpdateBindings();
        }

        private bool DowngradeResponse()
        {
            // An empty CAEX 3 document is downgraded without asking, because there is nothing to
            // lose.
            if ((CAEXDocument != null) && CAEXDocument.CAEXFile.IsEmpty)
            {
                return true;
            }
        
            return MessageBox.Show("Your document is based on CAEX 3.0, a version transformation may lead to loss of information. Do you want to carry out a transformation to CAEX 2.15?", "AMLEditor", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
        
        /// <summary>
        /// For each node, the link is the first anchor with an href found under the node's
        /// grandparent. One download task per link runs concurrently, and all are awaited together.
        /// Cancellation is checked before each task starts and throws OperationCanceledException
        /// from here.
        /// </summary>
        private async Task Download(List<HtmlNode> downloadNodes, string type, CancellationToken ct)
        {
            if (downloadNodes.Count == 0) return;

            List<Task> tasks = new();
            
            foreach (var li in downloadNodes)
            {
                var link = li.ParentNode.ParentNode.SelectSingleNode(".//a[@href]");

                if (link != null)
                {
                    string downloadLink = link.Attributes.FirstOrDefault(a => a.Name == "href")?.Value;
                    if (ct.IsCancellationRequested)
                        ct.ThrowIfCancellationRequested();
                    
                    tasks.Add(DownloadAmlFiles(downloadLink, li, type, ct));
                }
            }

            await Task.WhenAll(tasks);

        }

        /// <summary>
        /// Ignores links that are empty or do not end in ".zip", in any letter case. The whole
        /// archive is downloaded into memory and opened read-only. It is recorded under the node's
        /// text when it contains at least one .aml entry, or otherwise at least one .amlx entry.
        /// </summary>
        private async Task DownloadAmlFiles(string downloadLink, HtmlNode link, string type, CancellationToken ct)
        {
            if (string.IsNullOrEmpty(downloadLink)) return;
            if (link == null) return;
            if (!downloadLink.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)) return;
            
            try
            {
                // Each download creates and disposes its own HttpClient.
                using var wc = new HttpClient();
                var zipData = await wc.GetByteArrayAsync(downloadLink, ct);
                if (ct.IsCancellationRequested)
                    ct.ThrowIfCancellationRequested();
                
                using var ms = new MemoryStream(zipData);
                ms.Seek(0, SeekOrigin.Begin);
                using ZipArchive arch = new(ms, ZipArchiveMode.Read, true);
                
                if (arch.Entries.Any(e => e.Name.EndsWith(".aml", StringComparison.OrdinalIgnoreCase)))
                {
                    string name = WebUtility.HtmlDecode(link.InnerText);
                    // For .aml archives the key is the HTML-decoded node text. TryAdd keeps the
                    // first entry when two nodes decode to the same name.
                    _automationMlFiles.TryAdd(name, (downloadLink, type));
                }
                else if (arch.Entries.Any(e => e.Name.EndsWith(".amlx", StringComparison.OrdinalIgnoreCase)))
                {
                    // For .amlx archives the key is the URL-unescaped node text rather than the
                    // HTML-decoded one.
                    string name = Uri.UnescapeDataString(link.InnerText);
                    _automationMlFiles.TryAdd(name, (downloadLink, type));
                }
            }
            catch (Exception ex)
            {      
                // Every exception, including cancellation thrown inside the try, is logged and
                // swallowed, so Task.WhenAll in Download does not fault because of it.
                var logger = LoggerService.GetTextLogger();
                logger?.WriteException(ex);
            }
        }

        private void EditModeChanged(object sender, PropertyChangedEventArgs e)
        {
            // With no document open there is nothing to convert, so only CAEX3Enabled and the
            // bindings are refreshed.
            if(CAEXDocument is null)
            {
                RaisePropertyChanged("CAEX3Enabled");
                UpdateBindings();
                return;
            }

            Switch();
        }

        private void ExitCommandExecute(object parameter)
        {
            // IsClosed is set on the UI thread, and any closing logic tied to it runs there.
            View.Dispatcher?.Invoke(() => IsClosed = true);
        }

        private bool ForwardCommandCanExecute(object parameter)
        {
            return Navigator?.CanGoForward ?? false;
        }

        private void ForwardCommandExecute(object parameter)
        {
            Navigator.GoForward();
            ((RelayCommand)_backCommand)?.RaiseCanExecuteChanged();
            ((RelayCommand)_forwardCommand)?.RaiseCanExecuteChanged();
        }

        private bool ImportFromAMLCommandCanExecute(object parameter)
        {
            return DocumentExists && !IsOffline;
        }

        /// <summary>
        /// Fills the list of AutomationML files from the web on first use only, then shows the
        /// import.
        /// </summary>
        private async void ImportFromAMLCommandExecute(object parameter)
        {
            if(_automationMlFiles == null || _automationMlFiles.Count == 0)
                await InitializeAutomationMLSource(false);

            ImportAutomationMLFiles();
        }

        private void ImportFromFileCommandExecute(object parameter)
        {
            OpenFileDialog ofd = CreateOpenFileDialogWithAMLFilter();
            ofd.Multiselect = true;

            if (ofd.ShowDialog() == true)
            {
                ImportLibraries(ofd.FileNames);
            }
        }

        private async Task InitializeAutomationMLSource(bool wait = true)
        {
            // Fills _automationMlFiles, and the import command is enabled only if at least one
            // file was found.
            await SearchForAutomationMlFiles();

            // Awaiting on the captured context keeps the remaining lines on the UI thread.
            CanImportFromAutomationML = _automationMlFiles is { IsEmpty: false };

            ((RelayCommand)_importFromAMLCommand)?.RaiseCanExecuteChanged();
            RaisePropertyChanged("LibrarySignature");
        }

        /// <summary>
        /// SelectedInterfaces holds value tuples of (selected, name). FirstOrDefault yields (false,
        /// null) when nothing matches, which is why both fields are tested. A match is a copy, so
        /// it is removed, updated and added back. For example, selecting "IF1" the first time adds
        /// (true, "IF1"), and later deselecting it replaces that entry with (false, "IF1").
        /// </summary>
        private void InterfaceClassSelectionChangedCommandExecute(object parameter)
        {
            if (!SelectionChange)
                return;

            var item = parameter as AmlObjectViewModel;
            var selectionDescription = SelectedInterfaces.FirstOrDefault(s => item is not null && s.Item2 == item.Name);
            if (selectionDescription.Item1 || selectionDescription.Item2 != null)
            {
                SelectedInterfaces.Remove(selectionDescription);
                if (item != null)
                    selectionDescription.Item1 = item.IsSelected;
                SelectedInterfaces.Add(selectionDescription);
            }
            else
            {
                SelectedInterfaces.Add(new (item is { IsSelected: true }, item?.Name));
            }

            // Connection lines in both views are redrawn, because they depend on the current
            // interface selection.
            InstanceHierarchy.UpdateLines();
            SystemUnitClassLib.UpdateLines();
        }

        /// <summary>
        /// Looks up the path as written, then in escaped form. A path with a leading slash has its
        /// outer slashes trimmed, is escaped and gets one slash back, so "/My File.aml" becomes
        /// "/My%20File.aml". Other paths are escaped whole, which also encodes inner slashes as
        /// %2F.
        /// </summary>
        private bool IsReferenceInContainer(ExternalReferenceType externaReference)
        {
            var path = externaReference.Path;

            if (AMLContainerEditor?.AMLContainerParts.TryGetValue(path, out _) ?? false)
                return true;

            path = (path[0] == '/') ? $"/{Uri.EscapeDataString(path.Trim('/'))}" : Uri.EscapeDataString(path);

            return AMLContainerEditor?.AMLContainerParts.TryGetValue(path, out _) ?? false;
        }

        private async void LoadExternalFileCommandExecute(object args)
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            var vm = new AMLExternalsViewModel();

            // Offline mode skips the remote load. Otherwise a failed load counts the same as
            // offline, and both show the warning below.
            var result = IsOffline;
            if (!result)
                result = !await vm.LoadFilesFromAMLAsync(((string) args == "model")
                    ? AMLFileContentType.AutomationObjectModel
                    : AMLFileContentType.AutomationComponentLibrary);

            if (result)
            {
                MessageBox.Show("AutomationML Library Space is not connected or offline!\nCheck Options/General regarding offline mode.", "AMLEditor",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return;
            }

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            // The handler is attached before the modal dialog opens. An AMLX choice loads the
            // container. An AML choice is resolved, the current file is unloaded (stopping if
            // UnloadFile returns false), and the document is shown with FilePath set to NOFILE, so
            // it is not treated as a file on disk.
            vm.AMLFileAdded += async (o, e) =>
            {
                if (vm.SelectedFile.Meta.FileType == AMLFileType.AMLXFile)
                    await LoadContainerAsync(vm.SelectedFile.Meta);

                else if (vm.SelectedFile.Meta.FileType == AMLFileType.AMLFile)
                {
                    var (doc, error) = ReferenceResolverService.ResolveExternalDocument(vm.SelectedFile.Meta.URL, true);
                    if (doc is null)
                    {
                        MessageBox.Show(error, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    if (!UnloadFile(out _, false))
                        return;

                    FileModificationDate = DateTime.Now;
                    CAEXDocument = doc;
                    FilePath = NOFILE;
                    DocumentLoadActions();
                    if (CanShowExternals)
                        await LoadAllExternalsAsync();
                }
            };

            AMLExternalDialog dialog = new AMLExternalDialog(vm);
            dialog.ShowDialog();
        }

        private bool LoadRootDocumentCommandCanExecute(object parameter)
        {
            return HasMultipleDocuments;
        }

        private void LoadRootDocumentCommandExecute(object parameter)
        {
            // Reopening the part already being edited is skipped. An unknown URI finds no part and
            // does nothing.
            if (IsContainerPart && CurrentPartEditor.PartURI.Equals(parameter))
                return;

            AMLContainerEditor.RootParts.FirstOrDefault(p => p.PartURI.Equals(parameter))?.EditDocument();
        }

        private bool LoadWebResourcesCanExecute(object parameter)
        {
            return !IsLoadingFromCloud;
        }

        private async void LoadWebResourcesExecute(object parameter)
        {
            await DownloadResources();
        }

        private void LoadWithFileOpenDialog(string defaultExtension)
        {
            OpenFileDialog ofd = CreateOpenFileDialogWithAMLandAMLXFilter(defaultExtension);

            if (ofd.ShowDialog() != true)
                return;

            var fi = new FileInfo(ofd.FileName);
            // The threshold is 500,000,000 bytes, and the message uses integer division by
            // 1,000,000. For example, 734,500,000 bytes is shown as "734 MB".
            if (fi.Length > 500000000) //500Mb
            {
                if (MessageBox.Show($"The file has a size of {fi.Length / 1000000} MB. Loading this file may cause major" +
                                    $" runtime problems for the entire system. Do you want to continue?",
                        "AMLEditor", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    return;
            }

            // The current file is unloaded first, and a false result stops the load.
            if (!UnloadFile(out _, false))
                return;

            // The extension test is case-sensitive, so "x.AMLX" is passed to Load instead of
            // LoadContainer.
            if (ofd.FileName.EndsWith(".amlx"))
            {
                LoadContainer(ofd.FileName, false);
            }
            else
            {
                Load(ofd.FileName, true, false);
            }
        }

        private void MaximizeActiveViewCommandExecute(object parameter)
        {
            if (AMLUtils.WindowIsMaximized)
            {
                AMLUtils.RestoreNormalWindowLayout();
            }
            else
            {
                AMLUtils.MaximizeCurrentFocusedView();
            }
        }

        private bool MergeCommandCanExecute(object parameter)
        {
            // Merging is offered only when there is at least one external reference that is not a
            // version reference.
            return CAEXDocument != null 
                   && CAEXDocument.CAEXFile.ExternalReference.Any(e => !e.IsVersionReference);
        }

        private async void MergeCommandExecute(object parameter)
        {
            BeginTransaction("Merge all");
            // Iterates over a copy, so the reference collection can change during merging without
            // breaking the loop. All merges fall inside the single "Merge all" transaction.
            foreach (var exRef in CAEXDocument.CAEXFile.ExternalReference.ToList())
            {
                if (!exRef.IsVersionReference)
                    await MergeExternalAsync(exRef);
            }

            if (IsContainer)
            {
                foreach (var exRef in CAEXDocument.CAEXFile.ExternalReference)
                {
                    // In a container, relative reference paths get a leading slash, so "lib/a.aml"
                    // becomes "/lib/a.aml" and matches the form used for container part paths.
                    if (!exRef.Path.StartsWith("/") && Uri.TryCreate(exRef.Path, UriKind.Relative, out _))
                        exRef.Path = $"/{exRef.Path}";
                }
            }

            // Signatures are refreshed before EndTransaction, so the merge finishes with them
            // brought up to date.
            await UpdateLibrarySignaturesAsync();
            EndTransaction();
        }

        private void NavigationChangedCommandExecute(object parameter)
        {
            if(parameter is not SelectionChangedEventArgs selection)
                return;

            // Navigates to each newly added location in order. A parameter that is not a
            // SelectionChangedEventArgs is ignored.
            foreach (LocationViewModel loc in selection.AddedItems.OfType<LocationViewModel>())
            {
                Navigator.GoTo(loc);
            }
        }
    }
}
