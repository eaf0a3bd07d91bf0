using Aml.Editor.Logger;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.Util;
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Editor.Views.Controls;
using Aml.Engine.AmlObjects;
using Aml.Engine.AmlObjects.Extensions;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Catalogue;
using Aml.Engine.Resources.Files;
using Aml.Engine.Services;
using Aml.Engine.Services.Interfaces;
using Aml.Engine.Services.LibraryService;
using Aml.Engine.Services.Model;
using Aml.Tools.Licensing.Model;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net.Http;
using System.Runtime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using static Aml.Editor.Logger.LoggerService;

namespace Aml.Editor.ViewModels.LibraryServer
{
    /// <summary>
    /// The AMLLibraryServerViewModel type.
    /// </summary>
    /// <seealso cref="System.ComponentModel.IDataErrorInfo" />
    /// <seealso cref="Aml.Editor.ViewModels.CredentialsViewModel" />
    public class AMLLibraryServerViewModel : CredentialsViewModel, IDataErrorInfo
    {
        /// <summary>
        /// THe semaphore to ensure single access of service profile on URL query
        /// </summary>
        private SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Gets the data view model collection.
        /// </summary>
        /// <value>The data view model collection.</value>
        public ObservableCollection<AMLLibraryServerDataViewModel> DataViewModelCollection { get; set; } = new ObservableCollection<AMLLibraryServerDataViewModel>();

        /// <summary>
        /// Gets the <see cref="ClassRepository"/>s
        /// </summary>
        /// <value>The repositories.</value>
        public ConcurrentDictionary<Type, ClassRepository> Repositories { get; } = new ConcurrentDictionary<Type, ClassRepository>();

        /// <summary>
        /// The add data command
        /// </summary>
        private RelayCommand<object> _addDataCommand;

        /// <summary>
        /// The admin command
        /// </summary>
        private RelayCommand<object> _adminCommand;

        /// <summary>
        /// The check connection command
        /// </summary>
        private RelayCommand<object> _checkDataCommand;

        /// <summary>
        /// The delete data command
        /// </summary>
        private RelayCommand<object> _deleteDataCommand;

        /// <summary>
        /// The is public
        /// </summary>
        private bool _isPublic;

        /// <summary>
        /// The selected data
        /// </summary>
        private AMLLibraryServerDataViewModel _selectedData;

        /// <summary>
        /// The URL
        /// </summary>
        private string _url;

        /// <summary>
        /// The file path
        /// </summary>
        private string _filePath;

        /// <summary>
        /// The is allowed
        /// </summary>
        private bool _isAllowed;

        /// <summary>
        /// The library catalog
        /// </summary>
        private PublicLibraryCatalog _libraryCatalog;

        /// <summary>
        /// The Library Service
        /// </summary>
        private IAMLLibraryService _libraryService;

        /// <summary>
        /// The is fully defined
        /// </summary>
        private bool _isFullyDefined;

        /// <summary>
        /// The is connection checked
        /// </summary>
        private bool _connectonIsTested;

        /// <summary>
        /// The is connection valid
        /// </summary>
        private bool? _connectionIsValid;

        internal const string NOCLASSCATALOG = "No class catalogue defined";

        internal const string NOACCESS = "No connection to {0}";

        internal const string NODATA = "No {0} data available";

        internal const string NODATACONFIG = "No configuration for {0} data";

        /// <summary>
        /// The allow write
        /// </summary>
        private bool _allowWrite;

        /// <summary>
        /// Initializes a new instance of the <see cref="AMLLibraryServerViewModel" /> class.
        /// </summary>
        /// <param name="amlServer">The aml server.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="filePath">The file path.</param>
        public AMLLibraryServerViewModel(AMLLibraryServerProfile amlServer, AMLLibraryServerConfiguration configuration, string filePath = "") : base(amlServer)
        {
            Configuration = configuration;
            LibraryServer = amlServer;
            FilePath = filePath;
            IsAllowed = true;
            ReadData();
            AllowWriteAccess = true;
            // Runs after ReadData and after IsAllowed/AllowWriteAccess are set, because
            // IsAMLFileServer reads ServerName and ServiceName from the profile; a profile that
            // matches the single container file service is shown read-only.
            IsReadonly = IsAMLFileServer;
            // Only read-access profiles start as public; a write profile is always private, which
            // also keeps its credentials editable.
            IsPublic = amlServer.AccessRights == AccessRightsEnum.Read;
            // Selects the first data entry, or null when the profile has no data, which disables
            // the check command.
            SelectedData = DataViewModelCollection.FirstOrDefault();
            // Builds URL from ServerURL, port and base address and refreshes every data entry
            // name, so it must run after ReadData has filled the collection.
            UpdateName();
        }

        /// <summary>
        /// Gets the name of the proposed file.
        /// </summary>
        /// <value>The name of the proposed file.</value>
        public string ProposedFileName
        {
            get
            {
                // Produces a name such as "Lib(Read).profile.json" for a service named "Lib" with
                // read access, so read and write profiles of one service get separate files.
                return $"{ServiceName}({AccessRights}).profile.json";
            }
        }

        /// <summary>
        /// Gets or sets the access rights
        /// </summary>
        /// <value>The access rights.</value>
        public AccessRightsEnum AccessRights
        {
            get { return LibraryServer.AccessRights; }
            set
            {
                // Set compares against a local copy, because the value is stored on the profile,
                // not in a backing field.
                var accessRights = LibraryServer.AccessRights;
                if (Set(ref accessRights, value))
                {
                    LibraryServer.AccessRights = value;
                    if (value == AccessRightsEnum.Write)
                    {
                        // A write profile cannot be public; clearing IsPublic also raises
                        // IsPrivate and CanEditCredentials.
                        IsPublic = false;
                    }
                    RaisePropertyChanged(nameof(ExtendedServerName));
                    RaisePropertyChanged(nameof(ExtendedServiceName));
                    RaisePropertyChanged(nameof(ServiceNameRights));
                    RaisePropertyChanged(nameof(ServiceName));
                    // PartnerServer depends on the access rights and also updates IsFullyDefined
                    // as a side effect when the view reads it.
                    RaisePropertyChanged(nameof(PartnerServer));
                }
                // Raised even when the value is unchanged, so a binding that offered a rejected
                // choice rereads the stored value.
                RaisePropertyChanged(nameof(AccessRights));
            }
        }

        /// <summary>
        /// Gets the add data command.
        /// </summary>
        /// <value>The add data command.</value>
        public ICommand AddDataCommand
        {
            get
            {
                return _addDataCommand
                    ?? (_addDataCommand = new RelayCommand<object>(AddDataCommandExecute, AddDataCommandCanExecute));

            }
        }

        /// <summary>
        /// Gets the admin command.
        /// </summary>
        /// <value>The admin command.</value>
        public ICommand AdminCommand
        {
            get
            {
                return _adminCommand
                    ?? (_adminCommand = new RelayCommand<object>(AdminCommandExecute, AdminCommandCanExecute));
            }
        }

