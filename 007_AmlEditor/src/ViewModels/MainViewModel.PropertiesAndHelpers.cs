using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.Util;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Aml.Editor.Logger;
using Aml.Engine.CAEX;
using Aml.Engine.Services;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.EditorViewModels;

using static Aml.Editor.PlugInManager.ViewModels.PluginManagerViewModel;
using static Aml.Editor.PlugInManager.ViewModels.PluginManagerViewModel.COESettings;
using System.Collections.Concurrent;
using System;
using System.Windows.Input;
using static Aml.Editor.ViewModels.Configuration.MessageViewModel;
using Aml.Editor.ViewModels.Items;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Editor.ViewModels.TreeViewModels;
using static Aml.Editor.Util.Licensing;
using Aml.Tools.Licensing;
using System.Collections.Generic;
using Aml.Editor.PlugInManager.ViewModels;
using Aml.Editor.Views.Dialogs;
using Aml.Editor.Views;
using Microsoft.Xaml.Behaviors;

namespace Aml.Editor.ViewModels
{
    #region Mainviewmodel documentation (doxygen)

    /// \defgroup viewmodel View Models
    /// @{
    /// @defgroup main Main View Model
    /// 
    /// \ingroup gui viewmodel
    /// 
    /// @addtogroup main
    /// @{
    #endregion

    /// <summary>
    /// This window's ViewModel class.
    /// Operations implemented in this ViewModel do affect the whole GUI, not just this very window.
    /// </summary>
    public partial class MainViewModel : ViewModelBase
    {
        public ICommand SaveAMLCommand
        {
            get
            {
                if (_saveAMLCommand == null)
                    _saveAMLCommand = new RelayCommand<object>(SaveAMLCommandExecute, SaveAMLCommandCanExecute);
                return _saveAMLCommand;
            }
        }

        public ICommand SaveAsCommand
        {
            get
            {
                if (_saveAsCommand == null)
                    _saveAsCommand = new RelayCommand<object>(SaveAsCommandExecute, SaveAsCommandCanExecute);
                return _saveAsCommand;
            }
        }

        public ICommand SaveCAEXSchemaCommand
        {
            get
            {
                if (_saveCAEXSchemaCommand == null)
                    _saveCAEXSchemaCommand = new RelayCommand<object>(SaveCAEXSchemaCommandExecute,
                        SaveCAEXSchemaCommandCanExecute);
                return _saveCAEXSchemaCommand;
            }
        }

        public ICommand SaveLayoutCommand
        {
            get
            {
                if (_saveLayoutCommand == null) _saveLayoutCommand = new RelayCommand<object>(SaveLayoutCommandExecute, SaveLayoutCommandCanExecute);
                return _saveLayoutCommand;
            }
        }

        public RelayCommand<object> SaveSplitModelPartsCommand
        {
            get
            {
                if (_saveSplitModelPartsCommand == null)
                    _saveSplitModelPartsCommand = new RelayCommand<object>(SaveSplitModelPartsCommandExecute,
                        SaveSplitModelPartsCommandCanExecute);
                return _saveSplitModelPartsCommand;
            }
        }

        public bool SelectionChange { get; internal set; }

        public ICommand SetAMLDefaultApplicationCommand
        {
            get
            {
                if (_setAMLDefaultApplicationCommand == null)
                    _setAMLDefaultApplicationCommand = new RelayCommand<object>(SetAMLDefaultApplicationCommandExecute,
                        SetAMLDefaultApplicationCommandCanExecute);
                return _setAMLDefaultApplicationCommand;
            }
        }

        public string ShortFilePath { get; set; }

        public string StatusText
        {
            get => _status;
            set
            {
                Set(ref _status, value);
            }
        }

        public bool StatusWarning
        {
            get => _statusWarning;
            set
            {
                Set(ref _statusWarning, value);
            }
        }

        public bool SupportsPlugins => true;

        public ICommand UndoCommand
        {
            get
            {
                if (_undoCommand == null) _undoCommand = new RelayCommand<object>(UndoCommandExecute, UndoCommandCanExecute);
                return _undoCommand;
            }
        }

        /// <summary>
        /// The steps that undo reverts, the next one first, for the undo drop-down: choosing a
        /// step undoes it and every step listed before it.
        /// </summary>
        public List<ItemBrowserViewModel> UndoActions => UndoRedoSteps(UndoRedoService.UndoNames(CAEXDocument), UndoRedoService.Undo);

