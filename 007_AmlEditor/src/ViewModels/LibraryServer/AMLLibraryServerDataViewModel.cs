/*
 * A view model for editing one library-server data profile (a folder with its content type and
 * AutomationML edition), shown under a display name and checked for folder conflicts.
 * TestConnection and UpdateClassRepositories both get the library service from the owning server
 * view model and call CheckDataConnection, storing the outcome in ConnectionIsValid and
 * ConnectionIsTested. UpdateClassRepositories then opens a modal log window that loads the
 * existing repositories, registers classes from each AML library folder of the server until one
 * fails, and uploads the rebuilt repositories. Name is rebuilt from the server URL, port, base
 * address and Folder, and the indexer rejects folders shared between signature and non-signature
 * entries.
 */
using System.Linq;
using System.Threading.Tasks;
using Aml.Engine.Resources.Files;
using Aml.Engine.Services.Interfaces;
using Aml.Engine.Services.Model;
using Aml.Editor.Views.Controls;
using Aml.Editor.Views.Dialogs;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Aml.Engine.AmlObjects;
using Aml.Engine.Services.LibraryService;
using Aml.Engine.CAEX;

namespace Aml.Editor.ViewModels.LibraryServer;

public class AMLLibraryServerDataViewModel : CredentialsViewModel, IDataErrorInfo
{
    /// <summary>
    /// A null value means no check has run yet; true or false holds the last CheckDataConnection
    /// result.
    /// </summary>
    private bool? _connectionIsValid = null;
    private bool _connectionIsTested = false;
    private string _name;
    private AMLLibraryServerViewModel _serverViewModel;

    public AMLLibraryServerDataViewModel(AMLLibraryServerViewModel aMLLibraryServerViewModel, AMLLibraryServerDataProfile data) : base(data)
    {
        Data = data;
        this._serverViewModel = aMLLibraryServerViewModel;
        UpdateName();
    }

    /// <summary>
    /// Returns null on success, otherwise the service's message or a fixed text when no service is
    /// returned. ConnectionIsTested is set only on success, so UpdateClassRepositories checks a
    /// failed connection again.
    /// </summary>
    internal async Task<string> TestConnection()
    {
        var libraryService = await _serverViewModel.GetLibraryService().ConfigureAwait(false);
        if (libraryService != null)
        {
            var checkConnection = await libraryService.CheckDataConnection(Data).ConfigureAwait(false);
            ConnectionIsValid = checkConnection.Item1;
            if (!checkConnection.Item1)
            {
                return checkConnection.Item2;
            }
            ConnectionIsTested = true;
            return null;
        }
        return "No connection to service";
    }



    public bool? ConnectionIsValid { get => _connectionIsValid; set => Set(ref _connectionIsValid, value); }
    public bool ConnectionIsTested { get => _connectionIsTested; set => Set(ref _connectionIsTested, value); }
    /// <summary>
    /// Editing is blocked while the owning server is read-only, in addition to the base rules.
    /// </summary>
    public override bool CanEdit => base.CanEdit && IsEnabled;

    public bool IsEnabled => !_serverViewModel.IsReadonly;

