/*
 * Rebuilds the public library catalogue of a library server from the AML documents stored on it,
 * optionally signing each library before it is published again. The constructor wires up a
 * signature view model and, when the server already holds signature data, loads the signing key in
 * the background. Sign, the key and the building flag together decide whether BuildCommand is
 * enabled. A build reads the file list of every data profile, resolves each document, signs its
 * libraries when required, publishes every library into a fresh catalogue and reports to a bound
 * progress bar and log viewer. The catalogue is uploaded only when every document was registered.
 */
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Editor.Plugin.Contracts;
using Aml.Engine.Resources.Files;
using Aml.Engine.Resources.Catalogue;
using Aml.Tools.Licensing.Model;
using Aml.Engine.CAEX;
using Aml.Editor.Views.Controls;
using System.Windows.Input;
using System;
using System.Windows.Controls;
using Aml.Engine.Services.LibraryService;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Engine.Services.Model;
using Aml.Engine.Services.Signing;
using Aml.Engine.AmlObjects;

namespace Aml.Editor.ViewModels.Dialogs
{
    public class LibraryBaseCalculatonViewModel : DialogViewModel
    {
        private AMLLibraryServerAdminViewModel _serverAdmin;
        private bool _sign;
        private Product _signingKey;
        private bool _viewLog;
        private RelayCommand<object> _buildCommand;
        private bool _isBuilding;

        /// <summary>
        /// Reads through _serverAdmin, so the constructor must assign _serverAdmin before
        /// SignOptional or PrepareSigning touch Service.
        /// </summary>
        private AMLLibraryServerViewModel Service => _serverAdmin.Service;


        public LibraryBaseCalculatonViewModel(AMLLibraryServerAdminViewModel serverAdmin)
        {
            SignViewModel = new SignatureViewModel();
            SignViewModel.CanEmbedd = false;
            SignViewModel.PropertyChanged += SignViewModelPropertyChanged;
            // Signing starts on. For AML file servers SignOptional is false and the Sign setter
            // ignores changes, so signing stays mandatory there.
            _sign = true;

            _serverAdmin = serverAdmin;
            SignOptional = !Service.IsAMLFileServer;
            PrepareSigning();
            _buildCommand?.RaiseCanExecuteChanged();
        }

        private void SignViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A key chosen in the signature view becomes the signing key and refreshes
            // EnableSigning.
            if (e.PropertyName == nameof(SignatureViewModel.Product))
            {
                _signingKey = SignViewModel.Product;
                RaisePropertyChanged("EnableSigning");
            }
        }

        /// <summary>
        /// Runs from the constructor without being awaited. When the key arrives, it refreshes
        /// EnableSigning and the build command. If the server has no signature data, the key stays
        /// null until one is chosen in SignViewModel.
        /// </summary>
        private async void PrepareSigning()
        {
            if (Service.HasSignatureData)
            {
                (Product product, string result) = await AMLLibraryServerConfiguration.Instance.ActiveWriteableLibraryServer.LoadSignatureData();
                _signingKey = product;
                RaisePropertyChanged("EnableSigning");
                _buildCommand?.RaiseCanExecuteChanged();
            }
        }

        public LogViewer LogViewer { get; internal set; }

        /// <summary>
        /// True while signing is wanted but no key is loaded yet, that is, while a key still has to
        /// be supplied.
        /// </summary>
        public bool EnableSigning => Sign && _signingKey == null;

        public bool ViewLog
        {
            get
            {
                return _viewLog;
            }

            set
            {
                Set(ref _viewLog, value);
            }
        }

        public bool Sign
        {
            get
            {
                return _sign;
            }

            set
            {
                // Changes are dropped when signing is mandatory.
                if (!SignOptional)
                {
                    return;
                }

                Set(ref _sign, value);
                RaisePropertyChanged("EnableSigning");
                _buildCommand?.RaiseCanExecuteChanged();

            }
        }

        public bool SignOptional { get; }

        public SignatureViewModel SignViewModel { get; }

        public ICommand BuildCommand => _buildCommand ?? (_buildCommand = new RelayCommand<object>(BuildCommandExecute, BuildCommandCanExecute));