        public List<ItemBrowserViewModel> RedoActions => UndoRedoSteps(UndoRedoService.RedoNames(CAEXDocument), UndoRedoService.Redo);

        private static List<ItemBrowserViewModel> UndoRedoSteps(IEnumerable<string> names, Action<CAEXDocument> action)
        {
            var steps = new List<ItemBrowserViewModel>();
            steps.AddRange(names.Select(name => new ItemBrowserViewModel(steps, name) { Action = action }));
            return steps;
        }

        public MainWindow View { get; internal set; }

        public ObservableCollection<NavigationItem> WebPages { get; private set; }

        public ICommand ZoomInCommand
        {
            get
            {
                if (_zoomInCommand == null) _zoomInCommand = new RelayCommand<object>(ZoomInCommandExecute, ZoomInCommandCanExecute);
                return _zoomInCommand;
            }
        }

        public ICommand ZoomOutCommand
        {
            get
            {
                if (_zoomOutCommand == null)
                    _zoomOutCommand = new RelayCommand<object>(ZoomOutCommandExecute, ZoomOutCommandCanExecute);
                return _zoomOutCommand;
            }
        }

        internal static IEnumerable<string> BackupFiles
        {
            get
            {
                if (!Directory.Exists(AMLUtils.UserBackupFolder))
                {
                    yield break;
                }

                // The file name must carry its owner's process id in the last parentheses, as
                // BackupPath writes it, e.g. "Plant (4312).tmp" gives 4312; files without a
                // parsable id are never listed.
                var current = Process.GetCurrentProcess();
                foreach (string file in Directory.EnumerateFiles(AMLUtils.UserBackupFolder, "*.tmp"))
                {
                    int pid;
                    string pSearchStr = "";
                    string filename = Path.GetFileNameWithoutExtension(file);
                    int idx = filename.LastIndexOf('(');
                    int idx2 = filename.LastIndexOf(')');
                    // Both parentheses must exist after the first character and in order,
                    // otherwise the search string stays empty and the file is ignored.
                    if (idx > 0 && idx2 > 0 && idx2 > idx)
                    {
                        pSearchStr = filename.Substring(idx + 1, idx2 - idx - 1);
                    }
                    if (!string.IsNullOrEmpty(pSearchStr) && int.TryParse(pSearchStr, out pid))
                    {
                        var process = Process.GetProcesses().FirstOrDefault(x => x.Id == pid);
                        // A backup is offered only when its owner is gone, is now a different
                        // program reusing the id, or is this process itself; backups of another
                        // running editor instance are skipped.
                        if (process == null || process.ProcessName != current.ProcessName || pid == current.Id)
                        {
                            yield return file;
                        }
                    }
                }
            }
        }

        internal static string BackupPath
        {
            get
            {
                // The current process id is appended so that several editor instances editing
                // files of the same name write separate backups, e.g. "Plant (4312).tmp".
                var current = Process.GetCurrentProcess();
                if (!Directory.Exists(AMLUtils.UserBackupFolder))
                {
                    Directory.CreateDirectory(AMLUtils.UserBackupFolder);
                }
                // Instance.FilePath must be set before this is read; the folder is created on
                // demand, so reading the property can touch the file system.
                return Path.Combine(AMLUtils.UserBackupFolder, Path.GetFileNameWithoutExtension(Instance.FilePath) + $" ({current.Id}).tmp");
            }
        }

        /// <summary>
        /// returns true, if the AMLEditor has CAEX3.0 enabled
        /// </summary>
        internal static bool CAEX3Enabled
        {
            get
            {
                return ((SettingsObject<bool>)AMLConfig.Instance.GetProperty("EnableCAEX3")).PropertyValue;
            }
        }

        internal static bool HasBackups => BackupFiles.Any();

        public bool IsOffline => ((SettingsObject<bool>)AMLConfig.Instance.GetProperty("OfflineMode")).PropertyValue || !NetworkInterface.GetIsNetworkAvailable();

        internal static bool SignedEditAllowed => !((SettingsObject<bool>)AMLConfig.Instance.GetProperty("SignedLibraryProtection")).PropertyValue;
        internal static bool AlwaysViewExternals => ((SettingsObject<bool>)AMLConfig.Instance.GetProperty("AlwaysViewExternals")).PropertyValue;