    internal async Task<bool> UpdateClassRepositories()
    {
        bool error = false;
        // An earlier successful test is reused. If no service is returned, ConnectionIsValid keeps
        // its previous value, so a never-tested entry (null) reaches the error box below.
        if (!ConnectionIsTested)
        {
            var libraryService = await this._serverViewModel.GetLibraryService();
            if (libraryService != null)
            {
                var check = await libraryService.CheckDataConnection(Data);
                ConnectionIsValid = check.Item1;
                ConnectionIsTested = true;
            }
        }
        if (ConnectionIsValid != true)
        {
            MessageBox.Show("No connection to this folder.", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        // The work runs as an async dispatcher callback of the log view, which is then shown
        // modally; error is captured by the closure and read after ShowDialog returns.
        var logViewer = new LogView((logViewer) =>
        {
            logViewer.Dispatcher.InvokeAsync(async () =>
            {
                var libraryData = _serverViewModel.DataViewModelCollection.Where(d => d.ContentType == AMLFileContentType.AMLLibrary);
                logViewer.WriteLine("Loading existing class and type catalogues");
                // The repositories loaded here are passed to every catalogue build so that classes
                // are registered into them.
                var oldRepos = await _serverViewModel.CreateNewRepositories();
                foreach (var oldRepo in oldRepos)
                {
                    logViewer.WriteLine($"Existing {oldRepo.RepositoryType} loaded.");
                }

                foreach (var amlLibraryDataViewModel in libraryData)
                {
                    var createCatalog = await CreateClassCatalogsAsync(amlLibraryDataViewModel, oldRepos, logViewer);
                    if (!createCatalog)
                    {
                        // Returning here skips the upload and leaves the cursor override in place.
                        error = true;
                        return;
                    }
                }

                var upload = await _serverViewModel.UploadClassRepositories();
                if (!upload.Item1)
                {
                    logViewer.WriteLine(upload.Item2, StringStyleEnum.errorText);
                    error = true;
                }
                else
                {
                    logViewer.WriteLine("Class and Type Catalogues recreated");
                }
                Mouse.OverrideCursor = null;
            });
        })
        {
            Title = "Recreation of Class and Type Catalogues"
        };
        logViewer.ShowDialog();
        return !error;
    }

    /// <summary>
    /// A load error is logged and returns false, which aborts the whole recreation. Only
    /// CAEXDocument instances among the loaded documents contribute classes.
    /// </summary>
    private async Task<bool> CreateClassCatalogsAsync(AMLLibraryServerDataViewModel libraryDataFolder, ClassRepository[] oldRepos, LogViewer logViewer)
    {
        logViewer.WriteLine("Loading library documents.");
        (var documents, var errorMsg) = await this._serverViewModel.LoadLibrariesAsync(libraryDataFolder.Data);
        if (errorMsg != null)
        {
            logViewer.WriteLine($"Loading library documents failed {errorMsg}.", StringStyleEnum.errorText);
            return false;
        }

        foreach (var caexDocument in documents.OfType<CAEXDocument>())
        {
            logViewer.WriteLine($"Classes from {caexDocument.CAEXFile.FileName} are registered.");
            this._serverViewModel.RecreateClassRepositories(caexDocument, oldRepos, logViewer);
        }

        return true;
    }


    public bool IsReadonly => this._serverViewModel.IsReadonly;

    internal override void UpdateName()
    {
        var url = "";
        if (!string.IsNullOrEmpty(this._serverViewModel.ServerURL))
        {
            url = this._serverViewModel.ServerURL.TrimEnd('/');
        }
        if (this._serverViewModel.PortNumber > 0)
        {
            url += ":" + this._serverViewModel.PortNumber;
        }
        if (!string.IsNullOrEmpty(_serverViewModel.BaseAddress))
        {
            url += "/" + _serverViewModel.LibraryServer.GetResolvedBaseAddress(Data).Trim('/');
        }
        if (!string.IsNullOrEmpty(this.Folder))
        {
            url += "/" + this.Folder.Trim('/');
        }
        var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(AMLFileContentType));
        this.Name = $"{converter.ConvertToString(this.ContentType)}: {url}";

    }

    public string Name { get => _name; set => Set(ref _name, value); }
    public AMLFileContentType ContentType => Data.ContentType;
    

    /// <summary>
    /// AutomationML Edition
    /// </summary>
    public AMLEditionEnum AutomationMLEdition {
        get => Data.AutomationMLEdition;
        set
        {
            // When the server refuses the edition, the value is ignored and no change notification
            // is raised.
            if (!_serverViewModel.CanAssignEdition(Data, value))
                return;

            // Set needs a ref target, so a local copy is compared and notified, then written back
            // to the profile.
            var tempCopy = Data.AutomationMLEdition;
            if (Set(ref tempCopy, value))
                Data.AutomationMLEdition = tempCopy;
        }
    }

    public string Folder
    {
        get => Data.Folder;
        set
        {
            var tempCopy = Data.Folder;
            // Name depends on Folder, so it is rebuilt after each actual change.
            if (Set(ref tempCopy, value))
            {
                Data.Folder = value;
                UpdateName();
            }
        }
    }

    public AMLLibraryServerDataProfile Data { get; }

        public string Error => "";

    /// <summary>
    /// Only a non-empty Folder is validated. A signature-certificate entry fails when another entry
    /// of a different type uses the same folder; any other entry fails when it matches the server's
    /// signature folder. Matching is exact string equality, so "a" and "/a/" count as different
    /// folders.
    /// </summary>
    public string this[string columnName]
    {
        get
        {
            if (columnName == nameof(Folder) && !string.IsNullOrEmpty(Folder))
            {
                if (ContentType == AMLFileContentType.SignatureCertificate &&
                    _serverViewModel.DataViewModelCollection.Any(d => d.Folder == this.Folder && d.ContentType != AMLFileContentType.SignatureCertificate))
                {
                    return "This folder is already used. The signature keyfile needs a unique location.";
                }

                if (ContentType != AMLFileContentType.SignatureCertificate)
                {
                    if (_serverViewModel.SignatureData?.Folder == this.Folder)
                    {
                        return "This folder is already used to store the signature keyfile. It cannot be reused.";
                    }
                }
            }

            return null;
        }
    }
}
