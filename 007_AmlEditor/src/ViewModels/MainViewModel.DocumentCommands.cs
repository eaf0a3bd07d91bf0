using Aml.Editor.MVVMBase;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Aml.Editor.Logger;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Editor.ViewModels.Publication.Conformance;
using Aml.Editor.Views.Dialogs;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.PlugInManager.ViewModels;
using Aml.Editor.Util;
using Aml.Tools.Licensing.Model;
using Aml.Editor.IPC;
using Aml.Editor.ViewModels.Publication;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using Aml.Engine.Services.Interfaces;
using Aml.Engine.Resources;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine;
using Aml.Engine.Schema;
using Aml.Engine.XML;
using ExternalReferenceType = Aml.Engine.CAEX.ExternalReferenceType;
using Task = System.Threading.Tasks.Task;



namespace Aml.Editor.ViewModels
{
    /// <summary>
    /// Provides the logic for manipulating an AutomationML document
    /// </summary>
    public partial class MainViewModel : ViewModelBase
    {
        #region Command Methods 

        /// <summary>
        /// Evaluates if the new document command can be executed.
        /// </summary>
        /// <param name="parameter">This is an FQCName of the elment to be used as RootClass</param>
        /// <returns><code>true</code> if the command can be executed otherwise <code>false</code></returns>
        private bool NewDocumentCommandCanExecute(object parameter)
        {
            switch (parameter)
            {
                case int _:
                    return true;
                case string str:
                    // A numeric string is always accepted; any other string requires a reference
                    // resolver service.
                    return int.TryParse(str, out _) || ReferenceResolverService is not null;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Create a new caex document.
        /// </summary>
        /// <param name="parameter">This is an FQCName of the elment to be used as RootClass</param>
        private void NewDocumentCommandExecute(object parameter)
        {
            // The current file must be unloaded first; if the user cancels unloading, no new
            // document is created.
            if(!UnloadFile(out _)) {return;}
            CreateNewDocument();
        }

        /// <summary>
        /// Create a new <see cref="CAEXDocument"/> and broadcast the new fqcname start element to plugins.
        /// </summary>
        /// <param name="schema">Schema to be used</param>
        private void CreateNewDocument(CAEXDocument.CAEXSchema schema = CAEXDocument.CAEXSchema.CAEX3_0)
        {
            // Updates are suspended before the document is swapped; DocumentLoadActions runs once
            // the new document, date and path are all set.
            SuspendUpdate();
            CAEXDocument newDocument;
            if (schema != CAEXDocument.CAEXSchema.CAEX3_0)
            {
                newDocument = CAEXDocument.New_CAEXDocument(schema);
            }
            else if (CAEX3Enabled)
            {
                // Only the CAEX 3.0 branch sets an OriginID on the first source document
                // information entry.
                newDocument = CAEXDocument.New_CAEXDocument();
                newDocument.CAEXFile.SourceDocumentInformation.First.OriginID = "916578CA-FE0D-474E-A4FC-9E1719892369";
                MetaDataInformationViewModel.SetAmlEditorMetaInformation(newDocument.CAEXFile);
            }
            else
            {
                newDocument = CAEXDocument.New_CAEXDocument(CAEXDocument.CAEXSchema.CAEX2_15);
                MetaDataInformationViewModel.SetAmlEditorMetaInformation(newDocument.CAEXFile);
            }
            // A fresh document always lifts the restricted access mode on the 3.0 schema manager,
            // whatever schema was chosen.
            AMLSchemaManager3_0.IsRestrictedAccess = false;
            FileModificationDate = DateTime.Now;
            CAEXDocument = newDocument;
            // NOFILE marks an unsaved document, so later saves go through the save-as dialog
            // rather than writing to a path.
            FilePath = NOFILE;
            DocumentLoadActions();
        }

        /// <summary>
        /// Broadcasts the current aml file name to all active plugins
        /// </summary>
        private void NotifyPluginsWhenDocumentLoaded()
        {
            try
            {
                foreach (var plugin in PluginManagerViewModel.Instance.Plugins.Select(p => p.Plugin))
                {
                    if (!plugin.IsActive) { continue; }
                    // A plugin receives the file path only if the file exists on disk, so a new
                    // unsaved document is not published by path.
                    if (File.Exists(FilePath)) { plugin.PublishAutomationMLFileAndObject(FilePath); }
                    if (IsContainer && plugin is ISupportsAMLContainer con) { con.PublishAutomationMLContainer(AMLContainerEditor.ContainerDirectory, FilePath, null); }
                    if (plugin is INotifyAMLDocumentLoad npath) { PlugInDocumentLoaded(npath); }
                }
            }
            catch { /* do nothing */ }
        }

        /// <summary>
        /// Broadcasts the current aml model and file name to all active plugins
        /// </summary>
        private async void NotifyPluginsWhenDocumentSaved(string filePath)
        {
            NotifyPluginsDocumentSaved(filePath);
            try
            {
                foreach (var plugin in PluginManagerViewModel.Instance.Plugins.Select(p => p.Plugin))
                {
                    if (!plugin.IsActive) { continue; }
                    
                    if (!string.IsNullOrEmpty(filePath)) { plugin.PublishAutomationMLFileAndObject(filePath); };

                    if (IsContainer && plugin is ISupportsAMLContainer con) 
                    {   
                        if(CurrentPartEditor is {})
                        {
                            // For plugins which use OnDemandLoading
                            foreach(var partUri in CurrentPartEditor.RelatedContent)
                            {
                                if(AMLContainerEditor.AMLContainerParts.TryGetValue(partUri, out var part))
                                {
                                    part.ReloadPartContent(true);
                                    part.AMLContainerPartContent = null;
                                }
                            }
                        }
                        await con.PublishAutomationMLContainerAsync(AMLContainerEditor.ContainerDirectory, FilePath);
                    }
                    if (plugin is INotifyAMLDocumentLoad npath) { PlugInDocumentLoaded(npath); }
                }
            }
            catch { /* do nothing */ }
        }

        /// <summary>
        /// Executes the interface class selection changed command when the selection state of an interface changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectedInterfaceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                InterfaceClassSelectionChangedCommandExecute(sender);
            }
        }