        internal Aml.Editor.ViewModels.PropertyEditor.AMLContainerEditor AMLContainerEditor => CAEXFileEditor?.Editor?.AutomationMLContainer;

        internal bool CheckLimit => EditorLicense.ProductFeatures.Any(f => f.IsLimited);

        internal DateTime FileModificationDate
        {
            get => _lastModification;
            private set
            {
                _lastModification = value;
                // While redo entries exist, RedoTime keeps the modification date recorded by the
                // undo service instead of the save time, so a later redo can still be compared
                // against it.
                RedoTime = CanRedo ? UndoRedoService.LastModificationDate(CAEXDocument) : _lastModification;
            }
        }

        internal CAEXInternalLinkEditorViewModel InternalLinksViewModel { get; set; }

        internal bool IsTempfile { get; set; }

        internal string ReferenceFilePath => "../" + Path.GetFileName(CAEXDocument.FilePath);

        private static double ZoomFactor => (double)AMLConfig.Instance.GetPropertyValue("ZoomFactor");

        private string FileUri
        {
            get
            {
                var result = FilePath;
                // Container part keys are first tried exactly as stored; only then the escaped
                // form is tried, and an empty string means the file is not a part of the open
                // container.
                if (AMLContainerEditor?.AMLContainerParts.TryGetValue(result, out _) == true)
                {
                    return result;
                }
                // A leading slash is kept outside the escaping so that "/a b.aml" becomes
                // "/a%20b.aml" rather than an escaped slash; the path must not be empty, since its
                // first character is read.
                result = result[0] == '/' ? '/' + Uri.EscapeDataString(result.Trim('/')) : Uri.EscapeDataString(result);
                if (AMLContainerEditor?.AMLContainerParts.TryGetValue(result, out _) == true)
                {
                    return result;
                }
                return string.Empty;
            }
        }

        private bool IsContainerPart => IsPathToContainerPart(FilePath);

        /// <summary>
        /// Contains the last time, a file was modified via undo/redo action,
        /// until it will be replaced by <see cref="DateTime.Now"/>
        /// </summary>
        private DateTime RedoTime { get; set; }

        #region Adding elements to the selected element

        /// <summary>
        /// Adds a constraint to the selected element
        /// </summary>
        /// <param name="selectedCAEXObject">The element to add the constraint to</param>
        /// <param name="CAEXTagName">The type of the constraint</param>
        internal void AddConstraint(CAEXWrapper selectedCAEXObject, string CAEXTagName)
        {
            // The transaction groups the constraint and its inner element into one undo entry.
            BeginTransaction("Add " + CAEXTagName + " to " + selectedCAEXObject.TagName);
            var newConstraint = CAEXDocument.Create("Constraint") as AttributeValueRequirementType;
            selectedCAEXObject.Insert(newConstraint);

            // Create may return an object of another type, in which case the null constraint was
            // still passed to Insert and no inner element is added.
            if (newConstraint != null)
            {
                newConstraint.Insert(CAEXDocument.Create(CAEXTagName));
            }

            EndTransaction();
        }