        /// <summary>
        /// Gets or sets the base address.
        /// </summary>
        /// <value>The base address.</value>
        public string BaseAddress
        {
            get { return LibraryServer.BaseAddress; }
            set
            {
                var baseAddress = LibraryServer.BaseAddress;
                // Only a real change rebuilds the URL and the data entry names.
                if (Set(ref baseAddress, value))
                {
                    LibraryServer.BaseAddress = value;
                    UpdateName();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether can admin.
        /// </summary>
        /// <value><c>true</c> if can admin; otherwise, <c>false</c>.</value>
        public bool CanAdmin
        {
            get
            {
                // A limited licence with a maximum count of zero forbids administration, even for
                // write profiles.
                Feature feature = Licensing.EditorLicense[FeatureTypeEnum.WriteServiceProfilesCount];
                if (feature.IsLimited && feature.MaxCount == 0)
                    return false;
                // Only write profiles can be administered.
                return AccessRights == AccessRightsEnum.Write;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can edit.
        /// </summary>
        /// <value><c>true</c> if this instance can edit; otherwise, <c>false</c>.</value>
        public override bool CanEdit => base.CanEdit && IsEnabled;

        /// <summary>
        /// Gets a value indicating whether the credentials can be edited.
        /// </summary>
        /// <value><c>true</c> if the credentials can be edited; otherwise, <c>false</c>.</value>
        public bool CanEditCredentials => CanEdit || IsPrivate;

        /// <summary>
        /// Gets the check data command.
        /// </summary>
        /// <value>The check data command.</value>
        public ICommand CheckDataCommand
        {
            get
            {
                return _checkDataCommand
                    ?? (_checkDataCommand = new RelayCommand<object>(CheckDataCommandExecute, p => SelectedData != null));

            }
        }

        /// <summary>
        /// Gets a value indicating whether the connections were already checked.
        /// </summary>
        /// <value><c>true</c> if the connections were already checked; otherwise, <c>false</c>.</value>
        public bool ConnectionsAreTested => DataViewModelCollection.All(d => d.ConnectionIsTested);

        /// <summary>
        /// Gets a value indicating whether the connections have been verified.
        /// </summary>
        /// <value><c>true</c> if the connections have been verified; otherwise, <c>false</c>.</value>
        public bool ConnectionsAreValid => DataViewModelCollection.All(d => d.ConnectionIsValid == true);

        /// <summary>
        /// Gets the delete data command.
        /// </summary>
        /// <value>The delete data command.</value>
        public ICommand DeleteDataCommand
        {
            get
            {
                return _deleteDataCommand
                    ?? (_deleteDataCommand = new RelayCommand<object>(DeleteDataCommandExecute, DeleteDataCommandCanExecute));

            }
        }

        /// <summary>
        /// Gets or sets the domain.
        /// </summary>
        /// <value>The domain.</value>
        public string Domain { get; set; }

        /// <summary>
        /// Gets the extended server name.
        /// </summary>
        /// <value>The extended server name.</value>
        public string ExtendedServerName
        {
            get
            {
                return $"{ServerName} ({AccessRights})";
            }
        }

        /// <summary>
        /// Gets the extended service name.
        /// </summary>
        /// <value>The extended service name.</value>
        public string ExtendedServiceName
        {
            get
            {
                return ServerName + " :: " + ServiceName;
            }
        }

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>The file path.</value>
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                Set(ref _filePath, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is the connection for the single container file.
        /// </summary>
        /// <value>
        /// <c>true</c> if this is the connection for the single container file; otherwise, <c>false</c>.
        /// </value>
        public bool IsAMLFileServer
        {
            get
            {
                // AMLFileService holds "server#service"; an empty setting or an empty ServerName
                // means this is not the container file connection.
                if (!string.IsNullOrEmpty(StartPageViewModel.AMLFileService) && !string.IsNullOrEmpty(ServerName))
                {
                    var services = StartPageViewModel.AMLFileService.Split('#');
                    // A value without '#' cannot name a service, so it never matches.
                    if (services.Length < 2)
                        return false;
                    // Both parts must match exactly, with case-sensitive comparison.
                    return ServerName == services[0] && ServiceName == services[1];
                }
                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is allowed.
        /// </summary>
        /// <value><c>true</c> if this instance is allowed; otherwise, <c>false</c>.</value>
        public bool IsAllowed
        {
            get { return _isAllowed; }
            set
            {
                Set(ref _isAllowed, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="AMLLibraryServerViewModel" /> is modifiable.
        /// </summary>
        /// <value><c>true</c> if this instance is editable; otherwise, <c>false</c>.</value>
        public bool IsEnabled
        {
            get { return !IsReadonly; }
        }

        /// <summary>
        /// Gets a value indicating whether this profiles needs a password
        /// </summary>
        /// <value><c>true</c> if this profile needs a password; otherwise, <c>false</c>.</value>
        public bool IsPasswordProteced
        {
            get
            {
                // An empty profile password still counts as protected when any library data entry
                // has its own password.
                if (string.IsNullOrEmpty(Credentials.Password))
                {
                    // Null LibraryData means no library entries and therefore no password.
                    return LibraryServer.LibraryData?.Any(l => !string.IsNullOrEmpty(l.Password)) ?? false;
                }
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is private.
        /// </summary>
        /// <value><c>true</c> if this instance is private; otherwise, <c>false</c>.</value>
        public bool IsPrivate
        {
            get { return !IsPublic; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is public.
        /// </summary>
        /// <value><c>true</c> if this instance is public; otherwise, <c>false</c>.</value>
        public bool IsPublic
        {
            get { return _isPublic; }
            set
            {
                if (Set(ref _isPublic, value))
                {
                    RaisePropertyChanged(nameof(IsPrivate));
                    RaisePropertyChanged(nameof(CanEditCredentials));
                }
            }
        }

        /// <summary>
        /// Gets or a value indicating if the <see cref="AMLLibraryServerViewModel"/>is read-only.
        /// </summary>
        /// <value><c>true</c> if the <see cref="AMLLibraryServerViewModel"/>is read only otherwise, <c>false</c>.</value>
        public bool IsReadonly { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is a server.
        /// </summary>
        /// <value><c>true</c> if this instance is a server; otherwise, <c>false</c>.</value>
        public bool IsServer
        {
            get
            {
                return LibraryServer.NetworkProtocol != NetworkProtocolEnum.File;
            }
        }

        /// <summary>
        /// Gets or sets library catalog. Public for read ad write access.
        /// </summary>
        /// <value>The library catalog.</value>
        public PublicLibraryCatalog LibraryCatalog
        {
            get
            {
                // A read profile always keeps its own catalogue.
                if (AccessRights == AccessRightsEnum.Read)
                    return _libraryCatalog;
                // should use the same catalog as the read-access counterpart
                var counterpart = Configuration.LibraryServerWithReadProfile(ServiceName);
                // With no read counterpart, or when the lookup returns a profile with the same
                // rights, this profile falls back to its own field and no recursion through the
                // counterpart occurs.
                if (counterpart == null || counterpart.AccessRights == AccessRights)
                    return _libraryCatalog;
                // This reads the counterpart property, whose getter returns its own field, because
                // the counterpart has read access.
                return counterpart.LibraryCatalog;
            }
            set
            {
                // The setter mirrors the getter, so a catalogue stored through a write profile
                // goes to the read counterpart when there is one.
                if (AccessRights == AccessRightsEnum.Read)
                    _libraryCatalog = value;
                else
                {
                    // should use the same catalog as the read-access counterpart
                    var counterpart = Configuration.LibraryServerWithReadProfile(ServiceName);
                    if (counterpart == null || counterpart.AccessRights == AccessRights)
                        _libraryCatalog = value;
                    else
                        counterpart.LibraryCatalog = value;
                }
            }
        }

        /// <summary>
        /// Gets the library server.
        /// </summary>
        /// <value>The library server.</value>
        public AMLLibraryServerProfile LibraryServer { get; protected set; }

        /// <summary>
        /// Gets the port number.
        /// </summary>
        /// <value>The port number.</value>
        public int PortNumber
        {
            get { return LibraryServer.PortNumber; }
            set
            {
                var portNumber = LibraryServer.PortNumber;
                // A port of zero or less is left out of the URL by UpdateName.
                if (Set(ref portNumber, value))
                {
                    LibraryServer.PortNumber = value;
                    UpdateName();
                }
            }
        }

        /// <summary>
        /// Gets or sets the producer.
        /// </summary>
        /// <value>The producer.</value>
        public string Producer
        {
            get; set;
        }

        /// <summary>
        /// Gets the protocol.
        /// </summary>
        /// <value>The protocol.</value>
        public NetworkProtocolEnum Protocol
        {
            get { return LibraryServer.NetworkProtocol; }
            set
            {
                var protocol = LibraryServer.NetworkProtocol;
                if (Set(ref protocol, value))
                {
                    LibraryServer.NetworkProtocol = value;
                    UpdateName();
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected data.
        /// </summary>
        /// <value>The selected data.</value>
        public AMLLibraryServerDataViewModel SelectedData
        {
            get { return _selectedData; }
            set
            {
                Set(ref _selectedData, value);
            }
        }

        /// <summary>
        /// Gets the name of the server.
        /// </summary>
        /// <value>The name of the server.</value>
        public string ServerName
        {
            get { return LibraryServer.ServerName; }
            set
            {
                var oldService = LibraryServer.ServerName;
                if (Set(ref oldService, value))
                {
                    LibraryServer.ServerName = value;
                    // When the service name is still empty, it takes the previous server name; on
                    // the first assignment that previous value can itself be null or empty.
                    if (string.IsNullOrEmpty(LibraryServer.ServiceName))
                        ServiceName = oldService;
                    // The URL includes ServerURL, which is taken from the profile, so it is
                    // rebuilt after every server change.
                    UpdateName();
                    RaisePropertyChanged(nameof(ExtendedServerName));
                    RaisePropertyChanged(nameof(ExtendedServiceName));
                }
            }
        }

        /// <summary>
        /// Gets the server URL.
        /// </summary>
        /// <value>The server URL.</value>
        public string ServerURL
        {
            get { return LibraryServer.ServerURL; }
        }

        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        public string ServiceName
        {
            get { return LibraryServer.ServiceName; }
            set
            {
                var oldService = LibraryServer.ServiceName;
                // Changing the service name affects partner lookup and the duplicate-name
                // validation in the indexer.
                if (Set(ref oldService, value))
                {
                    LibraryServer.ServiceName = value;
                    RaisePropertyChanged(nameof(ExtendedServiceName));
                    RaisePropertyChanged(nameof(ServiceNameRights));
                    // Reading PartnerServer recomputes IsFullyDefined from the new name.
                    RaisePropertyChanged(nameof(PartnerServer));
                }
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance has a signature data.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a signature data; otherwise, <c>false</c>.
        /// </value>
        internal bool HasSignatureData => SignatureData != null;

        /// <summary>
        /// Gets the extended service name.
        /// </summary>
        /// <value>
        /// The extended service name.
        /// </value>
        public string ServiceNameRights
        {
            get
            {
                return $"{ServiceName} :: {AccessRights}";
            }
        }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public string URL
        {
            get { return _url; }
            set
            {
                Set(ref _url, value);
            }
        }

        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        /// <value>The configuration.</value>
        internal AMLLibraryServerConfiguration Configuration { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is registered.
        /// </summary>
        /// <value><c>true</c> if this instance is registered; otherwise, <c>false</c>.</value>
        internal bool IsRegistered { get; private set; }

        /// <summary>
        /// Gets the library service.
        /// </summary>
        /// <value>The library service.</value>
        internal IAMLLibraryService LibraryService
        {
            get
            {
                // The service stays hidden until registration succeeds; the field may already hold
                // an instance whose registration failed.
                if (!IsRegistered)
                    return null;
                return _libraryService;
            }
            private set
            {
                _libraryService = value;
            }
        }

        /// <summary>
        /// Occurs when [connection tested].
        /// </summary>
        internal event EventHandler ConnectionTested;

        /// <summary>
        /// Gets the library service asynchronous.
        /// </summary>
        /// <returns></returns>
        internal async Task<IAMLLibraryService> GetLibraryService()
        {
            // Fast path without the semaphore once a registered service exists.
            if (LibraryService != null)
            {
                return LibraryService;
            }
            // multiple thread access  to a new service profile may cause multiple URL querries issue
            try
            {
                // Only one caller at a time may create and register the service, so one profile
                // never sends concurrent first URL queries.
                await semaphore.WaitAsync();
                // Checked again inside the semaphore because a caller that waited may find that a
                // preceding caller has already registered the service.
                if (LibraryService != null)
                {
                    return LibraryService;
                }
                //only register once
                if (_libraryService == null)
                {
                    switch (LibraryServer.NetworkProtocol)
                    {
                        case NetworkProtocolEnum.WebDAV:
                            LibraryService = new WebDAVClient();
                            break;
                        case NetworkProtocolEnum.WebDAVHttps:
                            LibraryService = new WebDAVHttpsClient();
                            break;
                        case NetworkProtocolEnum.File:
                            LibraryService = new FileClient();
                            break;
                        // Protocols without a client return null without registering, so every
                        // later call enters the semaphore again.
                        default:
                            return null;
                    }
                }
                // May show a blocking question about repeated failed logins; answering No marks
                // the connection as tested and invalid.
                if (!CanCheckConnection())
                {
                    return null;
                }
                // ConfigureAwait(false) lets the rest of the method continue on a thread-pool
                // thread, so later property setters may raise change notifications away from the
                // UI thread.
                IsRegistered = await _libraryService.RegisterServerProfileAsync(LibraryServer).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger().WriteException(ex);
                return null;
            }
            finally
            {
                // Runs on every path, including the early returns inside the try block, so the
                // semaphore is never left held.
                semaphore.Release(); // Release semaphore   
            }

            //In case of connection error we will not try again until user selects check connections
            ConnectionIsTested = true;
            // Setting false raises ConnectionTested for the active read profile, and only when the
            // value changes.
            ConnectionIsValid = IsRegistered;
            return LibraryService;
        }

        /// <summary>
        /// Gets the signature data.
        /// </summary>
        /// <value>The signature data.</value>
        internal AMLLibraryServerDataProfile SignatureData
        {
            get
            {
                // Signature data is looked up in AdministrationData; null or missing data returns
                // null.
                var list = LibraryServer.AdministrationData;
                if (list == null)
                    return null;
                return list.FirstOrDefault(d => d.ContentType == AMLFileContentType.Signature);
            }
        }

        /// <summary>
        /// Gets an error message indicating what is wrong with this object.
        /// </summary>
        /// <value>The error message.</value>
        public string Error => null;

        /// <summary>
        /// Gets the partner server.
        /// </summary>
        /// <remarks>The partner server is used for write access to.</remarks>
        /// <value>The partner server.</value>
        public string PartnerServer
        {
            get
            {
                // The partner has the same service name, different access rights and is allowed;
                // the first match wins.
                var partner = Configuration.LibraryServerCollection.FirstOrDefault(s=> s.ServiceName == ServiceName && s.AccessRights != AccessRights && s.IsAllowed);
                if (partner != null)
                {
                    // This getter writes IsFullyDefined, so that flag is accurate only after
                    // PartnerServer has been read, which happens when the access rights or the
                    // service name change.
                    IsFullyDefined = true;
                    return partner.ExtendedServiceName;
                }
                IsFullyDefined = false;
                // The access rights are inverted: a write profile without a partner is missing a
                // read profile, and the reverse.
                var defaultServer = AccessRights == AccessRightsEnum.Write ? AccessRightsEnum.Read : AccessRightsEnum.Write;// write check read and vice versa
                if (defaultServer == AccessRightsEnum.Write)
                {
                    // This branch is reached only for a read profile, because the inverted rights
                    // are Write.
                    return "No service defined for write access!";
                }
                // For a write profile this reports that the service would also be used for
                // reading.
                return "undefined; " + ServiceName + " is also used for " + defaultServer.ToString();  
            }
        }

        public bool IsFullyDefined
        {
            get { return _isFullyDefined; }
            set
            {
                Set(ref _isFullyDefined, value);
            }
        }

        /// <summary>
        /// Gets the validation error for the property with the given name.
        /// </summary>
        /// <param name="columnName">The name of the property.</param>
        /// <returns>The error message or <c>null</c>.</returns>
        public string this[string columnName]
        {
            get
            {
                if (columnName == nameof(ServerName))
                {
                    // Whitespace counts as empty.
                    if (string.IsNullOrWhiteSpace(ServerName))
                    {
                        return "The host name must not be empty!";
                    }
                }
                else if (columnName == nameof(ServiceName))
                {
                    if (string.IsNullOrWhiteSpace(ServiceName))
                    {
                        return "The service name must not be empty!";
                    }
                    // Service names must be unique per access rights; one read and one write
                    // profile may share a name, and that pairing is how partners are found.
                    if (Configuration.LibraryServerCollection.Where(a => a.AccessRights == AccessRights && a != this).Any(s => s.ServiceName == ServiceName))
                    {
                        return "The service name is already used for a different profile with equal access rights.";
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Loads from file.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="filePath">The file path.</param>
        /// <returns>AMLLibraryServerViewModel.</returns>
        public static AMLLibraryServerViewModel LoadFromFile(AMLLibraryServerConfiguration configuration, string filePath)
        {
            // A missing file gives null, not an exception; a malformed file still throws from
            // LoadFromString.
            if (!File.Exists(filePath))
            {
                return null;
            }
            // The path is kept on the new model so SaveToFile without an argument writes back to
            // it.
            var amlServer = AMLLibraryServerProfile.LoadFromString(File.ReadAllText(filePath));
            return new AMLLibraryServerViewModel(amlServer, configuration, filePath);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connection tested.
        /// </summary>
        /// <value><c>true</c> if this instance is connection tested; otherwise, <c>false</c>.</value>
        public bool ConnectionIsTested
        {
            get { return _connectonIsTested; }
            set
            {
                Set(ref _connectonIsTested, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is connection valid.
        /// </summary>
        /// <value><c>true</c> if this instance is connection valid; otherwise, <c>false</c>.</value>
        public bool? ConnectionIsValid
        {
            get { return _connectionIsValid; }
            set
            {
                if (Set(ref _connectionIsValid, value))
                {
                    try
                    {
                        //Only handle connect-test-events of the read-access profile
                        if (ServiceName == Configuration.ActiveReadOnlyLibraryServer?.ServiceName)
                            ConnectionTested?.Invoke(this, EventArgs.Empty);
                    }
                    catch // this invokation in this thread should not throw, anyway
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Determines whether this instance can access the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns><c>true</c> if this instance can access the data, <c>false</c> otherwise.</returns>
        internal bool CanAccessData(AMLLibraryServerDataProfile data)
        {
            // A tested and failed profile blocks all its data; an untested profile falls through
            // to the data entry check.
            if (ConnectionIsTested)
            {
                if(ConnectionIsValid != true)
                {
                    return false;
                }
            }
            // Data that is not in this profile's collection is never accessible, including data
            // that belongs to another profile.
            var vm = DataViewModelCollection.FirstOrDefault(d => d.Data == data);
            if (vm == null)
                return false;
            // An untested data entry is assumed accessible, so the first real request performs the
            // check.
            if (vm.ConnectionIsTested)
                return vm.ConnectionIsValid == true;
            return true;
        }

        /// <summary>
        /// Gets the no service access.
        /// </summary>
        /// <value>The no service access.</value>
        internal string NoServiceAccess
        {
            get
            {
                return string.Format(NOACCESS, ServiceNameRights);
            }
        }

        /// <summary>
        /// Gets the documents asynchronous.
        /// </summary>
        /// <param name="data">The server data.</param>
        /// <returns>A tuple of a list of <see cref="AMLFileMetaModel"/>s or an empty one and a status message.</returns>
        public async Task<(List<AMLFileMetaModel> files, string message)> GetFilesAsync(AMLLibraryServerDataProfile data)
        {
            try
            {
                // Refused access returns an empty list with a message rather than throwing, as all
                // loaders here do.
                if (!CanAccessData(data))
                {
                    return (new List<AMLFileMetaModel>(), NoServiceAccess);
                }
                var client = await GetLibraryService();
                if (client != null)
                {
                    var documents = await client.GetDocumentsAsync(data);
                    // An empty result with a response message means failure; an empty result
                    // without a message is a valid empty folder.
                    if (documents.Count == 0 && !String.IsNullOrEmpty(client.ResponseMessage))
                    {
                        ConnectionIsValid = false;
                        return (new List<AMLFileMetaModel>(), client.ResponseMessage);
                    }
                    return (documents, null);
                }
                return (new List<AMLFileMetaModel>(), NoServiceAccess);
            }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger()?.WriteException(ex);
                return (new List<AMLFileMetaModel>(), ex.Message);
            }
        }

        /// <summary>
        /// Determines whether [is public library] [the specified library].
        /// </summary>
        /// <param name="lib">The lib.</param>
        /// <param name="libName">Name of the lib. If not defined the Name attribute will be used</param>
        /// <returns><c>true</c> if [is public library] [the specified library]; otherwise, <c>false</c>.</returns>
        /// <remarks>The libraries name and type must be contained in the servers library catalog and at least one version must be defined.
        /// The caexType is deprecated and must be equal for both profiles!</remarks>
        public bool IsPublicLibrary(CAEXObject lib, string libName = null)
        {
            // Only library elements can be published; any other CAEX object returns false.
            if (lib is not ICAEXLibrary)
            {
                return false;
            }
            if (LibraryCatalog == null)
            {
                // Blocks on the async load; the scope removes the synchronization context so
                // continuations do not need the UI thread that is waiting here.
                using (NoSynchronizationContextScope.DisposableSynchronizationContext _ = NoSynchronizationContextScope.Enter())
                {
                    // The setter follows the read/write counterpart rule, so the loaded catalogue
                    // may be stored on the read profile.
                    LibraryCatalog = LoadLibraryCatalogAsync().Result.Item1;
                }
                if (LibraryCatalog == null)
                {
                    return false; //An error has occured (e.g. catalog not uploaded)
                }
            }
            // Catalogue lookups use the element tag name, then the library name.
            var type = LibraryCatalog[lib.TagName];
            if (type == null)
                return false;
            // An explicit libName overrides the library's own Name.
            var library = type[libName ?? lib.Name];
            if (library == null)
                return false;
            // A library entry with no versions does not count as published.
            return library.Versions.Any();
        }

        /// <summary>
        /// Determines whether [is public library version] [the specified library].
        /// </summary>
        /// <param name="lib">The lib.</param>
        /// <param name="version">Library Version</param>
        /// <returns><c>true</c> if [is public library version] [the specified library]; otherwise, <c>false</c>.</returns>
        public bool IsPublicLibraryVersion(CAEXObject lib, out PublicLibraryCatalog.LibraryVersion version)
        {
            version = null;
            if (lib is not ICAEXLibrary)
            {
                return false;
            }
            if (LibraryCatalog == null)
            {
                using (NoSynchronizationContextScope.DisposableSynchronizationContext _ = NoSynchronizationContextScope.Enter())
                {
                    LibraryCatalog = LoadLibraryCatalogAsync().Result.Item1;
                }
                if (LibraryCatalog == null)
                {
                    return false; //An error has occured (e.g. catalog not uploaded)
                }
            }
            var type = LibraryCatalog[lib.TagName];
            if (type == null)
                return false;
            var library = type[lib.Name];
            if (library == null)
                return false;
            // A version matches on both library version and CAEX schema version, so the same
            // version number under another schema version is a different entry.
            version = library[lib.Version, lib.CAEXDocument.SchemaVersionString];
            return version != null;
        }

        /// <summary>
        /// Loads the class repository asynchronous.
        /// </summary>
        /// <param name="classType"></param>
        /// <returns>A repository of the class defintion class libraries</returns>
        public async Task<(ClassRepository, string)> LoadClassRepositoryAsync(Type classType)
        {
            if (LibraryServer?.ClassCatalogData == null)
            {
                return (null, NOCLASSCATALOG);
            }
            // A cached repository with no items is reloaded, so an empty local fallback is retried
            // on the next call.
            if (Repositories.TryGetValue(classType, out ClassRepository repository) && repository.Items.Any())
            {
                return (repository, null);
            }
            try
            {
                if (!CanAccessData(LibraryServer.ClassCatalogData))
                {
                    return (null, NoServiceAccess);
                }
                var client = await GetLibraryService();
                if (client != null)
                {
                    // Maps the CAEX library type to the repository kind stored on the server.
                    var repoType = ClassRepositoryEnumExtension.ClassRepositoryFromType(classType);
                    var obj = await client.LoadClassRepositoryAsync(LibraryServer.ClassCatalogData, repoType);
                    repository = obj as ClassRepository;
                    if (repository != null)
                    {
                        // Concurrent loads for different types can run at once, which is why the
                        // cache is a ConcurrentDictionary.
                        Repositories[classType] = repository;
                    }
                    else if (String.IsNullOrEmpty(client.ResponseMessage))
                    {
                        // no repository defined on server: take the local one
                        repository = new ClassRepository(repoType);
                        Repositories[classType] = repository;
                    }
                    else
                    {
                        // Null with a message is a server failure; the returned message tells the
                        // caller.
                        ConnectionIsValid = false;
                    }
                    // On success the message is whatever the client last reported and may be
                    // empty.
                    return (repository, client.ResponseMessage);
                }
                return (null, NoServiceAccess);
            }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger()?.WriteException(ex);
                return (null, ex.Message);
            }
        }

        /// <summary>
        /// Gets an List of the public examples
        /// </summary>
        /// <param name="data">The configured data for the examples</param>
        /// <returns>The List of public examples and error information.</returns>
        public async Task<(List<IAMLFile>, string)> LoadExamplesAsync(AMLLibraryServerDataProfile data)
        {
            List<IAMLFile> libraries = new List<IAMLFile>();
            List<AMLFileMetaModel> files = new List<AMLFileMetaModel>();
            List<Task<IAMLFile>> loadTasks = new List<Task<IAMLFile>>();
            // Checked before the try block; CanAccessData does not throw for null data, because it
            // only compares entries.
            if (!CanAccessData(data))
            {
                return (libraries, NoServiceAccess);
            }
            try
            { 
                var client = await GetLibraryService();
                if (client != null)
                {
                    files = await client.GetDocumentsAsync(data);
                    if (files.Count == 0 && !String.IsNullOrEmpty(client.ResponseMessage))
                    {
                        ConnectionIsValid = false;
                        return (libraries, client.ResponseMessage);
                    }

                    // All files load in parallel, and Task.WhenAll keeps the result order equal to
                    // the order of files, which the index loop below relies on.
                    files.ForEach(f => loadTasks.Add(client.LoadAMLFileAsync(f)));

                    // Any failing load makes WhenAll throw, so one bad file discards the whole
                    // list and its message is returned.
                    IAMLFile[] libs = await Task.WhenAll(loadTasks.ToArray());
                    for (int i = 0; i < libs.Count(); i++)
                    {
                        if (libs[i] is CAEXDocument doc)
                        {
                            // Loaded documents receive the file name from the server URL, so later
                            // lookups by file name such as GetDownloadURI resolve to the published
                            // file.
                            string filename = Path.GetFileName(files[i].URL);
                            doc.CAEXFile.FileName = filename;
                        }
                    }

                    return (libs.ToList(), null);
                }
                return (libraries, NoServiceAccess);
            }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger()?.WriteException(ex);
                return (libraries, ex.Message);
            }
        }

        /// <summary>
        /// Loads the libraries asynchronous.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>Task&lt;List&lt;IAMLFile&gt;&gt;.</returns>
        public async Task<(List<IAMLFile>, string)> LoadLibrariesAsync(AMLLibraryServerDataProfile data)
        {
            List<AMLFileMetaModel> files = new List<AMLFileMetaModel>();
            List<Task<IAMLFile>> loadTasks = new List<Task<IAMLFile>>();
            if (!CanAccessData(data))
            {
                return (new List<IAMLFile>(), NoServiceAccess);
            }
            try
            {
                var client = await GetLibraryService();
                if (client != null)
                {
                    files = await client.GetDocumentsAsync(data);
                    if (files.Count == 0 && !String.IsNullOrEmpty(client.ResponseMessage))
                    {
                        ConnectionIsValid = false;
                        return (new List<IAMLFile>(), client.ResponseMessage);
                    }
                    foreach (var file in files)
                    {
                        loadTasks.Add(client.LoadAMLFileAsync(file));
                    }
                    // Unlike examples and collections, the file names of libraries are not
                    // rewritten here.
                    IAMLFile[] libs = await Task.WhenAll(loadTasks);
                    return (libs.ToList(), null);
                }
                return (new List<IAMLFile>(), NoServiceAccess);
            }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger()?.WriteException(ex);
                return (new List<IAMLFile>(), ex.Message);
            }
        }

        /// <summary>
        /// Loads the library catalog asynchronously.
        /// </summary>
        /// <returns>A tuple of the library catalog data and potential error information.</returns>
        public async Task<(PublicLibraryCatalog, string)> LoadLibraryCatalogAsync()
        {
            // A catalogue already held through the read counterpart returns at once without a
            // request.
            if (LibraryCatalog != null)
            {
                return (LibraryCatalog, null);
            }
            // The catalogue always comes from the read profile with the same service name, even
            // when called on a write profile.
            var counterpart = Configuration.LibraryServerWithReadProfile(ServiceName);
            // Without a read counterpart or its administration data there is no catalogue
            // configuration.
            if (counterpart?.LibraryServer.AdministrationData == null)
            {
                return (null, String.Format(NODATACONFIG, "Catalogue"));
            }
            var data = counterpart.LibCatalogData();
            if (data == null)
            {
                return (null, String.Format(NODATACONFIG, "Catalogue"));
            }
            // Access is judged and the request is made by the counterpart, using its credentials
            // and connection state.
            if (!counterpart.CanAccessData(data.Data))
            {
                return (null, counterpart.NoServiceAccess);
            }
            try
            {
                var client = await counterpart.GetLibraryService();
                if (client != null)
                {
                    var loadedCatalog = await client.LoadLibraryCatalogAsync(data.Data);
                    if (loadedCatalog == null && !String.IsNullOrEmpty(client.ResponseMessage))
                    {
                        // The failure is recorded on this profile, not on the counterpart that
                        // made the request.
                        ConnectionIsValid = false;
                        return (null, client.ResponseMessage);
                    }
                    // A successful request with no catalogue file starts a new empty catalogue, so
                    // the first publish can create one.
                    LibraryCatalog = loadedCatalog ?? new PublicLibraryCatalog();
                    return (LibraryCatalog, null);
                }
                return (null, NoServiceAccess);
            }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger()?.WriteException(ex);
                return (null, ex.Message);
            }
        }

        /// <summary>
        /// Shows a MessageBox with the connection message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="show"></param>
        internal static void ShowNoConnectionMessage(string message, bool show = true)
        {
            // Connection messages always show and get a hint; others show only when show is true.
            if (message.StartsWith("No connection"))
            {
                // The hint depends on whether the editor runs in offline mode.
                if (AMLConfig.IsOffline)
                {
                    message += "\nCheck Options/General regarding offline mode";
                }
                else
                {
                    message += "\nPlease check the data connections in the\nconfiguration dialog of the service profile.";
                }
            }
            else if (!show)
            {
                return;
            }
            MessageBox.Show(message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Warning);
          }
        /// <summary>
        /// Loads the library collections asynchronously..
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>A tuple of a list of <see cref="IAMLFile"/>s or an empty one and a status message.</returns>
        public async Task<(List<IAMLFile>,string)> LoadLibraryCollectionsAsync(AMLLibraryServerDataProfile data)
        {
            List<AMLFileMetaModel> files = new List<AMLFileMetaModel>();
            List<Task<IAMLFile>> loadTasks = new List<Task<IAMLFile>>();
            if(!CanAccessData(data))
            {
                return (new List<IAMLFile>(), NoServiceAccess);
            }
            try
            {
                var client = await GetLibraryService();
                if (client != null)
                {
                    files = await client.GetDocumentsAsync(data);
                    if (files.Count == 0 && !String.IsNullOrEmpty(client.ResponseMessage))
                    {
                        ConnectionIsValid = false;
                        return (new List<IAMLFile>(), client.ResponseMessage);
                    }
                    foreach (var file in files)
                    {
                        loadTasks.Add(client.LoadAMLFileAsync(file));
                    }
                    IAMLFile[] libs = await Task.WhenAll(loadTasks);
                    
                    // Indexes pair with files because WhenAll preserves the order of its tasks.
                    for (int i = 0; i < libs.Count(); i++)
                    {
                        if (libs[i] is CAEXDocument doc)
                        {
                            string filename = Path.GetFileName(files[i].URL);
                            doc.CAEXFile.FileName = filename;
                        }
                    }

                    return (libs.ToList(), null);
                }
                return (new List<IAMLFile>(), NoServiceAccess);
            }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger()?.WriteException(ex);
                return (new List<IAMLFile>(), ex.Message);
            }
        }

        /// <summary>
        /// Gets the public library versions.
        /// </summary>
        /// <param name="libName">Name of the lib.</param>
        /// <param name="libType">Type of the lib.</param>
        /// <param name="caexVersion">The caex version. If undefined, all library version will be returned</param>
        /// <returns>IEnumerable&lt;PublicLibraryCatalog.LibraryVersion&gt;.</returns>
        /// <remarks>Archived Library versions will not be published.</remarks>
        public IEnumerable<(PublicLibraryCatalog.LibraryVersion,string)> PublicLibraryVersions(string libName, string libType, string caexVersion = null)
        {
            if (LibraryCatalog == null)
            {
                using (NoSynchronizationContextScope.DisposableSynchronizationContext _ = NoSynchronizationContextScope.Enter())
                {
                    PublicLibraryCatalog catalog = LoadLibraryCatalogAsync().Result.Item1;
                    // The setter redirects to the read counterpart for write profiles.
                    LibraryCatalog = catalog; //property setter has int. look-up
                }
                if (LibraryCatalog == null)
                {
                    return Enumerable.Empty<(PublicLibraryCatalog.LibraryVersion, string)>();
                }
            }
            var type = LibraryCatalog[libType];
            if (type == null)
            {
                return Enumerable.Empty<(PublicLibraryCatalog.LibraryVersion, string)>();
            }
            var library = type[libName];
            if (library == null)
            {
                return Enumerable.Empty<(PublicLibraryCatalog.LibraryVersion, string)>();
            }
            // The CAEX version match ignores case; archived versions are always excluded.
            if (!String.IsNullOrEmpty(caexVersion))
                return library.Versions.Where(v => !v.IsArchived && String.Equals(v.CAEXVersion, caexVersion, StringComparison.OrdinalIgnoreCase)).Select(v => (v, ServiceName));
            return library.Versions.Where(v => !v.IsArchived).Select(v => (v, ServiceName));
      }

        /// <summary>
        /// Publishes the library asynchronously.
        /// </summary>
        /// <param name="library">The library.</param>
        /// <param name="replace">if set to <c>true</c> redefines the signature instance only for an identical version. Throws an exception for other signature instances.</param>
        /// <param name="uri">The uri.</param>
        /// <param name="publicSignKey"></param>
        /// <param name="signature">signature of the library version. Don't update the library catalogue if null or empty</param>
        /// <returns>A tuple of a the identified library version in case of success or null otherwise and an error message.</returns>
        public async Task<(PublicLibraryCatalog.LibraryVersion, string)> PublishLibraryAsync(CAEXObject library, bool replace, string uri, string publicSignKey, string signature = null)
        {
            // Publishing uses the shared catalogue and loads it first when needed.
            if (LibraryCatalog == null)
            {
                var catalog = await LoadLibraryCatalogAsync();
                LibraryCatalog = catalog.Item1;
                // Any load message aborts the publish and marks the connection invalid, even if a
                // catalogue was returned.
                if (!String.IsNullOrEmpty(catalog.Item2))
                {
                    ConnectionIsValid = false;
                    return (null, catalog.Item2);
                }
            }
            // The first publish into a catalogue without a key adopts the given key; an existing
            // key is kept.
            if (LibraryCatalog != null && String.IsNullOrEmpty(LibraryCatalog.PublicKey) )
            {
                LibraryCatalog.PublicKey = publicSignKey;
            }
            else if (LibraryCatalog == null)
            {
                return (null, $"No service profile for a library catalog defined for {ServerName}");
            }

            // Missing type and library entries are created in memory; nothing is uploaded until
            // UploadLibraryCatalogAsync.
            var libType = LibraryCatalog[library.TagName];
            if (libType == null)
            {
                libType = new PublicLibraryCatalog.LibraryType()
                {
                    CAEXType = library.TagName
                };
                LibraryCatalog.LibraryTypes.Add(libType);
            }
            var lib = libType[library.Name];
            if (lib == null)
            {
                lib = new PublicLibraryCatalog.Library()
                {
                    Name = library.Name
                };
                libType.Libraries.Add(lib);
            }
            // Versions are matched by library version and CAEX schema version, as in
            // IsPublicLibraryVersion.
            var libVersion = lib[library.Version, library.CAEXDocument.SchemaVersionString];
            if (libVersion != null)
            {
                // Replace adds a revision to the existing version; without replace an identical
                // version is refused.
                if (replace)
                {
                    //UI should ensure that only publishes/replaces identical library.. Must be one revision otherwise exception is thrown
                    libVersion.AddRevision(signature).AddDownloadLink(uri);
                }
                else
                {
                    return (null, $"An identical version {library.Version} of {library.Name} is already published.");
                }
            }
            else
            {
                // A new version records the signature, key, description and AML edition of the
                // library's document.
                libVersion = new PublicLibraryCatalog.LibraryVersion()
                {
                    Version = library.Version,
                    CAEXVersion = library.CAEXDocument.SchemaVersionString,
                    Signature = signature,
                    PublicKey = publicSignKey,
                    Description = library.Description,
                    AMLEdition = AMLEdition(library).AMLEditionString(),
                    Library = lib
                };
                libVersion.AddDownloadLink(uri);
                lib.Versions.Add(libVersion);
            }
            // Success is reported through the returned version; the message is always "o.k" on
            // this path.
            return (libVersion, "o.k");
        }

        /// <summary>
        /// Saves to the file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <exception cref="System.ArgumentException">filePath = not defined</exception>
        public void SaveToFile(string filePath = "")
        {
            // Either a given path or a stored FilePath is required; a given path replaces the
            // stored one.
            if (String.IsNullOrEmpty(filePath) && String.IsNullOrEmpty(FilePath))
            {
                throw new ArgumentException("filePath","not defined");
            }
            if (!String.IsNullOrEmpty(filePath))
            {
                FilePath = filePath;
            }
            // Overwrites an existing file.
            File.WriteAllText(FilePath, LibraryServer.Serialize());
        }

        /// <summary>
        /// Updates the library catalog asynchronously.
        /// </summary>
        /// <returns></returns>
        public async Task<string> UploadLibraryCatalogAsync()
        {
            try
            {
                if (LibraryCatalog == null)
                {
                    return "No library catalog loaded";
                }
                // Access is checked against the profile's catalogue data, while the upload target
                // below comes from the data view model list.
                if (!CanAccessData(LibraryServer.LibraryCatalogData))
                {
                    return NoServiceAccess;
                }
                AMLLibraryServerDataViewModel catalogData = LibCatalogData();
                if (catalogData == null)
                {
                    return "No library catalog on server";
                }
                var client = await GetLibraryService();
                if (client != null)
                {
                    (bool isOk, string message) = await client.PutStreamAsync(catalogData.Data, PublicLibraryCatalog.FileName, LibraryCatalog.SerializeToStream(), false);
                    // Null means success; any other return is an error text.
                    if (isOk)
                        return null;
                    ConnectionIsValid = false;
                    return message;
                }
                return NoServiceAccess;
            }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger()?.WriteException(ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// Gets the automation ml edition.
        /// </summary>
        /// <param name="caexObject">The caex object.</param>
        /// <returns> The edition.</returns>
        internal static AMLEditionEnum AMLEdition(CAEXBasicObject caexObject)
        {
            return AmlObjectsExtensions.AutomationMLVersion(caexObject.CAEXDocument).AMLEditionFromVersion();
        }

        internal async void CheckDataCommandExecute(object parameter)
        {
            // Any command parameter requests checking all entries; null checks only the selected
            // one.
            await CheckConnections(parameter != null);
        }

        /// <summary>
        /// Determines whether this troubled connection can be check.
        /// </summary>
        /// <returns></returns>
        internal bool CanCheckConnection()
        {
            // After repeated invalid logins the user must confirm, because the server may block
            // the IP address.
            if (!LibraryServer.CanTryLogin)
            {
                var result = MessageBox.Show($"Several attempts have been made to establish a connection to '{ServiceName}' with invalid login information.\n" +
                    $" It may happen that the server '{ServerName}' blocks the IP address. Do you still want to try to log in again?", "AMLEditor",
                            MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.No)
                {
                    ConnectionIsValid = false;
                    ConnectionIsTested = true;
                    return false;
                }
                // Agreeing resets the failure count so the next login is tried.
                LibraryServer.ResetFailedLogins(); // give the user the opportunity to solve the connection issue
            }
            return true;
        }

        /// <summary>
        /// Checks the connections asynchronously.
        /// </summary>
        /// <param name="checkAll"> <c>true</c> to check all profiles regardless of the current configuration; otherwise, <c>false</c> to only check the selected profile.</param>
        /// <returns>Task&lt;System.Boolean&gt;.</returns>

        internal async Task<bool> CheckConnections(bool checkAll)
        {
            try
            {
                // Declining the blocked-login question ends the check without testing the entries.
                if (!CanCheckConnection())
                {
                    return false;
                }
                var client = await GetLibraryService();
                if (client != null)
                {
                    if (checkAll)
                    {
                        // Progress and the wait cursor are shown only when all entries are
                        // checked.
                        Configuration.IsInProgress = true;
                        Configuration.CurrentProgress = 0;
                        Configuration.ProgressMessage = "Checking Connections";
                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    }
                    double total = DataViewModelCollection.Count;
                    double current = 0;
                    StringBuilder sb = new StringBuilder();
                    foreach (var profile in DataViewModelCollection)
                    {
                        if (checkAll || (profile == SelectedData))
                        {
                            var result = await client.CheckDataConnection(profile.Data);
                            // Progress is a fraction: with 4 entries, each check adds 0.25; it is
                            // only complete when every entry is checked.
                            Configuration.CurrentProgress = ++current/total;
                            profile.ConnectionIsValid = result.Item1;
                            if (!result.Item1)
                            {
                                sb.AppendLine($"{profile.Name}: {result.Item2}");
                            }
                            // Marked tested even when the check failed, so CanAccessData stops
                            // accepting the entry until a new check.
                            profile.ConnectionIsTested = true;
                        }
                    }
                    if (checkAll)
                    {
                        Configuration.IsInProgress = false;
                        // The cursor is not restored when an exception occurs between these
                        // points.
                        Mouse.OverrideCursor = null;
                    }
                    if (!ConnectionsAreValid)
                    {
                        // The profile is valid only if every entry, including unchecked ones with
                        // a null result, is valid.
                        ConnectionIsValid = false;
                    }
                    else
                    {
                        ConnectionIsValid = true;
                    }
                    RaisePropertyChanged(nameof(ConnectionsAreTested));
                    RaisePropertyChanged(nameof(ConnectionsAreValid));
                    if (sb.Length > 0)
                    {
                        MessageBox.Show(sb.ToString(), "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // Without a client every entry is marked invalid but not tested.
                    foreach (var profile in DataViewModelCollection)
                    {
                        profile.ConnectionIsValid = false;
                    }
                    MessageBox.Show("No connection to server " + ServerName, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                GetTextLogger()?.WriteException(ex);
            }
            // Returns the entry state, so a successful single check still returns false while
            // other entries are untested.
            return ConnectionsAreValid;
        }

        /// <summary>
        /// Classes the catalog data.
        /// </summary>
        /// <returns>The <see cref="AMLLibraryServerDataViewModel"/> with <see cref="AMLFileContentType.ClassCatalog"/> type or <c>null</c> if it does not exist.</returns>
        internal AMLLibraryServerDataViewModel ClassCatalogData()
        {
            return DataViewModelCollection.FirstOrDefault(d => d.ContentType == AMLFileContentType.ClassCatalog);
        }

        /// <summary>
        /// Examples the data.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>The <see cref="AMLLibraryServerDataViewModel"/> with <see cref="AMLFileContentType.Example"/> type or <c>null</c> if it does not exist.</returns>
        internal AMLLibraryServerDataViewModel ExampleData(CAEXDocument document)
        {
            var edition = AMLEdition(document.CAEXFile);
            // The first example entry supporting the document's edition wins.
            return DataViewModelCollection.FirstOrDefault(d => d.ContentType == AMLFileContentType.Example && d.Data.SupportsEdition(edition));
        }

        /// <summary>
        /// Gets the download URI.
        /// </summary>
        /// <param name="docType">Type of the document.</param>
        /// <param name="fileName">The name of the file or null for all file types</param>
        /// <param name="document"> the library source or null</param>
        /// <param name="edition">The edition.</param>
        /// <returns>System.String.</returns>
        internal async Task<string> GetDownloadURI(AMLFileContentType docType, string fileName = null, CAEXDocument document = null, AMLEditionEnum edition = AMLEditionEnum.AMLCurrent)
        {
            AMLLibraryServerDataProfile profile = null;
            if (document != null)
            {
                // A given document overrides both the edition and the file name arguments.
                edition = AmlObjectsExtensions.AutomationMLVersion(document).AMLEditionFromVersion();
                fileName = document.CAEXFile.FileName;
            }
            switch (docType)
            {
                case AMLFileContentType.LibraryCollection:
                    profile = LibraryServer.LibrayCollectionData?.FirstOrDefault(d => d.SupportsEdition(edition));
                    break;
                case AMLFileContentType.Library:
                    profile = LibraryServer.LibraryData?.FirstOrDefault(d => d.SupportsEdition(edition));
                    break;
                case AMLFileContentType.LibraryClassCatalog:
                    profile = LibraryServer.LibraryCatalogData;
                    // The catalogue and key entries use fixed file names and ignore the given
                    // name.
                    fileName = "LibraryDatabase.json";
                    break;
                case AMLFileContentType.Signature:
                    profile = LibraryServer.SignatureData;
                    // The pattern passed for keys is handed to FileUri unchanged.
                    fileName = "*.key.json";
                    break;
                case AMLFileContentType.Example:
                    profile = LibraryServer.ExampleData?.FirstOrDefault(d => d.SupportsEdition(edition));
                    break;
                default:
                    break;
            }
            if (profile == null)
            {
                // Null means no data entry is configured; an empty string from
                // GetDownloadUriFromData means no access or no service.
                return null;
            }
            return await GetDownloadUriFromData(profile,fileName);

        }

        /// <summary>
        /// Gets the download uri from profile
        /// </summary>
        /// <param name="dataProfile">The prferred data profile</param>
        /// <param name="fileName">The file name to download</param>
        /// <returns>The download uri</returns>
        internal async Task<string> GetDownloadUriFromData(AMLLibraryServerDataProfile dataProfile, string fileName = "")
        {
            string uri = String.Empty;
            if (!CanAccessData(dataProfile))
            {
                return uri;
            }
            try
            {
                var libraryService = await GetLibraryService();
                if (libraryService != null)
                {
                    uri = libraryService.FileUri(dataProfile, fileName);
                }
            }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger()?.WriteException(ex);
            }
            return uri;
        }

        /// <summary>
        /// Libraries the catalog data.
        /// </summary>
        /// <returns>The <see cref="AMLLibraryServerDataViewModel"/> with <see cref="AMLFileContentType.LibraryClassCatalog"/> type  or<c>null</c> if it does not exist.</returns>
        internal AMLLibraryServerDataViewModel LibCatalogData()
        {
            return DataViewModelCollection.FirstOrDefault(d => d.ContentType == AMLFileContentType.LibraryClassCatalog);
        }

        /// <summary>
        /// Libraries the collection data.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>The <see cref="AMLLibraryServerDataViewModel"/> with <see cref="AMLFileContentType.LibraryCollection"/> type or <c>null</c> if it does not exist.</returns>
        internal AMLLibraryServerDataViewModel LibraryCollectionData(CAEXDocument document)
        {
            return DataViewModelCollection.FirstOrDefault(d => d.ContentType == AMLFileContentType.LibraryCollection && d.Data.SupportsEdition(AMLEdition(document.CAEXFile)));
        }

        /// <summary>
        /// Gets the library data.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>The <see cref="AMLLibraryServerDataViewModel"/> with <see cref="AMLFileContentType.Library"/> type or <c>null</c> if it does not exist.</returns>
        internal AMLLibraryServerDataViewModel LibraryData(CAEXDocument document)
        {
            return DataViewModelCollection.FirstOrDefault(d => d.ContentType == AMLFileContentType.Library && d.Data.SupportsEdition(AMLEdition(document.CAEXFile)));
        }

        /// <summary>
        /// Gets the libraries.
        /// </summary>
        /// <value>The libraries.</value>
        internal IEnumerable<AMLLibraryServerDataViewModel> LibraryDataCollection => DataViewModelCollection.Where(d => d.ContentType == AMLFileContentType.Library);

        /// <summary>
        /// Gets or sets a value indicating whether write access can be selected.
        /// </summary>
        /// <value><c>true</c> if write access can be selected; otherwise, <c>false</c>.</value>
        public bool AllowWriteAccess
        {
            // Write access needs the flag, an editable profile and a licence that is not
            // exhausted.
            get { return _allowWrite && IsEnabled && !IsLimited(); }
            set
            {
                Set(ref _allowWrite, value);
            }
        }

        /// <summary>
        /// Gets the license information for the access rights selection.
        /// </summary>
        /// <value>The license information.</value>
        public string LicenseInfo
        {
            get
            {
                if (!IsLimited() && _allowWrite)
                {
                    if (IsEnabled)
                    {
                        return "Select Access Rights";
                    }
                    return "This profile cannot be modified";
                }
                return "The installed license limits the allowed service profiles with write access rights.";
            }
        }

        /// <summary>
        /// Determines whether the license limits further service profiles with write access.
        /// </summary>
        /// <returns><c>true</c> if the limit is reached; otherwise, <c>false</c>.</returns>
        private bool IsLimited()
        {
            // A profile that already has write access is never limited, so it can keep its rights.
            if (AccessRights == AccessRightsEnum.Write)
            {
                return false;
            }
            var license = Licensing.EditorLicense;
            if (license[FeatureTypeEnum.WriteServiceProfilesCount].IsLimited)
            {
                // Counts the other write profiles; the container file service and this profile are
                // excluded.
                var writeProfiles = Configuration.LibraryServerCollection.Where(s => s.AccessRights == AccessRightsEnum.Write && s != this && !s.IsAMLFileServer).ToList();
                // With a maximum of 2 and two other write profiles, a third is refused.
                if (license[FeatureTypeEnum.WriteServiceProfilesCount].MaxCount <= writeProfiles.Count)
                {
                    return true;
                }
            }
            return false;
        }

        private bool AddDataCommandCanExecute(object parameter)
        {
            if (!IsEnabled)
            {
                return false;
            }
            if (parameter is AMLFileContentType)
            {
                switch ((AMLFileContentType)parameter)
                {
                    case AMLFileContentType.Backup:
                        // Single-instance data types can be added only while absent.
                        return LibraryServer.BackupData == null;
                    case AMLFileContentType.Signature:
                        return LibraryServer.SignatureData == null;
                    case AMLFileContentType.LibraryClassCatalog:
                        return LibraryServer.LibraryCatalogData == null;
                    case AMLFileContentType.ClassCatalog:
                        return LibraryServer.ClassCatalogData == null;
                    case AMLFileContentType.Library:
                        // Edition-specific lists can grow until every edition is covered or one
                        // entry covers the current edition.
                        return !SupportsAllEditions(LibraryServer.LibraryData);
                    case AMLFileContentType.LibraryCollection:
                        return !SupportsAllEditions(LibraryServer.LibrayCollectionData);
                    case AMLFileContentType.Example:
                        return !SupportsAllEditions(LibraryServer.ExampleData);
                    default:
                        break;
                }
            }
            return true;
        }

        private void AddDataCommandExecute(object parameter)
        {
            if (parameter is AMLFileContentType)
            {
                AMLFileContentType type = (AMLFileContentType)parameter;
                AMLLibraryServerDataProfile newData = new AMLLibraryServerDataProfile(type);
                switch (type)
                {
                    case AMLFileContentType.Library:
                        // Lists are created on first use, because they can be null after loading.
                        LibraryServer.LibraryData ??= new List<AMLLibraryServerDataProfile>();
                        LibraryServer.LibraryData.Add(newData);
                        break;
                    case AMLFileContentType.LibraryCollection:
                        LibraryServer.LibrayCollectionData ??= new List<AMLLibraryServerDataProfile>();
                        LibraryServer.LibrayCollectionData.Add(newData);
                        break;
                    case AMLFileContentType.Example:
                        LibraryServer.ExampleData ??= new List<AMLLibraryServerDataProfile>();
                        LibraryServer.ExampleData.Add(newData);
                        break;
                    case AMLFileContentType.LibraryClassCatalog:
                    case AMLFileContentType.ClassCatalog:
                    case AMLFileContentType.Signature:
                        LibraryServer.AdministrationData ??= new List<AMLLibraryServerDataProfile>();
                        LibraryServer.AdministrationData.Add(newData);
                        break;
                    case AMLFileContentType.Backup:
                        LibraryServer.BackupData = newData;
                        break;
                    default:
                        break;
                }
                // The new entry is selected and added to the view, and the tested and valid
                // summaries are raised again because an untested entry changes them.
                SelectedData = new AMLLibraryServerDataViewModel(this, newData);
                DataViewModelCollection.Add(SelectedData);
                RaisePropertyChanged(nameof(ConnectionsAreTested));
                RaisePropertyChanged(nameof(ConnectionsAreValid));
            }
        }

        private bool AdminCommandCanExecute(object parameter)
        {
            return CanAdmin;
        }

        private async void AdminCommandExecute(object parameter)
        {
            // Administration requires all entries to be tested and valid, and runs a full check
            // otherwise.
            if (!ConnectionsAreTested || !ConnectionsAreValid)
            {
                if (!await CheckConnections(true))
                {
                    MessageBox.Show("Some connections to shared folders could not be established. The function cannot be executed.",
                                     "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }
            AMLLibraryServerAdminViewModel serverAdmin = new AMLLibraryServerAdminViewModel(this);
            // file existence checks with publish markers e.g.
            await serverAdmin.AnalyseTargetAsync(); // sets status info
            var dialog = new Views.Dialogs.ServerAdminDialog(serverAdmin);
            dialog.ShowDialog();
        }

        private bool DeleteDataCommandCanExecute(object parameter)
        {
            return SelectedData != null && IsEnabled;
        }

        private void DeleteDataCommandExecute(object parameter)
        {
            // The entry is removed from the first profile list that contains it; backup data is
            // compared by reference.
            if (LibraryServer.LibraryData != null && LibraryServer.LibraryData.Contains(SelectedData.Data))
            {
                LibraryServer.LibraryData.Remove(SelectedData.Data);
            }
            else if (LibraryServer.LibrayCollectionData != null && LibraryServer.LibrayCollectionData.Contains(SelectedData.Data))
            {
                LibraryServer.LibrayCollectionData.Remove(SelectedData.Data);
            }
            else if (LibraryServer.ExampleData != null && LibraryServer.ExampleData.Contains(SelectedData.Data))
            {
                LibraryServer.ExampleData.Remove(SelectedData.Data);
            }
            else if (LibraryServer.AdministrationData != null && LibraryServer.AdministrationData.Contains(SelectedData.Data))
            {
                LibraryServer.AdministrationData.Remove(SelectedData.Data);
            }
            else if(SelectedData.Data == LibraryServer.BackupData)
            {
                LibraryServer.BackupData = null;
            }
            DataViewModelCollection.Remove(SelectedData);
            // Selection falls back to the first remaining entry or null.
            SelectedData = DataViewModelCollection.FirstOrDefault();
        }

        /// <summary>
        /// Loads the repositories for document.
        /// </summary>
        /// <param name="document">The document.</param>
        private async Task LoadRepositoriesForDocument(CAEXDocument document)
        {
            List<Task<(ClassRepository, string)>> loadTasks = new List<Task<(ClassRepository, string)>>();
            // Only repositories for library kinds present in the document are loaded, and all load
            // concurrently.
            if (document.CAEXFile.AttributeTypeLib.Count > 0)
            {
                loadTasks.Add(LoadClassRepositoryAsync(typeof(AttributeTypeLibType)));
            }
            if (document.CAEXFile.RoleClassLib.Count > 0)
            {
                loadTasks.Add(LoadClassRepositoryAsync(typeof(RoleClassLibType)));
            }
            if (document.CAEXFile.InterfaceClassLib.Count > 0)
            {
                loadTasks.Add(LoadClassRepositoryAsync(typeof(InterfaceClassLibType)));
            }
            if (document.CAEXFile.SystemUnitClassLib.Count > 0)
            {
                loadTasks.Add(LoadClassRepositoryAsync(typeof(SystemUnitClassLibType)));
            }
            await Task.WhenAll(loadTasks.ToArray());
        }

        /// <summary>
        /// The collection order is libraries, examples, collections, administration data and
        /// backup; the constructor selects the first entry.
        /// </summary>
        private void ReadData()
        {
            if (LibraryServer.LibraryData != null)
            {
                foreach (var dataItem in LibraryServer.LibraryData)
                {
                    DataViewModelCollection.Add(new AMLLibraryServerDataViewModel(this, dataItem));
                }
            }
            if (LibraryServer.ExampleData != null)
            {
                foreach (var dataItem in LibraryServer.ExampleData)
                {
                    DataViewModelCollection.Add(new AMLLibraryServerDataViewModel(this, dataItem));
                }
            }
            if (LibraryServer.LibrayCollectionData != null)
            {
                foreach (var dataItem in LibraryServer.LibrayCollectionData)
                {
                    DataViewModelCollection.Add(new AMLLibraryServerDataViewModel(this, dataItem));
                }
            }
            if (LibraryServer.AdministrationData != null)
            {
                foreach (var dataItem in LibraryServer.AdministrationData)
                {
                    DataViewModelCollection.Add(new AMLLibraryServerDataViewModel(this, dataItem));
                }
            }
            if (LibraryServer.BackupData != null)
            {
                DataViewModelCollection.Add(new AMLLibraryServerDataViewModel(this, LibraryServer.BackupData));
            }
        }

        internal bool CanAssignEdition(AMLLibraryServerDataProfile dataProfile, AMLEditionEnum edition)
        {
            switch (dataProfile.ContentType)
            {
                case AMLFileContentType.LibraryCollection:
                    // An edition may be assigned only when no other entry of the same list
                    // supports it; the lists are assumed to exist for these types.
                    return !LibraryServer.LibrayCollectionData.Any(d => d != dataProfile && d.SupportsEdition(edition));
                case AMLFileContentType.Library:
                    return !LibraryServer.LibraryData.Any(d => d != dataProfile && d.SupportsEdition(edition));
                case AMLFileContentType.Example:
                    return !LibraryServer.ExampleData.Any(d => d != dataProfile && d.SupportsEdition(edition));
                default:
                    // Single-instance entries only take the current edition.
                    return edition == AMLEditionEnum.AMLCurrent;
            }
        }

        private bool SupportsAllEditions(IList<AMLLibraryServerDataProfile> dataProfiles)
        {
            if (dataProfiles == null)
                return false;
            // An entry for the current edition covers all editions.
            if (dataProfiles.Any(d => d.AutomationMLEdition == AMLEditionEnum.AMLCurrent))
                return true;
            // Counts every enum name except one, so the list is full when it has one entry per
            // specific edition.
            var editions = Enum.GetNames(typeof(AMLEditionEnum)).Length - 1; // AMLCurrent = 2
            if (dataProfiles.Count == editions)
                return true;
            return false;
        }
        internal async Task<ClassRepository[]> LoadAllRepositoriesAsync()
        {
            var loadTasks = new List<Task<(ClassRepository, string)>>();
            loadTasks.Add(LoadClassRepositoryAsync(typeof(AttributeTypeLibType)));
            loadTasks.Add(LoadClassRepositoryAsync(typeof(SystemUnitClassLibType)));
            loadTasks.Add(LoadClassRepositoryAsync(typeof(RoleClassLibType)));
            loadTasks.Add(LoadClassRepositoryAsync(typeof(InterfaceClassLibType)));

            var results = await Task.WhenAll(loadTasks);
            // Types without a class catalogue or with failed loads are left out.
            return results.Where(r=>r.Item1 != null).Select(r => r.Item1).ToArray();
        }

        internal async Task<ClassRepository[]> CreateNewRepositories()
        {
            // The previous repositories are loaded before the cache entries are replaced with
            // empty ones, so the caller can compare old and new.
            var oldRepos = await LoadAllRepositoriesAsync();
            //Hint: in this situations only SUC needs to be exchanged
            Repositories[typeof(AttributeTypeLibType)] = new ClassRepository(ClassRepositoryEnum.AttributeType);
            Repositories[typeof(SystemUnitClassLibType)] = new ClassRepository(ClassRepositoryEnum.SystemUnitClass);
            Repositories[typeof(RoleClassLibType)] = new ClassRepository(ClassRepositoryEnum.RoleClass);
            Repositories[typeof(InterfaceClassLibType)] = new ClassRepository(ClassRepositoryEnum.Interface);
            return oldRepos;
        }

        internal bool IsLibraryURL(string linkAddress)
        {
            // Only library data URLs count; LibraryData is assumed to be non-null here.
            foreach (var dataProfile in LibraryServer.LibraryData)
            {
                // Prefix matching against each entry's absolute URI.
                if (linkAddress.StartsWith(LibraryServer.GetUri(dataProfile).AbsoluteUri))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Loads the signature data.
        /// </summary>
        /// <returns>The product data and and error message</returns>
        internal async Task<(Product catalog, string message)> LoadSignatureData()
        {
            if (!HasSignatureData)
            {
                return (null, string.Format(NODATA, "Signature"));
            }
            if (!CanAccessData(SignatureData))
            {
                return (null, NoServiceAccess);
            }
            try
            {
                var client = await GetLibraryService();
                if (client != null)
                {
                    // Disposing a null stream is allowed by using, so the null check inside is
                    // reached.
                    using (Stream stm = await client.GetStreamAsync(SignatureData))
                    {

                        if (stm == null)
                        {
                            if (!String.IsNullOrEmpty(client.ResponseMessage))
                            {
                                ConnectionIsValid = false;
                                return (null, client.ResponseMessage);
                            }
                            return (null, string.Format(NODATA, "Signature"));
                        }
                        // Rewinds where possible, because the stream position after retrieval is
                        // not assumed.
                        if (stm.CanSeek) stm.Seek(0, SeekOrigin.Begin);
                        using (MemoryStream memStm = new MemoryStream())
                        {
                            await stm.CopyToAsync(memStm);
                            memStm.Seek(0, SeekOrigin.Begin);
                            // The catalogue is loaded from the copied memory stream.
                            var catalog = ProductCatalog.Load(memStm);
                            if (catalog == null)
                            {
                                return (null, string.Format(NODATA, "Signature"));
                            }
                            // The last product of the catalogue is returned; an empty product list
                            // throws and the catch returns its message.
                            return (catalog != null ? catalog.Products.Last() : null, null);
                        }
                    }
                }
                return (null, NoServiceAccess);
            }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger()?.WriteException(ex);
                return (null, ex.Message);
            }
        }

        /// <summary>
        /// Publishes the aml container asynchronous.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="containerFilePath">The container file path.</param>
        /// <param name="replace">if set to <c>true</c> [replace].</param>
        /// <returns>AML.Editor.Plugin.Contracts.ActionResult.</returns>
        internal async Task<(bool, string)> PublishAMLContainerAsync(CAEXDocument document, string containerFilePath, bool replace)
        {
            var edition = AMLEdition(document.CAEXFile);
            // ExampleData is assumed to exist; null here throws before the try block.
            var data = LibraryServer.ExampleData.FirstOrDefault(d => d.SupportsEdition(edition));
            if (data == null)
            {
                return (false, string.Format(NODATACONFIG, "Examples"));
            }
            if (!CanAccessData(data))
            {
                return (false, NoServiceAccess);

            }
            try
            {
                var client = await GetLibraryService();
                if (client != null)
                {
                    // The file is opened read-only and shared for reading, and it is closed after
                    // the upload.
                    using (FileStream fs = File.Open(containerFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        (bool isOk, string message) = await client.PutStreamAsync(data, Path.GetFileName(containerFilePath), fs, replace);
                        if (!isOk)
                        {
                            ConnectionIsValid = false;
                        }
                        return (isOk, message);
                    }
                }
                return (false, NoServiceAccess);
            }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger()?.WriteException(ex);
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Publishes a CAEX document or single data source asynchronously.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="replace">if set to <c>true</c> replace the existing version in the library catalog.</param>
        /// <param name="upload">if set to <c>true</c> also uploads the document; otherwise only updates the library class catalog.</param>
        /// <returns>A tuple with the data upload result and the catalog update result.</returns>
        internal async Task<((bool, string), (bool,string))> PublishDocumentAsync(CAEXDocument document, AMLFileContentType contentType, bool replace = false, bool upload = true)
        {
            try
            {
                AMLLibraryServerDataProfile dataTarget = null;
                var edition = AMLEdition(document.CAEXFile);
                //Only Libraries or Examples are published from the Intendet Use tab in the toolbar. The class documents are updated automatically
                (bool, string) repositoryUpdate = (true, "");
                // Other content types leave the target null and only the repository upload runs.
                switch (contentType)
                {
                    case AMLFileContentType.Example:
                        dataTarget = LibraryServer.ExampleData?.FirstOrDefault(d => d.SupportsEdition(edition));
                        break;
                    case AMLFileContentType.LibraryCollection:
                        dataTarget = LibraryServer.LibrayCollectionData?.FirstOrDefault(d => d.SupportsEdition(edition)); // We have a single edition library here
                        break;
                    case AMLFileContentType.Library:
                        dataTarget = LibraryServer.LibraryData?.FirstOrDefault(d => d.SupportsEdition(edition));
                        // New libraries add their classes to the shared repositories first;
                        // replacing a library skips this.
                        if (!replace && LibraryServer.ClassCatalogData != null)
                        {
                            await UpdateClassRepositories(document, true);
                        }
                        break;
                }
                // Repositories are uploaded even when no data target exists, so added classes are
                // not lost.
                repositoryUpdate = await UploadClassRepositories();// we have to make sure that no new class is under the same name lost. They are never replaced!
                if (dataTarget == null)
                {
                    return ((false, string.Format(NODATACONFIG, contentType.ToString())), repositoryUpdate);
                }
                if (!CanAccessData(dataTarget))
                {
                    return ((false, NoServiceAccess), repositoryUpdate);
                }
                if (upload)
                {
                    return (await UploadDocumentAsync(document, dataTarget, replace), repositoryUpdate);
                }
                else
                {
                    // With upload false only the class data has been updated.
                    return ((true, string.Empty), repositoryUpdate); //the class library has been updated already
                }
           }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger()?.WriteException(ex);
                return ((false, ex.Message),(false,string.Empty));
            }
        }

        /// <summary>
        /// Forces recreation of the library catalog on server access
        /// </summary>
        internal void ResetLibraryCatalog()
        {
            LibraryCatalog = null;
            // The shared read-only server's catalogue is cleared as well, so the next access
            // reloads it.
            AMLLibraryServerConfiguration.ReadOnlyServer.LibraryCatalog = null;
        }

        /// <summary>
        /// Signs the data.
        /// </summary>
        /// <returns>The <see cref="AMLLibraryServerDataViewModel"/> with <see cref="AMLFileContentType.Signature"/> type or <c>null</c> if it does not exist.</returns>
        internal AMLLibraryServerDataViewModel SignData()
        {
            return DataViewModelCollection.FirstOrDefault(d => d.ContentType == AMLFileContentType.Signature);
        }

        /// <summary>
        /// Recreates the class repositories.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="oldRepos">Old repositories.</param>
        /// <param name="logViewer">The log viewer.</param>
        internal void RecreateClassRepositories(CAEXDocument document, ClassRepository[] oldRepos, LogViewer logViewer)
        {
            if (this.LibraryServer.ClassCatalogData == null)
            {
                return;
            }
            // The result is not used further.
            IEnumerable<Type> classDummyTypes = document.CAEXFile.Select(f => f.GetType()).ToHashSet();
            // Libraries are processed in parallel; each must have a repository entry for its type,
            // otherwise the indexer throws.
            Parallel.ForEach(document.CAEXFile, library =>
            {
                var newRepo = Repositories[library.GetType()];
                var exiting = oldRepos.FirstOrDefault(r => r.RepositoryType == newRepo.RepositoryType);
                if (exiting == null)
                    logViewer.WriteLine($"New Repository {newRepo.RepositoryType} created");
                // Classes are rebuilt against the matching old repository, or from scratch when
                // none exists.
                Repositories[library.GetType()].RecreateClasses(library, exiting);
            });
            // Reset runs after all parallel work has finished.
            foreach (var rep in Repositories.Values)
                rep.Reset();
        }

        /// <summary>
        /// Updates the class repositories.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="load"><c>true</c> if shared files should be loaded; otherwise <c>false</c></param>
        internal async Task UpdateClassRepositories(CAEXDocument document, bool load = true)
        {
            if (LibraryServer.ClassCatalogData == null)
            {
                return;
            }
            IEnumerable<Type> classDummyTypes = document.CAEXFile.Select(f => f.GetType()).ToHashSet();
            if(load)
            {
                // Repositories are loaded first so added classes merge into server data rather
                // than replacing it.
                await LoadRepositoriesForDocument(document);
            }
            Parallel.ForEach(document.CAEXFile, library =>
            {
                // A library type without a repository, for example after a failed load, throws
                // here.
                Repositories[library.GetType()].AddClasses(library);
            });
            foreach (var rep in Repositories.Values)
                rep.Reset();
        }

        /// <summary>
        /// Updates the name.
        /// </summary>
        internal override void UpdateName()
        {

            string url = "";
            if (!String.IsNullOrEmpty(ServerURL))
            {
                // A trailing slash is removed so "host/" with port 80 becomes "host:80".
                url = (ServerURL).TrimEnd('/');
            }
            if (PortNumber > 0)
            {
                url = url + ":" + PortNumber.ToString();
            }
            if (!String.IsNullOrEmpty(BaseAddress))
            {
                // The resolved base address is trimmed so exactly one slash joins it.
                url = url + "/" + LibraryServer.GetResolvedBaseAddress(null).Trim('/');
            }
            URL = url;
            foreach (var data in DataViewModelCollection)
            {
                // Data entry names depend on the URL, so they are rebuilt after it.
                data.UpdateName();
            }
        }

        /// <summary>
        /// Uploads all class repository data if it exits on server
        /// </summary>
        /// <returns>A tuple with result information and the upload error message or an empty string</returns>
        /// <remarks>If the class catalog does not exist on the server no error is thrown</remarks>
        internal async Task<(bool, string)> UploadClassRepositories()
        {
            try
            {
                AMLLibraryServerDataProfile data = LibraryServer.ClassCatalogData;
                if (data == null)
                {
                    return (false, String.Format(NODATACONFIG, "Catalogue"));
                }
                if (!CanAccessData(data))
                {
                    return (false, NoServiceAccess);
                }
                var client = await GetLibraryService();
                if (client != null)
                {
                    List<Task<(bool,string)>> uploadtasks = new();
                    // Every cached repository is uploaded with replace, even those that were not
                    // changed.
                    foreach (Type key in Repositories.Keys)
                    {
                        Stream docStream = Repositories[key].SaveToStream();
                        uploadtasks.Add(client.PutStreamAsync(data, Repositories[key].FileName, docStream, true));
                    }
                    var results = await Task.WhenAll(uploadtasks.ToArray());
                    // One failure makes the result false and returns the first failure message;
                    // the connection state is not changed here.
                    if (results.All(r => r.Item1))
                    {
                        return (true, "");
                    }
                    return (false, results.First(r => !r.Item1).Item2);
                }
                return (false, NoServiceAccess);
            }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger()?.WriteException(ex);
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Uploads the class repository file.
        /// </summary>
        /// <param name="repository">The class class repository.</param>
        /// <returns>A result tuple with a boolean result value and a message.</returns>
        internal async Task<(bool, string)> UploadClassRepository(ClassRepository repository)
        {
            try
            {
                AMLLibraryServerDataProfile data = LibraryServer.ClassCatalogData;
                if (data == null)
                {
                    return (false, String.Format(NODATACONFIG, "Catalogue"));
                }
                if (!CanAccessData(data))
                {
                    return (false, NoServiceAccess);
                }
                var client = await GetLibraryService();
                if (client != null)
                {
                    Stream docStream = repository.SaveToStream();
                    (bool isOk, string message) = await client.PutStreamAsync(data, repository.FileName, docStream, true);
                    if (isOk)
                    {
                        return (true, "");
                    }
                    ConnectionIsValid = false;
                    return (false, message);
                }
                return (false, NoServiceAccess);
            }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger()?.WriteException(ex);
                return (false, ex.Message);
            }

        }

        /// <summary>
        /// Uploads a signature key file asynchronously.
        /// </summary>
        /// <param name="filePath">The key file path.</param>
        /// <returns>A tuple with the upload status and a message.</returns>
        internal async Task<(bool success, string message)> UploadKeyFileAsync(string filePath)
        {
            try
            {
                AMLLibraryServerDataProfile data = LibraryServer.SignatureData;
                if (data == null)
                {
                    return (false, String.Format(NODATACONFIG, "Keys"));
                }
                if (!CanAccessData(data))
                {
                    return (false, NoServiceAccess);
                }
                var client = await GetLibraryService();
                if (client != null)
                {
                    // The upload replaces a key file with the same name.
                    FileStream fs = File.OpenRead(filePath);
                    (bool isOk, string message) = await client.PutStreamAsync(data, Path.GetFileName(filePath), fs, true);
                    if (isOk)
                    {
                        return (true, "");
                    }
                    ConnectionIsValid = false;
                    return (false, message);
                }
                return (false, NoServiceAccess);
            }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger()?.WriteException(ex);
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Uploads a library or example asynchronously.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="data">The data.</param>
        /// <param name="replace">Option to disable the overwrite check in library management. This interface does nor update the previous library file</param>
        /// <returns><see cref="ValueTuple"/> with upload status and a message.</returns>
        internal async Task<(bool, string)> UploadDocumentAsync(CAEXDocument document, AMLLibraryServerDataProfile data, bool replace)
        {
            try
            {
                if (!CanAccessData(data))
                {
                    return (false, NoServiceAccess);
                }                
                var client = await GetLibraryService();
                if (client != null)
                {
                    // Replace is passed through to the client's upload.
                    var result = await client.UploadAMLDocumentAsync(data, document, replace);
                    if (!result.Item1)
                    {
                        ConnectionIsValid = false;
                    }
                    return (result.Item1, result.Item2);
                }
                return (false, NoServiceAccess);
            }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger()?.WriteException(ex);
                return (false, ex.Message);
            }
        }
    }
}