        /// <summary>
        /// Open an automationml and a plc open xml file
        /// </summary>
        /// <param name="parameter">This is an FQCName of the elment to be used as RootClass</param>
        private void OpenAMLCommandExecute(object parameter)
        {
            LoadWithFileOpenDialog(".aml");
        }

        /// <summary>
        /// Open an automationml and a plc open xml file
        /// </summary>
        /// <param name="parameter">This is an FQCName of the elment to be used as RootClass</param>
        private void OpenAMLContainerCommandExecute(object parameter)
        {
            LoadWithFileOpenDialog(".amlx");
        }

        private void OpenBackup(object o)
        {
            string backupFile = null;
            // With one backup it is taken directly; with several the user picks one, and
            // cancelling leaves the file null so nothing is loaded.
            if (BackupFiles.Count() == 1)
            {
                backupFile = BackupFiles.First();
            }
            else
            {
                var backupViewModel = new BackupViewModel();
                Window backupWindow = new BackupSelection(backupViewModel)
                {
                    Owner = View
                };
                backupWindow.ShowDialog();
                if (backupViewModel.SelectedBackupFile is not null)
                {
                    backupFile = backupViewModel.SelectedBackupFile.FullName;
                }
            }

            // show dialog if there are any recovered backup files present.
            if (string.IsNullOrEmpty(backupFile)) return;
            Load(backupFile, true);

            // After the recovered file has been loaded, let the user decide the name and location,
            // where to save the file.
            if (SaveAsCurrentAMLFileToDisk())
            {
                // If everything is ok, remove the backup file
                File.Delete(backupFile);
            }
            else
            {
                // If the file wasn't saved properly, do not delete the backup file, and close
                // the previously loaded backup file.
                this.UnloadFile(out _, false, false);
            }
        }
                

        /// <summary>
        /// Evaluates if the OpenAMLSchema command can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns><code>true</code> if the command can be executed otherwise <code>false</code></returns>
        private bool OpenFileFolderCommandCanExecute(object parameter)
        {
            if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
            {
                // Without a file on disk the command is still enabled for containers that have an
                // unpacked directory.
                return IsContainer && !string.IsNullOrEmpty(AMLContainerEditor?.ContainerDirectory);
            }
            return true;
        }