        /// <summary>
        /// Adds a new element to the selected element
        /// </summary>
        /// <param name="selectedCAEXObject">The element to add to</param>
        /// <param name="CAEXTagName">The type of the element to add</param>
        internal void AddItem(CAEXWrapper selectedCAEXObject, string CAEXTagName)
        {
            // Elements the schema does not allow below the selection are refused before a
            // transaction is opened.
            if (selectedCAEXObject == null || !CAEXDocument.SchemaManager.CanAddNew(selectedCAEXObject.Node, CAEXTagName)) return;

            BeginTransaction("Add " + CAEXTagName + " to " + selectedCAEXObject.TagName);

            var newItem = CAEXDocument.Create(CAEXTagName);
            if (newItem == null)
            {
                return;
            }

            // Classes and libraries get a fresh GUID so that the new element never shares an ID
            // with an existing one.
            switch (newItem)
            {
                case IClassWithBaseClassReference icwbr:
                    icwbr.ID = CAEXObject.NewGUID;
                    break;
                case ICAEXLibrary icaexLibrary:
                    icaexLibrary.ID = CAEXObject.NewGUID;
                    break;
            }

            if (newItem is AttributeTypeType newAttributeType)
            {
                // With AutoDerived on, an attribute added to an attribute class takes over the
                // class's data type; all others start as xsString.
                if ((bool)AMLConfig.Instance.GetPropertyValue("AutoDerived") && selectedCAEXObject is AttributeFamilyType family)
                {
                    newAttributeType.AttributeDataType = family.AttributeDataType;
                }
                else
                {
                    newAttributeType.AttributeDataType = AttributeReader.DescriptionAttr(AttributeDataTypeEnum.xsString);
                }
            }

            if (newItem is CAEXObject newObject)
            {
                newObject.Name = newObject.TagName;
            }

            // The base class reference is set only when the insert succeeded and the new element
            // has the same tag as its parent class, so a child class derives from the selected
            // class by name.
            if (selectedCAEXObject.Insert(newItem) && selectedCAEXObject is IClassWithBaseClassReference cls && selectedCAEXObject.TagName == newItem.TagName
                && (bool)AMLConfig.Instance.GetPropertyValue("AutoDerived"))
            {
                ((IClassWithBaseClassReference)newItem).RefBaseClassPath = cls.Name;
            }
            EndTransaction();
        }

        #endregion

        /// <summary>
        /// checks, if the current document has too many objects for unregistered mode
        /// if it has, it show a error box and returns false
        /// </summary>
        internal bool CanSaveWithoutLicense()
        {
            // The statistic service is registered only for this check and unregistered again
            // afterwards, whether or not the limit was reached.
            var stats = CAEXFileStatisticService.Register();

            var result = !ObjectLimitReached(stats, out var msgStr);

            if (!result)
                MessageBox.Show(msgStr, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Warning);

            CAEXFileStatisticService.UnRegister();

            return result;
        }

        /// <summary>
        /// call this to clear all internal document collections of elements
        /// </summary>
        internal void ClearAll()
        {
          View.Dispatcher.Invoke(() =>
            {
                UndoRedoService.ClearStacks(CAEXDocument);
                Navigator.ClearStacks();
                // Exactly five library views are cleared; Libraries must hold at least five
                // entries.
                for (int i = 0; i < 5; i++)
                {
                    Libraries[i].ClearAll();
                }
                UpdateBindings();
            });
        }

        internal void DocumentIsSaved()
        {
            // update any property editor that shows the filesystem time of the file
            FileModificationDate = DateTime.Now;
            RaisePropertyChanged("IsModified");
            AMLContainerEditor?.RaisePropertyChanged("IsModified");
        }

        internal async Task DownloadResources()
        {
            await MessageViewModel.StartData.GetModelInformation().ConfigureAwait(false);
        }

        /// <summary>
        /// Select the passed Instance, load correct libs if needed and expand the item
        /// </summary>
        /// <param name="caexObject"></param>
        internal void Expand(ICAEXWrapper caexObject)
        {
            var at = caexObject as AttributeType;
            if (at != null)
            {
                // Attributes are not library elements, so their owner is selected first and the
                // attribute tree is searched afterwards on a background task that returns to the
                // dispatcher, giving the owner's tree time to fill.
                Select(at.AttributeTreeOwner, true, true, true, true);
                Task.Factory.StartNew(() =>
                {
                    View.Dispatcher?.Invoke(new Action(() =>
                    {
                        Select(AttributeTree.SelectCaexNode(at.Node, false, false, true, false, true))?.ExpandAllCommand.Execute(null);
                    }));
                });
            }
            else
            {
                var vm = LibraryViewModel(caexObject.Library());
                // Nothing is expanded when the object's library has no view or the view does not
                // show elements of this tag.
                if (vm == null || !vm.CAEXTagNames.Contains(caexObject.Node.Name.LocalName)) return;
                vm.SelectCaexNode(caexObject.Node, false, false, true, false, true)?.ExpandAllCommand.Execute(null);
            }
        }

        internal bool ImportAutomationMLFiles()
        {
            var dialog = new ImportLibraryDialog(new LibraryImportFromMultipleFileViewModel(CAEXDocument, new Dictionary<string, (string, string)>(_automationMlFiles)))
            {
                Owner = View
            };
            return dialog.ShowDialog() == true;
        }

