/*
 * Runs the administration window for one library server service. It lists the service's data
 * spaces and shows the files of the selected space as FileResource rows, each with update, delete,
 * restore or key-file actions. It also compares this service, the target, folder by folder with
 * another allowed service, the source. The constructor wires the selection event, selects the
 * first data space, builds the folder table and then selects the first redirection candidate,
 * which starts AnalyseSource. AnalyseTargetAsync and AnalyseSource fill the shared
 * FolderInformationList, and CopySourceToTargetCommand reads it to decide whether copying is
 * allowed. FileResource rows call back into the owning view model for status text, the row list
 * and key-file handling.
 */
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Editor.ViewModels.Publication;
using Aml.Editor.ViewModels.Publication.Conformance.Repair;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Files;
using Aml.Engine.Services.Interfaces;
using Aml.Engine.Services.Model;
using Aml.Tools.Licensing.Model;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Aml.Editor.ViewModels.LibraryServer
{
    /// <summary>
    /// Target-side administration view model; every server-related value is read through Service,
    /// so it holds no connection of its own.
    /// </summary>
    public class AMLLibraryServerAdminViewModel : ViewModelBase
    {
        private RelayCommand<object> _copySourceToTargetCommand;
        private ObservableCollection<FileResource> _fileResources;
        private bool _redirectURL;
        private AMLLibraryServerDataViewModel _selectedData;
        private AMLLibraryServerViewModel _selectedRedirected;
        private string _status;
        private bool _targetIsEmpty;
        /// <summary>
        /// Raised by the SelectedData setter and handled only by DataSelectionChanged, which
        /// rebuilds FileResources for the new selection.
        /// </summary>
        private EventHandler DataSelectionEvent;

        public AMLLibraryServerAdminViewModel(AMLLibraryServerViewModel aMLLibraryServerViewModel)
        {
            Service = aMLLibraryServerViewModel;
            // Subscribed before SelectedData is first assigned, so that the first assignment
            // already loads the file list of the first data space.
            DataSelectionEvent += DataSelectionChanged;
            // The SelectedData setter accepts null, so an empty DataViewModelCollection leaves
            // SelectedData null.
            SelectedData = DataViewModelCollection.FirstOrDefault();
            Title = ServerName + "-" + ServiceName + ": Service Administration for AML Library Spaces";
            // Must run before SelectedRedirected is set below, because AnalyseSource indexes
            // FolderInformationList by content type.
            InitFolderInformation();

            // Candidates are the other services in the configuration that are allowed, sorted by
            // service name; the current service is excluded by name.
            RedirectionList = new List<AMLLibraryServerViewModel>(
                    Configuration.LibraryServerCollection.Where(
                    s => s.ServiceName != ServiceName && s.IsAllowed).
                    OrderBy(s => s.ServiceName));
            // AnalyseSource runs through the setter only when Set reports a change.
            SelectedRedirected = RedirectionList.FirstOrDefault();
        }

        public AMLLibraryServerViewModel Service { get; }

        public string ClassCatalogSource { get; private set; }

        public string ClassCatalogTarget { get; private set; }

        public AMLLibraryServerConfiguration Configuration
        {
            get { return Service.Configuration; }
        }

        public RelayCommand<object> CopySourceToTargetCommand
        {
            get
            {
                // Created lazily once; the same instance is reused so RaiseCanExecuteChanged
                // reaches the bound control.
                return _copySourceToTargetCommand ??
                       (_copySourceToTargetCommand =
                        _copySourceToTargetCommand = new RelayCommand<object>(CopySourceToTargetCommandExecute,
                            CopySourceToTargetCommandCanExecute));
            }
        }

        private bool _isSignDataView;

        /// <summary>
        /// Set by the SelectedData setter; LoadKeyfileCommand is enabled only while this is true.
        /// </summary>
        public bool IsSignDataView
        {
            get { return _isSignDataView; }
            set { Set(ref _isSignDataView, value, nameof(IsSignDataView)); }
        }

        private RelayCommand<object> _loadKeyfileCommand;


        public ICommand LoadKeyfileCommand
        {
            get
            {
                return _loadKeyfileCommand ??
                    (_loadKeyfileCommand =
                     new RelayCommand<object>(LoadKeyfileCommandExecute, LoadKeyfileCommandCanExecute));
            }
        }

        /// <summary>
        /// Async void because it is a command handler; exceptions from the upload are not observed
        /// by the caller.
        /// </summary>
        private async void LoadKeyfileCommandExecute(object parameter)
        {
            await ReplaceKeyFileAsync();
        }


        /// <summary>
        /// Upload Sign-Data File
        /// </summary>
        /// <returns></returns>
        internal async Task ReplaceKeyFileAsync()
        {
            // The filter matches the double extension, so only files ending in .key.json are
            // listed.
            var d = new OpenFileDialog
            {
                Title = "Select Key file",
                DefaultExt = ".Key.json",
                Filter = "Key Files (*.key.json)|*.key.json",
                CheckFileExists = true,
            };
            if (d.ShowDialog() == true)
            {
                if (string.IsNullOrEmpty(d.FileName)) return;
                // Rejects files that do not load as a ProductCatalog; IsKeyFile itself shows the
                // warning, so this only returns.
                if (!IsKeyFile(d.FileName)) return;

                await UploadKeyFileAsync(d.FileName);
            }
        }

        /// <summary>
        /// Uploads keyfile to Library server
        /// </summary>
        /// <param name="filePath">Path of the key file to upload</param>
        /// <returns></returns>
        internal async Task UploadKeyFileAsync(string filePath)
        {
            // Queried before the upload, so the replace prompt and the later Exist update both
            // reflect the state before this upload.
            var hasKeyFile = await HasKeyFile();

            // The prompt is shown only when a key file is already present; answering No leaves the
            // server untouched and only sets the status.
            if (hasKeyFile && MessageBox.Show("A key file already exists. Should the file be replaced?", "AMLEditor", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                Status = "Key file upload canceled";
                return;
            }

            // The service call returns a success flag and a message; the message is shown in
            // Status on failure.
            var result = await Service.UploadKeyFileAsync(filePath);
            if (result.success)
            {
                Status = $"Key file {Path.GetFileName(filePath)} successfully uploaded to {ServiceName}.";
                // Only a first upload changes the row; when a key existed the row already shows
                // Exist. In the key-file view the first entry is the single Keyfile row built by
                // DataSelectionChanged.
                if (!hasKeyFile)
                {
                    FileResources.First().Exist = true;
                }
            }
            else
            {
                Status = Path.GetFileName(filePath) + " upload failed: " + result.message + ".";
            }
        }


        /// <summary>
        /// Generates a fresh signing key pair, stores it in a temporary file and uploads that file
        /// as the service's key file.
        /// </summary>
        private async Task NewKeyFile(string Passphrase)
        {
            // The passphrase entered by the user becomes the product name; the version is fixed at
            // 1.0.0.
            var prod = new Product() { Name = Passphrase, Version = "1.0.0" };
            prod.GenerateKeys();
            var catalog = new ProductCatalog();
            catalog.Add(prod);
            // The file name is fixed, so each creation writes over the previous temporary file of
            // that name.
            var filePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Sign.key.json");
            catalog.Save(filePath);
            var result = await Service.UploadKeyFileAsync(filePath);
            if (result.success)
            {
                Status = $"Key file {Path.GetFileName(filePath)} successfully uploaded to {ServiceName}.";
                FileResources.First().Exist = true;
            }
            else
            {
                Status = Path.GetFileName(filePath) + " upload failed: " + result.message + ".";
            }
        }

        internal bool IsKeyFile(string fileName)
        {
            // A null catalog is treated as not a key file; the warning is shown before the result
            // is returned.
            var catalog = ProductCatalog.Load(fileName);
            if (catalog == null) MessageBox.Show("Provided File is not a valid Keyfile", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Warning);
            return catalog != null;
        }

        /// <summary>
        /// Ties key loading to the key-file data space being selected.
        /// </summary>
        private bool LoadKeyfileCommandCanExecute(object parameter)
        {
            return IsSignDataView;
        }

        public ObservableCollection<AMLLibraryServerDataViewModel> DataViewModelCollection
        {
            get { return Service.DataViewModelCollection; }
        }

        public string ExamplesSource { get; set; }

        public string ExamplesTarget { get; set; }

        public ObservableCollection<FileResource> FileResources
        {
            get { return _fileResources; }
            set { Set(ref _fileResources, value, nameof(FileResources)); }
        }

        /// <summary>
        /// Class containing the folder names and the redirected settings
        /// </summary>
        public List<FolderInformation> FolderInformationList { get; set; } = new List<FolderInformation>();

        /// <summary>
        /// Filled once in the constructor; it is not refreshed when the configuration changes
        /// later.
        /// </summary>
        public List<AMLLibraryServerViewModel> RedirectionList { get; set; }

        public bool RedirectURL
        {
            get { return _redirectURL; }
            set { Set(ref _redirectURL, value, nameof(RedirectURL)); }
        }

        /// <summary>
        /// Assigning raises DataSelectionEvent first and sets IsSignDataView afterwards, so while
        /// the handler runs synchronously IsSignDataView still holds the previous value.
        /// </summary>
        public AMLLibraryServerDataViewModel SelectedData
        {
            get { return _selectedData; }
            set
            {
                _selectedData = value;
                DataSelectionEvent?.Invoke(this, EventArgs.Empty);
                // A null selection yields false, because the null-conditional comparison is false.
                IsSignDataView = _selectedData?.ContentType == AMLFileContentType.SignData;
            }
        }

        public AMLLibraryServerViewModel SelectedRedirected
        {
            get { return _selectedRedirected; }
            set
            {
                // Changing the source service re-runs the source-side folder checks.
                if (Set(ref _selectedRedirected, value, nameof(SelectedRedirected))) AnalyseSource();
            }
        }

        public string ServerName
        {
            get { return Service.ServerName; }
        }

        public string ServiceName
        {
            get { return Service.ServiceName; }
        }

        public string Status
        {
            get { return _status; }
            set { Set(ref _status, value, nameof(Status)); }
        }

        /// <summary>
        /// Written by AnalyseTargetAsync without change notification; it is read by
        /// CopySourceToTargetCommandCanExecute.
        /// </summary>
        public bool TargetIsEmpty
        {
            get { return _targetIsEmpty; }
            set { _targetIsEmpty = value; }
        }

        public string Title { get; set; }

        /// <summary>
        /// test the target folders
        /// </summary>
        internal async Task AnalyseTargetAsync()
        {
            // Resets every folder to missing but connected and checked, so a content type with no
            // configured data space does not block copying. In the TargetState setters this leaves
            // each folder showing Not configured.
            FolderInformationList.ForEach(i =>
            {
                i.TargetExist = false;
                i.TargetConnected = true;
                i.TargetChecked = true;
            });

            // When the service cannot test connections, untested spaces keep TargetChecked false,
            // which keeps the copy command disabled.
            var checkConnections = Service.CanCheckConnection();

            // Backup spaces have no row in FolderInformationList and are skipped.
            foreach (var data in DataViewModelCollection.Where(d => d.ContentType != AMLFileContentType.Backup))
            {
                // The list index is the numeric enum value, so the order in InitFolderInformation
                // must match the order of AMLFileContentType.
                var folder = FolderInformationList[(int)data.ContentType];
                folder.TargetExist = true;
                folder.TargetChecked = false;

                // A space that was already tested and found valid is accepted without a second
                // test.
                if (data.ConnectionIsTested && data.ConnectionIsValid == true)
                {
                    folder.TargetChecked = true;
                    folder.TargetConnected = true;
                    continue;
                }
                else if (checkConnections)
                {
                    // ConfigureAwait(false) lets the rest of this method continue off the captured
                    // context, including the property updates that follow.
                    string message = await data.TestConnection().ConfigureAwait(false);
                    if (data.ConnectionIsValid != true)
                    {
                        // TargetConnected is set before TargetState so that the server message
                        // replaces the Access denied text the setter writes.
                        folder.TargetConnected = false;
                        folder.TargetState = message;

                    }
                    else
                    {
                        folder.TargetConnected = true;
                    }
                    folder.TargetChecked = true;
                }
            }

            // With any unreachable folder the file scan is skipped, TargetIsEmpty keeps its
            // previous value and the command state is not refreshed.
            if (FolderInformationList.Any(f => !f.TargetConnected))
            {
                return;
            }

            // Stops at the first profile that returns files; for example, three profiles where the
            // second holds one file give TargetIsEmpty false after two calls.
            foreach (var profile in Service.LibraryServer.LibraryData)
            {
                var target = await Service.GetFilesAsync(profile);
                if (target.files.Count > 0)
                {
                    TargetIsEmpty = false;
                    return;
                }
            }
            // The command is refreshed only on this path, where the target was found reachable and
            // empty.
            TargetIsEmpty = true;
            CopySourceToTargetCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// test the source folder of the redirected service
        /// </summary>
        private void AnalyseSource()
        {
            // Same reset as on the target side, so folders without a source data space count as
            // checked and connected.
            FolderInformationList.ForEach(f =>
            {
                f.SourceExist = false;
                f.SourceConnected = true;
                f.SourceChecked = true;
            });

            var checkConnections = SelectedRedirected.CanCheckConnection();

            foreach (var data in SelectedRedirected.DataViewModelCollection.Where(d => d.ContentType != AMLFileContentType.Backup))
            {
                var folder = FolderInformationList[(int)data.ContentType];
                folder.SourceExist = true;
                // Each configured folder starts as unchecked and unreachable. SourceExist writes
                // Folder exists, and SourceConnected false then overwrites it with Access denied
                // until a test passes.
                folder.SourceConnected = false;
                folder.SourceChecked = false;
                if (!data.ConnectionIsTested || data.ConnectionIsValid != true)
                {

                    if (checkConnections)
                    {
                        // Tests are queued on the dispatcher of the current thread, so this method
                        // returns before they finish. Until each callback runs, SourceChecked
                        // stays false and the copy command stays disabled.
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
                        {
                            string message = await data.TestConnection().ConfigureAwait(false);
                            if (data.ConnectionIsValid != true)
                            {
                                // SourceConnected is assigned before SourceState because its
                                // setter rewrites SourceState; reversing the order would hide the
                                // server message.
                                folder.SourceConnected = false;
                                folder.SourceState = message;

                            }
                            else
                            {
                                folder.SourceConnected = true;
                            }
                            folder.SourceChecked = true;
                        });
                    }
                }
                else
                {
                    // A space already tested as valid is marked reachable at once without queuing
                    // a test.
                    folder.SourceChecked = true;
                    folder.SourceConnected = true;
                }
            }
        }

        /// <summary>
        /// Copying needs every folder tested on both sides, every folder reachable, a source and a
        /// target data selection, and an empty target.
        /// </summary>
        private bool CopySourceToTargetCommandCanExecute(object parameter)
        {
            if (FolderInformationList.Any(f => !f.SourceChecked || !f.TargetChecked)) return false;
            if (FolderInformationList.Any(f => !f.TargetConnected || !f.SourceConnected)) return false;
            return SelectedRedirected != null && SelectedData != null && TargetIsEmpty;
        }

        private async void CopySourceToTargetCommandExecute(object parameter)
        {
            var copyDialog = new TransferFilesDialog(new TransferFilesViewModel(this));
            copyDialog.ShowDialog();
            // The target is analysed again after the modal copy dialog closes, so TargetIsEmpty
            // and the command state match what the transfer left behind.
            await AnalyseTargetAsync();
        }

        /// <summary>
        /// Async void event handler; it awaits the server query, so FileResources stays cleared
        /// until the files arrive.
        /// </summary>
        private async void DataSelectionChanged(object sender, EventArgs e)
        {
            var availableFiles = new List<AMLFileMetaModel>();
            // The existing collection is cleared in place. It is replaced only when there are
            // entries to show, so an empty result leaves an empty list bound.
            FileResources?.Clear();

            switch (SelectedData?.ContentType)
            {
                case AMLFileContentType.ApplicationInterface:
                case AMLFileContentType.PreferredInterface:
                case AMLFileContentType.Parameter:
                case AMLFileContentType.Backup:
                    // File-based spaces, including backups, list their actual files from the
                    // server.
                    availableFiles = (await Service.GetFilesAsync(SelectedData.Data)).files;
                    break;

                // Catalog and key spaces show one synthetic entry each, which the FileResource
                // constructor classifies by content type.
                case AMLFileContentType.LibraryCatalog:
                    availableFiles.Add(new AMLFileMetaModel("Library Catalog", AMLFileContentType.LibraryCatalog));
                    break;

                case AMLFileContentType.ClassCatalog:
                    availableFiles.Add(new AMLFileMetaModel("Class and Type Catalogs", AMLFileContentType.ClassCatalog));
                    break;

                case AMLFileContentType.SignData:
                    availableFiles.Add(new AMLFileMetaModel("Keyfile", AMLFileContentType.SignData));
                    break;
                default:
                    break;
            }
            // A null selection or an unhandled content type reaches the default branch and leaves
            // the list empty.
            if (availableFiles.Count > 0)
            {
                FileResources = new ObservableCollection<FileResource>(availableFiles.Select(f => new FileResource(this, SelectedData.Data, f)));

                // Only the key entry's Exist flag depends on the server; it is set after the
                // collection is assigned.
                if (SelectedData.ContentType == AMLFileContentType.SignData)
                {
                    FileResources.First().Exist = await HasKeyFile();
                }
            }
        }

        private async Task<bool> HasKeyFile()
        {
            // Short-circuit evaluation means the signature data is loaded only when the service
            // reports that it has some; a key exists only if the loaded catalog is non-null.
            return Service.HasSignatureData && (await Service.LoadSignatureData()).catalog != null;
        }

        private void InitFolderInformation()
        {
            // One entry per non-backup content type, in the order AnalyseTargetAsync and
            // AnalyseSource rely on when they index by enum value.
            FolderInformationList = new()
            {
            new FolderInformation(AMLFileContentType.ApplicationInterface),
            new FolderInformation(AMLFileContentType.PreferredInterface),
            new FolderInformation(AMLFileContentType.Parameter),
            new FolderInformation(AMLFileContentType.LibraryCatalog),
            new FolderInformation(AMLFileContentType.ClassCatalog),
            new FolderInformation(AMLFileContentType.SignData),
            };
        }

        /// <summary>
        /// Class for folder specific informations
        /// </summary>
        public class FileResource : ViewModelBase
        {
            private bool _isFile;
            private bool _remove;
            private AMLLibraryServerAdminViewModel _aMLLibraryServerAdminViewModel;
            private RelayCommand<object> _updateCommand;
            private bool _isKeyFile;
            private bool _isTableFile;
            private bool _exist;
            internal AMLFileMetaModel FileModel { get; }
            private AMLLibraryServerViewModel Service => _aMLLibraryServerAdminViewModel.Service;
            internal AMLLibraryServerDataProfile DataProfile { get; }

            /// <summary>
            /// Classifies the entry once from the metadata content type: key file, table file for
            /// the two catalogs, or plain file for everything else.
            /// </summary>
            public FileResource(AMLLibraryServerAdminViewModel aMLLibraryServerAdminViewModel, AMLLibraryServerDataProfile data, AMLFileMetaModel resource)
            {
                FileModel = resource;
                _aMLLibraryServerAdminViewModel = aMLLibraryServerAdminViewModel;
                DataProfile = data;
                IsKeyFile = resource.ContentType == AMLFileContentType.SignData;
                IsTableFile = resource.ContentType == AMLFileContentType.LibraryCatalog || resource.ContentType == AMLFileContentType.ClassCatalog;
                // Plain files show name, version and edition; key and table entries show their
                // path and a dash for version and edition.
                IsFile = !IsKeyFile && !IsTableFile;
                if (IsFile)
                {
                    Name = resource.FileName;
                    Version = resource.Version;
                    Edition = resource.Edition;
                }
                else
                {
                    Name = resource.FilePath;
                    Version = "-";
                    Edition = "-";
                }
                // Entries from the backup space start as deleted, so the update command routes
                // them to restore, or to permanent delete when asked for.
                if (IsBackup) IsDeleted = true;
            }

            public bool IsKeyFile { get => _isKeyFile; set => Set(ref _isKeyFile, value, nameof(IsKeyFile)); }
            public bool IsTableFile { get => _isTableFile; set => Set(ref _isTableFile, value, nameof(IsTableFile)); }

            public bool Exist { get => _exist; set => Set(ref _exist, value, nameof(Exist)); }

            public string Edition { get; set; }

            public bool IsFile
            {
                get { return _isFile; }
                set { Set(ref _isFile, value, nameof(IsFile)); }
            }

            public string Name { get; set; }

            public bool Remove
            {
                get { return _remove; }
                set { Set(ref _remove, value, nameof(Remove)); }
            }

            public ICommand UpdateCommand
            {
                get
                {
                    return _updateCommand ??
                           (_updateCommand =
                                (_updateCommand =
                            new RelayCommand<object>(UpdateCommandExecute, UpdateCommandCanExecute)));
                }
            }

            public string Version { get; set; }


            /// <summary>
            /// Disabled while an operation or dialog of this row is running; otherwise enabled only
            /// when the server side the action needs is present.
            /// </summary>
            private bool UpdateCommandCanExecute(object parameter)
            {
                if (_isUpdating) return false;

                // File types need configured backup data; for example, a Parameter row on a server
                // without BackupData stays disabled, and any other content type is never enabled.
                return FileModel.ContentType switch
                {
                    AMLFileContentType.ClassCatalog => Service.ClassCatalogData() != null,
                    AMLFileContentType.LibraryCatalog => Service.LibCatalogData() != null,
                    AMLFileContentType.ApplicationInterface or
                    AMLFileContentType.PreferredInterface or
                    AMLFileContentType.Parameter => Service.LibraryServer.BackupData != null,
                    AMLFileContentType.SignData => Service.HasSignatureData,
                    _ => false
                };
            }

            /// <summary>
            /// Flag to signal backup files
            /// </summary>
            public bool IsBackup
            {
                get { return DataProfile.ContentType == AMLFileContentType.Backup; }
            }

            /// <summary>
            /// Sets the wait cursor for the server update and clears it before the result message
            /// box, so the box is shown with the normal cursor.
            /// </summary>
            private async Task UpdateClassRepositories()
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _aMLLibraryServerAdminViewModel.Status = "Class Catalogue Update started";
                var result = await Service.ClassCatalogData().UpdateClassRepositories();
                Mouse.OverrideCursor = null;
                if (result)
                {
                    _aMLLibraryServerAdminViewModel.Status = "Class Catalogue Update done";
                    MessageBox.Show("Class catalogues are successfully updated", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    _aMLLibraryServerAdminViewModel.Status = "Class Catalogue Update aborted";
                    MessageBox.Show("Class catalogues could not be updated", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

            /// <summary>
            /// This Methods differentiates between the different actions dependant on the parameter
            /// </summary>
            /// <param name="parameter"></param>
            private async void UpdateCommandExecute(object parameter)
            {
                // Only the exact string parameter "delete" forces deletion; any other parameter
                // uses the row's current state.
                var deleteUnconditional = false;

                if (parameter is string p && p == "delete")
                {
                    deleteUnconditional = true;
                }

                switch (FileModel.ContentType)
                {
                    case AMLFileContentType.ClassCatalog:
                        await UpdateClassRepositories();
                        break;

                    case AMLFileContentType.LibraryCatalog:
                        UpdateLibraryCatalog();
                        break;

                    // Toggles: a live file is deleted, a deleted one is restored, and "delete"
                    // deletes even a deleted or backup entry.
                    case AMLFileContentType.Parameter:
                        if ((!IsDeleted) || deleteUnconditional)
                            await DeleteResourceAsync();
                        else if (IsDeleted)
                            await RestoreResourceAsync();
                        break;

                    case AMLFileContentType.PreferredInterface:
                        if ((!IsDeleted) || deleteUnconditional)
                            await DeleteResourceAsync();
                        else if (IsDeleted)
                            await RestoreResourceAsync();
                        break;

                    // A live library document goes through the dependency dialog instead of a
                    // direct delete; a deleted one is republished from its backup.
                    case AMLFileContentType.ApplicationInterface:
                        if (deleteUnconditional)
                            await DeleteResourceAsync();
                        else if (!IsDeleted)
                            DeleteLibraryDocument();
                        else if (IsDeleted)
                            await PublishBackedUpLibraryDocumentAsync();
                        break;

                    // Creates a key when none exists yet, otherwise opens the file picker to
                    // replace it.
                    case AMLFileContentType.SignData:
                        if (!Exist)
                            await CreateKeyFileAsync();
                        else if (Exist)
                            await ReplaceKeyFileAsync();
                        break;
                }
            }

            /// <summary>
            /// Updates the document specified in BaseCalculationDialog
            /// </summary>
            private void UpdateLibraryCatalog()
            {
                // Blocks the row's command until the dialog closes; ShowDialog is modal, so the
                // flag is cleared by the Closed handler.
                _isUpdating = true;
                Window d = new LibraryBaseCalculationDialog(
                    new LibraryBaseCalculatonViewModel(_aMLLibraryServerAdminViewModel));
                d.Closed += (o, e) => _isUpdating = false;
                d.ShowDialog();
            }


            /// <summary>
            /// Restores a document from its backup
            /// </summary>
            /// <returns></returns>
            private async Task PublishBackedUpLibraryDocumentAsync()
            {
                BeginUpdate();
                _aMLLibraryServerAdminViewModel.Status = "Restoration of " + FileModel.FileName + " started";
                // First tries the document at its own URL; only when that fails is the backup copy
                // looked up.
                CAEXDocument document = MainViewModel.ReferenceResolverService.ResolveExternalDocument(FileModel.URL).document;
                if (document == null)
                {
                    // The backup name is derived from the file name and the application-interface
                    // content type, then resolved against the backup data space.
                    var fileName =
                        AMLLibraryServerDataProfile.BackupFileName(FileModel.FileName, AMLFileContentType.ApplicationInterface);
                    var backupUri = Service.LibraryServer.GetUri(Service.LibraryServer.BackupData, fileName);
                    if (backupUri != null)
                    {
                        document = MainViewModel.ReferenceResolverService.ResolveExternalDocument(backupUri.ToString()).document;
                    }

                    if (document == null)
                    {

                        _aMLLibraryServerAdminViewModel.Status = FileModel.FileName + " has no backup file.";
                        EndUpdate();
                        return;
                    }
                }

                // restore doc (from AMLFile)
                var publisher = new PublishingViewModel(document, true);
                // Republishing must succeed before the backup is restored; on failure the
                // publisher's message is shown and nothing is restored.
                var (success, message) = await publisher.RepublishLibraryDocument();
                if (success)
                {
                    // RestoreResourceAsync runs its own BeginUpdate and EndUpdate, and its status
                    // text is overwritten by the one set just below.
                    bool undone = await RestoreResourceAsync();
                    EndUpdate();
                    if (undone)
                        _aMLLibraryServerAdminViewModel.Status = FileModel.FileName + " successfully restored.";
                    else
                        _aMLLibraryServerAdminViewModel.Status = FileModel.FileName + " not restored.";

                }
                else
                {
                    _aMLLibraryServerAdminViewModel.Status = message;
                    EndUpdate();
                }

            }

            /// <summary>
            /// Delegates to the owner so that row and toolbar use the same dialog and upload path.
            /// </summary>
            internal async Task ReplaceKeyFileAsync()
            {
                await _aMLLibraryServerAdminViewModel.ReplaceKeyFileAsync();
            }

            internal async Task CreateKeyFileAsync()
            {
                // The dialog accepts only a passphrase that is not null, empty or whitespace.
                var vm = new EditValueViewModel { Title = "Create Signature Key File", Label = "Passphrase", Validate = (b) => !string.IsNullOrWhiteSpace(b) };
                new EditValueDialog(vm).ShowDialog();
                if (vm.IsValid)
                {
                    await _aMLLibraryServerAdminViewModel.NewKeyFile(vm.Value);
                }
            }


            /// <summary>
            /// Removes the operation specific affixes to retrieve the file with its original name
            /// </summary>
            /// <returns></returns>
            internal async Task<bool> RestoreResourceAsync()
            {
                // The wait cursor and update lock are set before the server lookup, and every
                // return path calls EndUpdate.
                BeginUpdate();
                _aMLLibraryServerAdminViewModel.Status = "Restoration of " + FileModel.FileName + " started";

                var libraryService = await Service.GetLibraryService();
                // Without a library service the method returns false with no status text.
                if (libraryService == null)
                {
                    EndUpdate();
                    return false;
                }

                // The server is addressed by the file name taken from the URL, not by
                // FileModel.FileName.
                var undoResult = await libraryService.RestoreAsync(DataProfile, Path.GetFileName(FileModel.URL));
                if (undoResult.success == true)
                {
                    // Library signatures are refreshed only after a successful restore, and before
                    // the lock is released.
                    await MainViewModel.Instance.UpdateLibrarySignaturesAsync();
                }
                EndUpdate();
                if (undoResult.success == true)
                {
                    _aMLLibraryServerAdminViewModel.Status = FileModel.FileName + " restored.";
                    IsDeleted = false;
                    // A restored backup entry no longer belongs in the backup list, so the row
                    // removes itself from the owner's collection.
                    if (IsBackup)
                        _aMLLibraryServerAdminViewModel.FileResources.Remove(this);
                    return true;
                }
                else
                {
                    _aMLLibraryServerAdminViewModel.Status = undoResult.message;
                    return false;
                }
            }


            /// <summary>
            /// Pairs with EndUpdate: locks this row's command and shows the wait cursor.
            /// </summary>
            private void BeginUpdate()
            {
                _isUpdating = true;
                Mouse.OverrideCursor = Cursors.Wait;
            }


            private void EndUpdate()
            {
                _isUpdating = false;
                Mouse.OverrideCursor = null;
                // Re-evaluates the command so the row's button becomes usable again after the lock
                // is cleared.
                _updateCommand.RaiseCanExecuteChanged();
            }

            /// <summary>
            /// Removes the file and adds 'backup_' prefix
            /// </summary>
            /// <returns></returns>
            internal async Task DeleteResourceAsync(Action<(bool success, string message)> logging = null)
            {
                // With no backup space configured, or when the entry is itself a backup, the
                // delete is permanent, so the user must confirm. Cancel returns before any state
                // changes.
                if (IsBackup || Service.LibraryServer.BackupData == null)
                {
                    if (MessageBox.Show("This file will be deleted permantly.", "AMLEditor", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                        return;
                }

                // Locks the row only after the confirmation, so a cancelled prompt needs no
                // EndUpdate.
                BeginUpdate();
                var libraryService = await Service.GetLibraryService();
                if (libraryService == null)
                {
                    _aMLLibraryServerAdminViewModel.Status = "Connection to server lost";
                    EndUpdate();
                    return;
                }

                // The server is addressed by the file name taken from the URL, as in
                // RestoreResourceAsync.
                var deleteResult = await libraryService.DeleteAsync(DataProfile,
                    Path.GetFileName(FileModel.URL),
                    true);

                if (deleteResult.success == true)
                {
                    _aMLLibraryServerAdminViewModel.Status = FileModel.FileName + " deleted.";
                    IsDeleted = true;
                    if (IsBackup)
                        _aMLLibraryServerAdminViewModel.FileResources.Remove(this);
                }
                else
                {
                    _aMLLibraryServerAdminViewModel.Status = deleteResult.message;
                }
                // The callback gets the result on success and on failure, but not when the service
                // is missing or the user cancelled.
                logging?.Invoke(deleteResult);

                EndUpdate();
            }

            /// <summary>
            /// Opens LibraryRemove-Dialog
            /// </summary>
            private void DeleteLibraryDocument()
            {
                // Locks the row until the delete dialog closes.
                _isUpdating = true;

                var viewModel = new DeleteLibraryViewModel(_aMLLibraryServerAdminViewModel, this);
                Window d = new DeleteLibraryDialog(viewModel);
                // Dependency reading starts once the dialog has rendered, so the window is visible
                // while the list loads.
                d.ContentRendered += async (o, e) => await viewModel.ReadDependenciesAsync();
                d.Closed += (o, e) => _isUpdating = false;

                d.ShowDialog();
            }

            private bool _isDeleted;
            private bool _isUpdating;

            public bool IsDeleted
            {
                get { return _isDeleted; }
                set { Set(ref _isDeleted, value, nameof(IsDeleted)); }
            }

        }

        /// <summary>
        /// Class for containing informations for folder creation
        /// </summary>
        public class FolderInformation : ViewModelBase
        {
            public FolderInformation(AMLFileContentType folderType)
            {
                FolderType = folderType;
            }

            public AMLFileContentType FolderType { get; }

            /// <summary>
            /// The display name is the enum value converted to text by its type converter, with
            /// surrounding whitespace trimmed.
            /// </summary>
            public string FolderName => TypeDescriptor.GetConverter(typeof(AMLFileContentType)).ConvertToString(FolderType).Trim();

            private string _targetState;

            public string TargetState
            {
                get { return _targetState; }
                set { Set(ref _targetState, value, nameof(TargetState)); }
            }

            private string _sourceState;

            public string SourceState
            {
                get { return _sourceState; }
                set { Set(ref _sourceState, value, nameof(SourceState)); }
            }

            /// <summary>
            /// Status texts written by the Exist and Connected setters; a server message assigned
            /// afterwards replaces them.
            /// </summary>
            private const string EXISTS = "Folder exists";

            private const string MISSING = "Not configured";

            private const string NO_ACCESS = "Access denied";

            private bool _targetExist;

            public bool TargetExist
            {
                get { return _targetExist; }
                // Writes the state text regardless of connection, so setting TargetExist after
                // TargetConnected false would replace Access denied.
                set
                {
                    Set(ref _targetExist, value, nameof(TargetExist));
                    TargetState = value ? EXISTS : MISSING;
                }
            }

            private bool _sourceExist;

            public bool SourceConnected
            {
                get { return _sourceConnected; }
                set
                {
                    Set(ref _sourceConnected, value, nameof(SourceConnected));
                    // The setter rewrites SourceState even when the value does not change, so a
                    // repeated false still resets the text to Access denied.
                    if (!_sourceConnected)
                    {
                        SourceState = NO_ACCESS;
                    }
                    else
                    {
                        // A reachable folder shows its existence state, for example Folder exists
                        // when SourceExist is true.
                        SourceState = SourceExist ? EXISTS : MISSING;
                    }
                }
            }

            public bool TargetConnected
            {
                get { return _targetConnected; }
                set
                {
                    // Mirrors SourceConnected for the target side; TargetExist must already be set
                    // for the text to be correct.
                    Set(ref _targetConnected, value, nameof(TargetConnected));
                    if (!_targetConnected)
                    {
                        TargetState = NO_ACCESS;
                    }
                    else
                    {
                        TargetState = TargetExist ? EXISTS : MISSING;
                    }
                }
            }

            public bool SourceExist
            {
                get { return _sourceExist; }
                set
                {
                    // Like TargetExist, it writes the state text without regard to the connection
                    // flag.
                    Set(ref _sourceExist, value, nameof(SourceExist));
                    SourceState = value ? EXISTS : MISSING;
                }
            }

            private bool _sourceConnected;
            private bool _targetConnected;
            private bool _sourceChecked;

            /// <summary>
            /// If source folder connection is tested
            /// </summary>
            public bool SourceChecked
            {
                get { return _sourceChecked; }
                set { Set(ref _sourceChecked, value, nameof(SourceChecked)); }
            }

            private bool _targetChecked;

            /// <summary>
            /// If target folder connection is tested
            /// </summary>
            public bool TargetChecked
            {
                get { return _targetChecked; }
                set { Set(ref _targetChecked, value, nameof(TargetChecked)); }
            }
        }
    }
}