        /// <summary>
        /// Open the CAEX schema file and display it into Explorer.
        /// </summary>
        /// <param name="parameter"></param>
        private void OpenFileFolderCommandExecute(object parameter)
        {
            // A container's FilePath is a part address, so its unpacked directory is opened instead.
            if (!OpenFileFolderCommandCanExecute(parameter)) { return; }
            var psi = new ProcessStartInfo()
            {
                UseShellExecute = true,
                FileName = IsContainer ? AMLContainerEditor.ContainerDirectory : Path.GetDirectoryName(FilePath)
            };
            Process.Start(psi);
        }

        /// <summary>
        /// Open an automationml and a plc open xml file.
        /// </summary>
        /// <param name="parameter">This is an FQCName of the elment to be used as RootClass</param>
        private void OpenPLCOpenCommandExecute(object parameter)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Select PLCOpen XML",
                DefaultExt = "xml",
                Filter = "XML Files (.xml)|*.xml"
            };

            dialog.ShowDialog();
        }

        /// <summary>
        /// Evaluates if the outsource command can be executed
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns><code>true</code> if the command can be executed otherwise <code>false</code></returns>
        private bool OutsourceCommandCanExecute(object parameter)
        {
            // Outsourcing needs a loaded document that has at least one library.
            return CAEXDocument?.HasLibraries() is true;
        }

        /// <summary>
        /// Execute the outsource library command and shows a ui for outsourcing 
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns><code>true</code> if the command can be executed otherwise <code>false</code></returns>
        private void OutsourceCommandExecute(object parameter)
        {
            var viewModel = new OutsourceLibraryViewModel();
            Window outsourceLibraryView = new OutsourceLibraryView(viewModel);
            outsourceLibraryView.ShowDialog();
        }

        /// <summary>
        /// Inform the plugin and make sure Dispatcher is no null.
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="path"></param>
        private void PlugInChangeAmlFilePath(IAMLEditorPlugin plugin, string path)
        {
            // Prepare the dispatcher, set it to the current window or to the main app task
            var dispatcher = View?.Dispatcher ?? Application.Current.Dispatcher;
            // Block the execution of the current task until the dispatcher thread has finished the change path command.
            dispatcher?.BeginInvoke(() =>
            {
                try
                {
                    plugin.ChangeAMLFilePath(path);
                }
                catch (Exception ex)
                {
                    PlugInShowException(plugin, ex);
                }
            });
        }

        /// <summary>
        /// Inform the plugin about changed object selection
        /// </summary>
        /// <param name="plugin">Plugin to be informed</param>
        /// <param name="caex">CAEX Object</param>
        private void PlugInChangeSelectedObject(IAMLEditorPlugin plugin, CAEXBasicObject caex)
        {
            // Prepare the dispatcher, set it to the current window or to the main app task
            var dispatcher = View?.Dispatcher ?? Application.Current.Dispatcher;
            // Block the execution of the current task until the dispatcher thread has finished the change path command.
            dispatcher?.BeginInvoke(() =>
            {
                try
                {
                    plugin.ChangeSelectedObject(caex);
                }
                catch (Exception ex)
                {
                    PlugInShowException(plugin, ex);
                }
            });
        }

        /// <summary>
        /// Inform the plugin and make sure Dispatcher is no null.
        /// </summary>
        /// <param name="plugin"></param>
        private void PlugInDocumentLoaded(INotifyAMLDocumentLoad plugin)
        {
            // Prepare the dispatcher, set it to the current window or to the main app task
            var dispatcher = View?.Dispatcher ?? Application.Current.Dispatcher;
            // Block the execution of the current task until the dispatcher thread has finished the change path command.
            dispatcher?.BeginInvoke(() =>
            {
                try
                {
                    plugin.DocumentLoaded(CAEXDocument);
                }
                catch (Exception ex)
                {
                    PlugInShowException(plugin, ex);
                }
            });
        }

        /// <summary>
        /// Inform the plugin and make sure Dispatcher is no null.
        /// </summary>
        /// <param name="plugin"></param>
        private void PlugInDocumentUnLoaded(INotifyAMLDocumentLoad plugin)
        {
            // Prepare the dispatcher, set it to the current window or to the main app task
            var dispatcher = View?.Dispatcher ?? Application.Current.Dispatcher;
            // Block the execution of the current task until the dispatcher thread has finished the change path command.
            dispatcher?.BeginInvoke(() =>
            {
                try
                {
                    plugin.DocumentUnLoaded();
                }
                catch (Exception ex)
                {
                    PlugInShowException(plugin, ex);
                }
            });
        }

        /// <summary>
        /// General method to show an exception raised by a plugin
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="ex"></param>
        private void PlugInShowException(IAMLEditorPlugin plugin, Exception ex)
        {
            // Prepare the dispatcher, set it to the current window or to the main app task
            var dispatcher = View?.Dispatcher ?? Application.Current.Dispatcher;
            // Block the execution of the current task until the dispatcher thread has finished the change path command.
            dispatcher?.BeginInvoke(() =>
            {
                var builder = new StringBuilder();
                builder.AppendLine(
                    $"The PlugIn {plugin.DisplayName} raised an exception! An error protocol is saved in the Application Log file.");

                var log = LoggerService.GetTextLogger();

                // Message and stack trace go to the log only if a text logger exists; the message
                // box is shown either way.
                log?.WriteLog(LogLevel.Error, ex.Message);
                log?.WriteLog(LogLevel.Error, ex.StackTrace);

                MessageBox.Show(builder.ToString(), "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
            });
        }

        /// <summary>
        /// Send a close application event to all plugins if a document is open
        /// </summary>
        private void PropagateCloseApplicationEventToPlugins()
        {
            // Prepare the dispatcher, set it to the current window or to the main app task
            var dispatcher = View?.Dispatcher ?? Application.Current.Dispatcher;
            // Block the execution of the current task until the dispatcher thread has finished the change path command.
            dispatcher?.BeginInvoke(() =>
            {
                foreach (var plugin in PluginManagerViewModel.Instance.Plugins.Select(p => p.Plugin))
                {
                    // Only plugins that implement the load notification interface are told about
                    // the close.
                    if (!(plugin is INotifyAMLDocumentLoad noonLoad)) continue;
                    try
                    {
                        PugInApplicationClose(noonLoad);
                    }
                    catch (Exception ex)
                    {
                        PlugInShowException(plugin, ex);
                    }
                }
            });
        }

        /// <summary>
        /// NotifyAMLFilePath all active plugins
        /// </summary>
        /// <param name="amlFilePath"></param>
        /// <param name="closeApplication"></param>
        private void PropagateFileOpenEventToPlugins(string amlFilePath, bool closeApplication = false)
        {
            var dispatcher = View?.Dispatcher ?? Application.Current.Dispatcher;
            foreach (var plugin in PluginManagerViewModel.Instance.Plugins.Select(p => p.Plugin))
            {
                try
                {
                    // The path goes only to plugins that are both reactive and active.
                    if (plugin.IsReactive && plugin.IsActive)
                    {
                        PlugInChangeAmlFilePath(plugin, amlFilePath);
                    }
                    if (!(plugin is INotifyAMLDocumentLoad noonLoad)) continue;
                    // Unload or close notices are sent only when no document is loaded any more.
                    if (CAEXDocument is not null) continue;
                    if (closeApplication)
                        PugInApplicationClose(noonLoad);
                    else
                        PlugInDocumentUnLoaded(noonLoad);
                }
                catch (Exception ex)
                {
                    PlugInShowException(plugin, ex);
                }
            }
        }

        /// <summary>
        /// Evaluates if the publish automationml command can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns><code>true</code> if the command can be executed otherwise <code>false</code></returns>

        private bool PublishAMLCommandCanExecute(object parameter)
        {
            bool IsValidDocument()
            {
                var documentType = new DocumentTypeViewModel(null);
                documentType.CalculateDocumentType();
                return documentType.CanPublish;
            }

            if (Aml.Editor.Util.Licensing.EditorLicense is null)
            {
                return false;
            }

            var editorFeature = Aml.Editor.Util.Licensing.EditorLicense[FeatureTypeEnum.AMLEditor];
            // Publishing is blocked only when both the editor and validator features are
            // explicitly disallowed; a missing feature entry does not block it.
            if (editorFeature?.IsAllowed == false &&
                Aml.Editor.Util.Licensing.EditorLicense[FeatureTypeEnum.AMLValidator]?.IsAllowed == false)
            {
                return false;
            }

            return Instance.CAEXDocument is {} && IsValidDocument();
        }

        /// <summary>
        /// Open an automationml and a plc open xml file.
        /// </summary>
        /// <param name="parameter">This is an FQCName of the elment to be used as RootClass</param>
        private void PublishAMLCommandExecute(object parameter)
        {
            // Publishing requires a saved file, except for containers, which need only a non-empty
            // path; if the user cancels the save, publishing stops.
            if (string.IsNullOrEmpty(Instance.FilePath) || !IsContainer && !File.Exists(Instance.FilePath))
            {
                if (!SaveAMLFile()) { return; }
            }

            Window publishDocumentDialog = new PublishDocumentDialog(new PublishingViewModel());
            publishDocumentDialog.Owner = View;
            publishDocumentDialog.ShowDialog();
        }

        private void PugInApplicationClose(INotifyAMLDocumentLoad plugin)
        {
            // Prepare the dispatcher, set it to the current window or to the main app task
            var dispatcher = View?.Dispatcher ?? Application.Current.Dispatcher;
            // Block the execution of the current task until the dispatcher thread has finished the change path command.
            dispatcher?.BeginInvoke(() =>
            {
                try
                {
                    plugin.ApplicationClose();
                }
                catch (Exception ex)
                {
                    PlugInShowException(plugin, ex);
                }
            });
        }

        /// <summary>
        /// Evaluates if the redo command can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns><code>true</code> if the command can be executed otherwise <code>false</code></returns>
        private bool RedoCommandCanExecute(object parameter)
        {
            return CanRedo;
        }

        /// <summary>
        /// Execute the redo command for an operation that was undone.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns><code>true</code> if the command can be executed otherwise <code>false</code></returns>
        private async void RedoCommandExecute(object parameter)
        {
            UndoRedoService.Redo(CAEXDocument);
            await UpdateLibrarySignaturesAsync();
        }

        /// <summary>
        /// Restores the default window layout of the application
        /// </summary>
        private void RestoreLayoutCommandExecute(object parameter)
        {
            Aml.Editor.Util.AMLUtils.RestoreDefaultWindowLayout();
        }

        /// <summary>
        /// Evaluates if the save as command can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns><code>true</code> if the command can be executed otherwise <code>false</code></returns>
        private bool SaveAMLCommandCanExecute(object parameter)
        {
            return CAEXDocument is not null;
        }

        /// <summary>
        /// Execute the save command for the current file.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns><code>true</code> if the command can be executed otherwise <code>false</code></returns>
        private void SaveAMLCommandExecute(object parameter)
        {
            SaveAMLFile();
        }

        /// <summary>
        /// Evaluates if the save as command can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns><code>true</code> if the command can be executed otherwise <code>false</code></returns>
        private bool SaveAsCommandCanExecute(object parameter)
        {
            return CAEXDocument is not null;
        }

        /// <summary>
        /// Execute the save command as for the current document.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns><code>true</code> if the command can be executed otherwise <code>false</code></returns>
        private void SaveAsCommandExecute(object parameter)
        {
            // An empty name is passed when the document has no file on disk yet, so the dialog
            // opens with no name suggested.
            string fileName = string.Empty;
            if (!string.IsNullOrEmpty(FilePath) && File.Exists(FilePath))
            {
                fileName = Path.GetFileName(FilePath);
            }

            // save the file as the user requested
            SaveAsCurrentAMLFileToDisk(fileName);
        }

        /// <summary>
        /// Evaluates if the save CAEXSchema command can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns><code>true</code> if the command can be executed otherwise <code>false</code></returns>
        private bool SaveCAEXSchemaCommandCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Execute the save CAEXSchema command for the current CAEXSchema.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns><code>true</code> if the command can be executed otherwise <code>false</code></returns>
        private void SaveCAEXSchemaCommandExecute(object parameter)
        {
            var dialog = new VistaFolderBrowserDialog
            {
                ShowNewFolderButton = true,
                Description = @"Select a folder to save the CAEX Schema."
            };

            // The schema is written only when the user confirms the folder dialog.
            if (dialog.ShowDialog() != true) return;

            if (CAEX3Enabled)
            {
                AMLSchemaManager3_0.ExtractSchemaToFile(dialog.SelectedPath);
                StatusText = "Saved CAEX Schema Version 3.0 to " + dialog.SelectedPath;
            }
            else
            {
                AMLSchemaManager2_15.ExtractSchemaToFile(dialog.SelectedPath);
                StatusText = "Saved CAEX Schema Version 2.15 to " + dialog.SelectedPath;
            }
        }

        private bool SaveCurrentAMLFileToDiskOrContainer(CAEXDocument externalDocument = null)
        {
            try
            {
                // Validation failure aborts the save before anything is written to the file or
                // container.
                if (!Validate(CAEXDocument, true))
                {
                    return false;
                }

                // we are dealing with a CAEXDocument hat is part of an amlx container
                if (IsContainer)
                {
                    SaveToContainer();
                }
                else
                {
                    // save current aml content to disk
                    var referenceFilePath = ReferenceFilePath;
                    if (!SaveToFile(FilePath))
                    {
                        return false;
                    }

                    var currentReferenceFilePath = ReferenceFilePath;
                    // save externals to disk if allowed.
                    if (ReferenceResolverService is not null && AMLConfig.CanSaveExternals)
                    {
                        SaveExternals(Path.GetDirectoryName(FilePath), referenceFilePath, currentReferenceFilePath, externalDocument);
                    }
                    return true;
                }
                return true;
            }
            catch (IOException ex)
            {
                MessageBox.Show(ex.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Evaluates if the save layout command can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns><code>true</code> if the command can be executed otherwise <code>false</code></returns>
        private bool SaveLayoutCommandCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Execute the save layout command and store a serialization of the winodw layout to the disk.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns><code>true</code> if the command can be executed otherwise <code>false</code></returns>
        private void SaveLayoutCommandExecute(object parameter)
        {
            var dialog = new SaveFileDialog
            {
                AddExtension = true,
                DefaultExt = "layout",
                Filter = "Layout Files (.layout)|*.layout",
                Title = "AutomationMLEditor Layout"
            };
            bool? result = dialog.ShowDialog();
            // The layout is saved only when the dialog returned true; cancel or close returns
            // false or null.
            if (result != null && result == true)
            {
                AMLUtils.SaveCustomLayout(dialog.FileName);
            }
        }

        /// <summary>
        /// Evaluates if the save command for a splitted document can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns><code>true</code> if the command can be executed otherwise <code>false</code></returns>
        private bool SaveSplitModelPartsCommandCanExecute(object parameter)
        {
            // Enabled for a specific split point parameter, or when the document has at least one
            // split point.
            return CAEXDocument is not null && 
                ( parameter is ISplitPoint || SplitService.SplitPoints(CAEXDocument).Any() );              
        }

        /// <summary>
        /// Saves the entire automationml document as an archive and outsources all libraries
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns><code>true</code> if the command can be executed otherwise <code>false</code></returns>
        private void SaveSplitModelPartsCommandExecute(object parameter)
        {
            if ( !CanSaveWithoutLicense() ) { return; }
            SplitDialogViewModel vm = new ("SaveSplit")
            {
                Mode = "Split"
            };
            new SplitDialog(vm).ShowDialog();
            // A cancelled or invalid dialog stops before the transaction starts, so no empty undo
            // step is recorded.
            if (vm.Result == System.Windows.Forms.DialogResult.Cancel || !vm.IsValid) { return; }
            // The split and all container updates form one transaction, so a single undo reverts
            // them together.
            BeginTransaction("Split", null);
            ISplitPoint sp;
            if ((sp = parameter as ISplitPoint) is not null )
            {
                SplitService.Split(CAEXDocument, sp, vm.Alias, vm.Path);
            }
            else
            {
                SplitService.Split(CAEXDocument, vm.Alias, vm.Path);
            }
            if (IsContainer)
            {              
                if (CurrentPartEditor is {})
                {
                    PackagePart p;
                    // A library part is added next to the library's own parent part if it has one,
                    // otherwise at container top level; any other part gets the new library as its
                    // child.
                    if( CurrentPartEditor.RelationsShipType == AutomationMLContainer.RelationshipType.Library)
                    {
                        if( CurrentPartEditor.RelatedPartEditor is null)
                        {
                            p = AMLContainerEditor.AddPartFromFile("Library", vm.Path, null, null);
                            AMLContainerEditor.ContainerContent.Update();
                        }
                        else
                        {
                            p = AMLContainerEditor.AddPartFromFile("Library", vm.Path, null,CurrentPartEditor.RelatedPartEditor);
                            CurrentPartEditor.RelatedPartEditor.RelatedContent.Update();

                        }
                    }
                    else
                    {
                        p = AMLContainerEditor.AddPartFromFile("Library", vm.Path, null, CurrentPartEditor);
                        CurrentPartEditor.RelatedContent.Update();
                        // Collapsing and expanding again forces the tree to rebuild and show the
                        // newly added part.
                        CurrentPartEditor.RelatedContent.IsExpanded = false;
                        CurrentPartEditor.RelatedContent.IsExpanded = true;
                        CurrentPartEditor.RaisePropertyChanged("RelatedContent");
                    }
                    if (p is not null)
                    {
                        // The external reference created by the split under the chosen alias is
                        // pointed at the new part's URI inside the container.
                        var externalRef = CAEXDocument.CAEXFile.ExternalReference
                                .FirstOrDefault(e => e.Alias == vm.Alias);
                        if (externalRef is not null)
                        {
                            externalRef.Path = p.Uri.OriginalString;
                        }                        
                    }

                }
            }
            EndTransaction();
        }

        /// <summary>
        /// Basic method to create the backup temp file
        /// </summary>
        private async void SaveToBackupAsync()
        {
            // Backups obey the same licence check as normal saves, so an unlicensed session
            // produces no backup file either.
            if (!CanSaveWithoutLicense())
            {
                return;
            }
            // No backup is written when no backup path has been assigned or no document is loaded;
            // this method returns silently in both cases.
            if (string.IsNullOrEmpty(_backupFile) || CAEXDocument is null)
                return;

            // save file to temp folder
            var token = new CancellationTokenSource();
            // The backup is written asynchronously while the editor stays usable; the save call
            // overwrites the document's FileName, so it is reset to the real file name right
            // after, otherwise the next normal save would record the backup name.
            await CAEXDocument.SaveToFileAsync(_backupFile, true, token.Token);
            // asynchronous save operation overwrites the old file name
            CAEXDocument.CAEXFile.FileName = Path.GetFileName(_filePath);
        }

        internal void SaveToFileWithExternalReferenceLocation(string filePath)
        {
            foreach(ExternalReferenceType item in CAEXDocument.CAEXFile.ExternalReference)
            {
                string path;
                bool localExternReference = false;
                
                // very important undo to convert the external reference path into type system independent string.
                if( Uri.TryCreate(item.Path,UriKind.Absolute,out var uri ))
                {                 
                    if( uri.Scheme != Uri.UriSchemeFile)
                    {
                        continue;
                    }
                    localExternReference = true;
                    path = uri.LocalPath;               
                }
                else
                {
                    // A relative reference is resolved against the directory of the current file
                    // before it is re-expressed relative to the new save location.
                    path = Path.Combine(Path.GetDirectoryName(FilePath), item.Path);
                    localExternReference = true;
                }
                if ( localExternReference )
                {
                    // Each local reference path is recomputed for the new target file so it still
                    // points at the same external file after the document moves.
                    item.Path = CAEXExternalReferenceEditor.ExternalReferenceFilePath(path,filePath);
                }            
            }
            // The caller must have assigned a non-empty FilePath before this runs;
            // Path.GetDirectoryName on a relative reference depends on it.
            CAEXDocument.SaveToFile(filePath,true);
        }

        /// <summary>
        /// Save document and adapt related files as well as the external references
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private bool SaveToFile(string filePath)
        {
            if ( !CanSaveWithoutLicense() )
            {
                return false;
            }

            // Undo recording is paused so the path rewrites and metadata updates made while saving
            // are not recorded as user edits; every path through this method must reach the
            // matching Resume, and an exception outside the guarded blocks would leave recording
            // paused.
            UndoRedoService.Pause(CAEXDocument);
            // Check if the document is part of a container and show the save container dialog.
            
            if (IsContainer && CurrentPartEditor is {} && CurrentPartEditor.RelatedContent.Any())
            {
                if (MessageBox.Show(@"The AML document is part of an AutomationML container and contains other related documents. Do you also want to save these documents? Alternatively, you can unpack the entire contents of the container opening the 'AMLFile' view.", @"AMLEditor", MessageBoxButton.YesNo, MessageBoxImage.Question)
                    == MessageBoxResult.Yes)
                {
                    var directoryName = Path.GetDirectoryName(filePath);
                    foreach (var relatedPart in CurrentPartEditor.RelatedContent)
                    {
                        if (!AMLContainerEditor.AMLContainerParts.TryGetValue(relatedPart, out var part)) { continue; }

                        string newPath = part.PartURI;
                        // The part URI starts with a slash, so plain concatenation places the part
                        // below the target directory; Path.Combine would instead treat it as
                        // rooted and drop the directory.
                        var finalPath = directoryName + newPath;

                        // try to save container document
                        try
                        {
                            // grant write access to container directory
                            AddDirectorySecurity(Path.GetDirectoryName(finalPath), WindowsIdentity.GetCurrent().Name, FileSystemRights.Write, AccessControlType.Allow);

                            // copy container document to new container directory
                            using (var fs = File.Open(finalPath, FileMode.Create))
                            {
                                using (Stream ms = part.PackagePart.GetStream(FileMode.Open, FileAccess.Read))
                                {
                                    // The part stream is rewound before copying so the whole part
                                    // content is written even if the stream was read before.
                                    ms.Seek(0, SeekOrigin.Begin);
                                    ms.CopyTo(fs);
                                }
                            }

                            // fix the external reference path according to the new container document location since toplevel document
                            // resides in another directory.
                            ExternalReferenceType referenceType;
                            // The reference is looked up by its unchanged part URI; prefixing a
                            // dot turns an absolute URI such as "/lib/a.aml" into "./lib/a.aml",
                            // relative to the directory where the related part was just copied.
                            if( (referenceType = this.CAEXDocument.CAEXFile.ExternalReference[("Path",newPath)]) is {})
                            {
                                referenceType.Path = "."+referenceType.Path;
                            }                           
                        }
                        catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
                        {
                            // A write failure for one related part is reported and skipped, so the
                            // other parts and the main document are still saved.
                            MessageBox.Show(filePath + " not saved. " + ex.Message, @"AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            // Update meta information first aid version and time information
            MetaDataInformationViewModel.UpdateAmlEditorMetaInformation(this.CAEXDocument.CAEXFile);
            // save final AML file to disk
            try
            {
                // A failed write is reported and returned as failure; the backup file is kept.
                SaveToFileWithExternalReferenceLocation(filePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, @"AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                UndoRedoService.Resume(CAEXDocument);
                return false;
            }

            if (CAEXFileEditor?.FileEditor is not null)
            {
                CAEXFileEditor.FileEditor.FileName = Path.GetFileName(filePath);
            }

            // The backup is deleted only after the real save was attempted, so an unsaved session
            // keeps its recovery copy until this point.
            if (!string.IsNullOrEmpty(_backupFile) && File.Exists(_backupFile))
                File.Delete(_backupFile);

            // resume caex events
            UndoRedoService.Resume(CAEXDocument);

            // set current file path
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                var fileInfo = new FileInfo(filePath);
                FilePath = filePath;
                _backupFile = BackupPath;
                // The working directory becomes the parent of the file's folder, falling back to
                // the folder itself when it has no parent, e.g. "C:\" for "C:\a.aml".
                Environment.CurrentDirectory = Path.GetDirectoryName(fileInfo.DirectoryName) ?? fileInfo.DirectoryName;
                FileModificationDate = fileInfo.LastWriteTime;
                // IsModified is raised on both this view model and the container editor, because
                // the new modification date changes the dirty state each one shows.
                RaisePropertyChanged(nameof(IsModified));
                AMLContainerEditor?.RaisePropertyChanged(nameof(IsModified));
            }

            // update recent files
            Aml.Editor.Util.AMLUtils.UpdateRecentFilesHistory(filePath);

            // broadcast current aml filename to plugins.
            this.StatusText = "Document saved to " + filePath;
            // Plugins are notified last, after path and state are updated, so they see the final
            // file location.
            NotifyPluginsWhenDocumentSaved(filePath);
            return true;
        }
        #endregion
    }
}