        /// <summary>
        /// Imports libraries from specified files, which have to be opened as well to obtain the libraries to import
        /// Pops Message Box or progress window, if import is not possible
        /// </summary>
        /// <param name="filenames">The files to import from</param>
        /// <returns>true if import was executed</returns>
        internal bool ImportLibraries(string[] filenames)
        {
            if (CAEXDocument == null) return false;
            var library = new LibraryImportFromMultipleFileViewModel(CAEXDocument, filenames.Select(f => (f, "")));

            // An empty import list means none of the files contain class libraries, so the dialog
            // is not opened.
            if (library.FileImports.Count == 0)
            {
                System.Windows.MessageBox.Show(
                    "No Class Libraries found in selected files. There is nothing to import!", "AMLEditor",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            var dialog = new ImportLibraryDialog(library) { Owner = View };
            return dialog.ShowDialog() == true;
        }

        internal bool ImportLibrariesSilent(string[] filenames, List<string> libraries)
        {
            if (CAEXDocument == null) return false;
            var library = new LibraryImportFromMultipleFileViewModel(CAEXDocument, filenames.Select(f => (f, "")));

            if (library.FileImports.Count == 0)
            {
                return false;
            }

            // Only the named libraries are imported; schema transformation and replacement of
            // existing libraries are switched on without asking, as there is no dialog here.
            foreach (var fileImport in library.FileImports.ToList())
            {
                foreach (var import in fileImport.ImportedLibraries.CAEXObjectCollection.ToList()
                            .Where(import => libraries.Contains(import.Name)))
                {
                    if (import.NeedsSchemaTransformation)
                        import.Transform = true;

                    if (import.IsExisting)
                        import.DeleteExisting = true;

                    import.IsSelected = true;
                }

                fileImport.ImportLibraries();
            }

            return true;
        }

        internal bool IsPathToContainerPart(string path)
        {
            if (Instance.AMLContainerEditor?.AMLContainerParts.TryGetValue(path, out _) == true)
            {
                return true;
            }
            // Unlike FileUri, a path without a leading slash gets one added before escaping, so "a
            // b.aml" and "/a b.aml" are both looked up as "/a%20b.aml"; an empty path throws here.
            path = '/' + Uri.EscapeDataString(path.Trim('/'));
            return Instance.AMLContainerEditor?.AMLContainerParts.TryGetValue(path, out _) == true;
        }

        #region Load/Save

        /// <summary>
        /// Loads the specified file
        /// </summary>
        /// <param name="filename">The file to open</param>
        /// <param name="autoSwitch">Will switch to library the new file's root library is based on,
        /// if available in the currently open files</param>
        /// <param name="isTempfile">True if filename is a path to a temprary file,
        /// else false</param>
        internal void Load(string filename, bool autoSwitch, bool isTempfile = false)
        {
            IsBusy = true;
            // The wait cursor and busy flag are reset only after a normal return; an exception
            // from loading leaves them set.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            LoadFromFile(filename, autoSwitch);
            IsTempfile = isTempfile;

            IsBusy = false;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// Adds a already constructed CAEXDocument as new CAEXFile on UI
        /// </summary>
        /// <param name="document">The CAEXDocument to add</param>
        /// <param name="autoSwitch">Will switch to library the new file's root library is based on,
        /// if available in the currently open files</param>
        /// <param name="isTempfile">True if provided document was loaded from a temprary file,
        /// else false</param>
        internal void Load(CAEXDocument document, bool autoSwitch, bool isTempfile = false)
        {
            IsBusy = true;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            LoadFromDocument(document, autoSwitch);
            IsTempfile = isTempfile;

            IsBusy = false;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        internal bool LoadContainer(string containerFile, bool isTempfile = false)
        {
            var status = false;
            try
            {
                // Lookup updates stay suspended while the container is read, and the finally block
                // turns them back on even if loading fails.
                SuspendUpdate();
                status = LoadContainer(AMLContainerEditor.LoadFromContainerFile(containerFile), containerFile, isTempfile);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ResumeUpdate();
            }
            return status;
        }
        #endregion

        #region private

        public static void UseDefaultExtAsFilterIndex(FileDialog dialog)
        {
            var pattern = "*." + dialog.DefaultExt;
            var parts = dialog.Filter.Split('|');
            // Filter strings alternate description and pattern, so patterns are at odd indices;
            // index 3 maps to the one based FilterIndex 2. The filter is left unchanged when no
            // pattern matches.
            for (int i = 1; i < parts.Length; i += 2)
            {
                if (parts[i] == pattern)
                {
                    dialog.FilterIndex = 1 + (i - 1) / 2;
                    return;
                }
            }
        }

        /// <summary>
        /// Sets Filepath of displayed CAEXFile or or ContainerPart without reloading it. 
        /// Useful if user saved existing CAEXFile under new name or path. 
        /// Will also rename InstanceHierarchy
        /// </summary>
        /// <param name="newFilePath">New filepath of displayed CAEXFile or ContainerPart</param>
        public void ChangeFilePath(string newFilePath)
        {
            // Temporary backup paths never replace the document's real path.
            if (newFilePath.EndsWith(".tmp"))
                return;

            CAEXFileEditor.BeginContainerAction();

            if (IsContainer && !String.IsNullOrEmpty(FileUri))
            {
                AMLContainerEditor.ChangeFileUri(FileUri, newFilePath);
            }
            if (CAEXDocument != null)
            {
                SuspendUpdate();
                // Undo recording is paused so that renaming the file is not recorded as an
                // undoable edit.
                UndoRedoService.Pause(CAEXDocument);

                var fileName = Path.GetFileName(newFilePath);
                if (fileName != CAEXDocument.CAEXFile.FileName)
                {
                    CAEXDocument.CAEXFile.FileName = fileName;
                    DocumentChanged?.Invoke(this, CAEXDocument);
                }

                UndoRedoService.Resume(CAEXDocument);
                ResumeUpdate();
            }
            FilePath = newFilePath;
            CAEXFileEditor.EndContainerAction();
        }
        public async Task<bool> UpdateInterfaceClassList(bool supportsCancellation = false)
        {
            // The list is rebuilt at background priority on the UI thread; View must be set, and
            // the result is read only after the dispatcher has run the action.
            await View?.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(
                () =>
                {
                    SuspendUpdate();

                    if (CAEXDocument == null)
                    {
                        InterfaceClassList = new List<AmlObjectViewModel>();
                        return;
                    }

                    InterfaceClassList = new List<AmlObjectViewModel>();
                    // Only connections ending at an external interface owned by a system unit
                    // class are listed.
                    foreach (var connection in LookupService.AllElementsWithCAEXPathReference(CAEXDocument.CAEXFile)
                        .Where(cref => cref.Any(caex =>
                        {
                            if (caex.CaexObject is ExternalInterfaceType ei && ei.AssociatedObject is SystemUnitClassType)
                            {
                                return true;
                            }

                            return false;
                        })))
                    {
                        // On cancellation the action resumes lookup updates and returns without
                        // raising the change notification.
                        if (supportsCancellation && backgroundLoadActions.CancellationPending)
                        {
                            ResumeUpdate();
                            return;
                        }

                        var element = LookupService.FindByPath(CAEXDocument, connection.Key, true);

                        Aml.Toolkit.ViewModel.Graph.IlGraph.GetBrushForConnection(connection.Key, out var brush);

                        var iobj = new AmlObjectViewModel(element, brush);

                        InterfaceClassList.Add(iobj);

                        iobj.PropertyChanged += OnSelectedInterfaceChanged;

                        // Interfaces seen for the first time are selected and remembered; known
                        // ones keep the user's earlier choice.
                        var (isSelected, name) = SelectedInterfaces.FirstOrDefault(sel => sel.Item2 == iobj.Name);
                        if (name == null)
                        {
                            SelectedInterfaces.Add((true, iobj.Name));
                            iobj.IsSelected = true;
                        }
                        else
                        {
                            iobj.IsSelected = isSelected;
                        }
                    }

                    ResumeUpdate();
                    RaisePropertyChanged("InterfaceClassList");
                }
            ));

            return InterfaceClassList.Count > 0;
        }

        internal static void BeginTransaction(string displayName, CAEXDocument relatedDocument = null)
        {
            // if another transaction is already is progress this
            // transaction is considered a nested transaction and
            // won't start an own transaction/undo entry
            _transactionStarted.Push(UndoRedoService.BeginTransaction(Instance.CAEXDocument, displayName, relatedDocument));
        }

        internal static OpenFileDialog CreateOpenFileDialogWithAMLandAMLXFilter(string defaultExtension)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Select AML file or AML Container file",
                DefaultExt = defaultExtension,
                Filter = "AML Files (*.aml)|*.aml|AML Container (*.amlx)|*.amlx",
                CheckFileExists = true
            };

            UseDefaultExtAsFilterIndex(dialog);

            return dialog;
        }

        internal static void EndTransaction()
        {
            // Pop throws when no transaction was pushed, so every EndTransaction call must follow
            // a BeginTransaction; only the call that started the undo entry closes it.
            if (!_transactionStarted.Pop()) return;

            // The undo entry is closed and the bindings are refreshed with the finished state.
            UndoRedoService.EndTransaction(Instance.CAEXDocument);
            Instance.UpdateBindings();
        }

        /// <summary>
        /// Returns true if the current library is signed, if editing signed libraries that
        /// are used by the CAEX document is disabled in Under Configuration/Miscellaneous
        /// </summary>
        /// <returns></returns>
        internal static bool IsElementInReadonlyLibrary(CAEXWrapper caexObject)
        {
            //protection for objects in other  CAEX files
            if (caexObject?.CAEXDocument != Instance?.CAEXDocument)
                return true;

            //non valid signature handling, so name handling can be reused, but nothing is signed
            if (Instance.LibrarySignature == null)
                return false;

            if (caexObject == null)
                return false;

            // Signature checks are skipped entirely when the protection setting is off.
            if (SignedEditAllowed)
                return false;

            // check signed libraries
            return Instance.LibrarySignature.IsSigned(caexObject) ||
                  Instance.LibrarySignature.IsElementOfSignedLibrary(caexObject);
        }

        internal static void ResetPluginsCollection()
        {
            PluginManagerViewModel.Instance.Plugins.Clear();
        }

        internal static void ResumeUpdate()
        {
            LookupService.IsAutoUpdateEnabled = true;
        }

        /// <summary>
        /// Switches the global setting for enabling/disabling CAEX 3.0 support
        /// </summary>
        /// <param name="schemaString"></param>
        internal static void SetCAEXVersion(string schemaString)
        {
            // Any schema string ending in "3.0" enables CAEX 3.0; every other value disables it.
            AMLConfig.Instance["EnableCAEX3"] = schemaString.EndsWith("3.0");
        }

        internal static void SuspendUpdate()
        {
            LookupService.IsAutoUpdateEnabled = false;
        }

        internal static void UpdatePluginActivationMenu(bool save)
        {
            foreach (var plugin in PluginManagerViewModel.Instance.Plugins.Select(p => p.Plugin))
            {
                var list = AMLConfig.Instance;
                // Each plugin's activation is kept under "PLUGIN_" plus its name, created off by
                // default on first use.
                var name = "PLUGIN_" + PluginManagerViewModel.PluginName(plugin.DisplayName);
                var configObject = list.GetProperty(name) as SettingsObject<bool>;
                if (configObject == null)
                {
                    list.AddProperty(configObject = new SettingsObject<bool>("PluginActivation", name, false));
                }

                configObject.DisplayName = plugin.DisplayName;
                // With save the plugins' current state is written to the settings; otherwise the
                // stored state is applied to the plugins.
                if (save)
                {
                    configObject.PropertyValue = plugin.IsAutoActive;
                }
                else
                {
                    plugin.IsAutoActive = configObject.PropertyValue;
                }
            }
        }

        [Conditional("SET_RESOLVE_EXTERNALS")]
        // this is used by the AttributeTree to enable correct update of ListBoxes, changing values of the underlying configuration
        // is not enough
        internal static void UpdateReferenceViews()
        {
            var bResolve = AMLConfig.ResolveExternals;
            AMLConfig.Instance.SetPropertyValue("ResolveExternalReferences", !bResolve);
            AMLConfig.Instance.SetPropertyValue("ResolveExternalReferences", bResolve);
        }

        #endregion
    }
}

#region Mainviewmodel documentation (doxygen) 
/// \defgroup viewmodel View Models
/// @{
/// @defgroup view Main Window
/// 
/// \ingroup gui viewmodel
/// 
/// @addtogroup main
/// @{
#endregion