        /// <summary>
        /// While _isBuilding is set, BuildCommandCanExecute returns false. A successful rebuild
        /// sets Result to OK, and a failed one sets it to Retry.
        /// </summary>
        private async void BuildCommandExecute(object parameter)
        {
            _isBuilding = true;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            var progress = new Progress<int>(ReportProgress);
            var success = await RecreateLibraryCatalogAsync(progress);
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            _isBuilding = false;
            _serverAdmin.Status = success ? "Library Catalogue successfully recreated" : "Library Catalogue not recreated due to errors";
            MessageBox.Show(_serverAdmin.Status, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
            Result = success ? System.Windows.Forms.DialogResult.OK : System.Windows.Forms.DialogResult.Retry;
        }

        private bool BuildCommandCanExecute(object parameter)
        {
            // Example: with Sign on and no key yet, this gives false. Turning Sign off, which is
            // possible only when signing is optional, gives true.
            return !_isBuilding && (_signingKey != null || !Sign);
        }

        public ProgressBar ProgressBar { get; internal set; }
        private void ReportProgress(int value)
        {
            // The Progress<int> is created in BuildCommandExecute, so reports are posted back to
            // that context. The update then runs on the bar's Dispatcher at Render priority.
            ProgressBar.Dispatcher.Invoke(() => ProgressBar.Value = value, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Returns signatures keyed by library name. When no key is set, or when any library fails
        /// to sign, it returns an empty collection and false, which also drops the signatures
        /// already computed.
        /// </summary>
        private (NameValueCollection signatures, bool result) CreateSignatures(CAEXDocument document)
        {
            var signatures = new NameValueCollection();
            if (_signingKey == null)
            {
                return (signatures, false);
            }

            // The ECDSA service is unregistered on both exit paths of the loop, so registration
            // lasts only for this call.
            var service = ECDSASigningService.Register();
            foreach (CAEXObject library in document.CAEXFile)
            {
                // Any existing signature header is removed first, so an old signature is not part
                // of the library when the new one is computed.
                CAEXSignatureHeader.DeleteSignature(library);
                var signature = service.ComputeSignature(library, _signingKey.PrivateKey, _signingKey.Name);
                // Two libraries with the same name share one entry, and the later signature
                // replaces the earlier one.
                signatures[library.Name] = signature;
                if (string.IsNullOrEmpty(signature))
                {
                    LogViewer.WriteLine($"Library {library.Name} in {document.CAEXFile.FileName} could not be signed",
                        StringStyleEnum.errorText);
                    ECDSASigningService.UnRegister();
                    return (new NameValueCollection(), false);
                }
            }

            ECDSASigningService.UnRegister();

            return (signatures, true);
        }

        private async Task<bool> RecreateLibraryCatalogAsync(IProgress<int> progress)
        {
            var successfulTransfers = 0;
            // Without data profiles on the service there is nothing to rebuild.
            if (Service.LibraryServer.LibraryData == null || Service.LibraryServer.LibraryData.Count == 0)
            {
                return false;
            }

            // Files are read and libraries are published through the server entry that has the
            // read profile for this service name.
            var readServer = _serverAdmin.Configuration.LibraryServerWithReadProfile(_serverAdmin.ServiceName);
            if (readServer == null)
            {
                return false;
            }

            // reset existing library catalog
            readServer.LibraryCatalog = new PublicLibraryCatalog();

            var totalCount = 0;
            var files = new Dictionary<AMLLibraryServerDataProfile, List<AMLFileMetaModel>>();
            // totalCount is the number of files across all profiles. It is both the target for
            // success and the base for progress.
            foreach (var data in readServer.LibraryServer.LibraryData)
            {
                (List<AMLFileMetaModel> filesRead, string result) = await readServer.GetFilesAsync(data).ConfigureAwait(false);
                files[data] = filesRead;
                totalCount += files[data].Count;
            }

            if (totalCount == 0)
            {
                LogViewer.WriteLine("No library documents found on " + readServer.ServiceName);
                return false;
            }

            var count = 0;
            // Files from all profiles are processed in one flat sequence.
            foreach (var data in files.Values.SelectMany(l => l))
            {
                var (document, msg) = await MainViewModel.ReferenceResolverService.ResolveExternalDocumentAsync(data.URL, false);
                // A document that cannot be resolved is logged and counted for progress but not as
                // a success, so the catalogue will not be uploaded.
                if (document == null)
                {
                    LogViewer.WriteLine(msg, StringStyleEnum.errorText);
                    count++;
                }
                else
                {
                    var signatures = new NameValueCollection();
                    if (Sign)
                    {

                        var (sigs, success) = CreateSignatures(document);
                        signatures = sigs;
                        // When signing fails, the whole document is skipped before any of its
                        // libraries is published.
                        if (!success)
                        {
                            LogViewer.WriteLine(document.CAEXFile.FileName + " not registered.",
                                                StringStyleEnum.errorText);
                            count++;

                            continue;
                        }
                    }

                    bool librarySuccess = true;
                    // Each library is published with the document URL, the public key and its own
                    // signature. Without signing, the collection is empty and the signature passed
                    // is null.
                    foreach (var library in document.CAEXFile)
                    {
                        (var libraryVersion, var libMsg) = await readServer.PublishLibraryAsync(
                            library,
                            false,
                            data.URL,
                            _signingKey?.PublicKey,
                            signatures[library.Name]);
                        if (libraryVersion == null)
                        {
                            librarySuccess = false;
                            LogViewer.WriteLine($"Library {library.Name} in {document.CAEXFile.FileName}: {libMsg}", StringStyleEnum.errorText);
                            // The first failing library stops the rest of that document, which
                            // then counts as not registered.
                            break;
                        }
                    }

                    if (librarySuccess)
                    {
                        LogViewer.WriteLine(document.CAEXFile.FileName + " registered!");
                        successfulTransfers++;
                    }
                    else
                    {
                        LogViewer.WriteLine(document.CAEXFile.FileName + " not registered!", StringStyleEnum.errorText);
                    }

                    // Progress divides by totalCount + 2 to leave room before the final upload.
                    // With 8 files, the eighth report is 8*100/10 = 80, and 100 follows after the
                    // upload. Only this branch reports, so skipped documents raise count but show
                    // only at the next report.
                    progress.Report(++count * 100 / (totalCount + 2));
                }
            }

            // The catalogue is uploaded only when every file was registered. A single failure
            // leaves it un-uploaded, and the method returns false.
            if (successfulTransfers == totalCount)
            {
                var message = await Service.UploadLibraryCatalogAsync();
                progress.Report(100);
                // A null or empty message from the upload means success.
                if (!string.IsNullOrEmpty(message))
                {
                    LogViewer.WriteLine(message, StringStyleEnum.errorText);
                    return false;
                }
                else
                {
                    LogViewer.WriteLine($"{totalCount} documents are registered successfully.");
                    return true;
                }
            }
            else
            {
                LogViewer.WriteLine($"Only {successfulTransfers} out of {totalCount} documents found to register.");
                LogViewer.WriteLine("The library catalog was not recreated!", StringStyleEnum.errorText);
                progress.Report(100);
                return false;
            }
        }

    }
}
