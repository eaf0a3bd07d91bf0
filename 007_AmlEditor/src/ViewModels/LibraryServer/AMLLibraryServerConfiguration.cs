using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Aml.Editor.Logger;
using Aml.Editor.Util;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Catalogue;
using Aml.Engine.Resources.Files;
using Aml.Engine.Services.Model;
using Aml.Tools.Licensing.Model;

namespace Aml.Editor.ViewModels.LibraryServer
{
    /// <summary>
    /// The library server profiles of the editor and the active service: the profile used for
    /// reading (the read profile of the service, or its write profile when it has none) and the one
    /// used for writing. The user's profiles are the "*.profile.json" files of the server profile
    /// folder; the profiles of the editor's configuration are downloaded at start. The active
    /// service is kept in the server locks when the editor closes and chosen again at the next
    /// start. The instance is the view model of the server configuration dialog.
    /// </summary>
    public class AMLLibraryServerConfiguration : DialogViewModel
    {
        /// <summary>
        /// The profiles of the editor's configuration, kept apart from the user's profile files so
        /// that reloading the files keeps them.
        /// </summary>
        private static readonly List<AMLLibraryServerProfile> _configurationProfiles = new();

        private AMLLibraryServerViewModel _activeReadOnlyLibraryServer;
        private AMLLibraryServerViewModel _activeWriteableLibraryServer;
        private double _currentProgress;
        private bool _isInProgress;
        private string _progressMessage;
        private AMLLibraryServerViewModel _selectedAMLLibraryServer;

        private AMLLibraryServerConfiguration()
        {
            Title = "Library Server Configuration";
            HasOkButton = true;
            HasCancelButton = true;
            LoadProfiles();
            SelectServiceFromLocks();
        }

        public static AMLLibraryServerConfiguration Instance { get; } = new();

        #region Active servers

        /// <summary>
        /// The server the editor reads libraries, examples and catalogues from.
        /// </summary>
        public static AMLLibraryServerViewModel ReadOnlyServer => Instance.ActiveReadOnlyLibraryServer;

        /// <summary>
        /// The profile of the server the editor reads from.
        /// </summary>
        public static AMLLibraryServerProfile ActiveServer => ReadOnlyServer?.LibraryServer;

        /// <summary>
        /// True when the editor reads from the library service of the editor's configuration (the
        /// AutomationML file server).
        /// </summary>
        public static bool IsAMLFileServer => ReadOnlyServer?.IsAMLFileServer ?? false;

        /// <summary>
        /// The profile of the AutomationML file server, when it is configured.
        /// </summary>
        public static AMLLibraryServerViewModel AMLFileServer => Instance.ReadServerCollection.FirstOrDefault(s => s.IsAMLFileServer);

        /// <summary>
        /// The library catalogue of the server the editor reads from, when it has been loaded.
        /// </summary>
        public static PublicLibraryCatalog LibraryCatalog => ReadOnlyServer?.LibraryCatalog;

        public AMLLibraryServerViewModel ActiveReadOnlyLibraryServer
        {
            get => _activeReadOnlyLibraryServer;
            private set => Set(ref _activeReadOnlyLibraryServer, value);
        }

        public AMLLibraryServerViewModel ActiveWriteableLibraryServer
        {
            get => _activeWriteableLibraryServer;
            private set => Set(ref _activeWriteableLibraryServer, value);
        }

        /// <summary>
        /// True when no server can be read from or the last request to it failed.
        /// </summary>
        public bool ConnectionFailed => ActiveReadOnlyLibraryServer == null || ActiveReadOnlyLibraryServer.ConnectionIsValid == false;

        #endregion

        #region Profiles

        public ObservableCollection<AMLLibraryServerViewModel> LibraryServerCollection { get; } = new();

        /// <summary>
        /// The profiles to read with, one for each service: its read profile, or its write profile
        /// when it has no read profile.
        /// </summary>
        public IEnumerable<AMLLibraryServerViewModel> ReadServerCollection =>
            LibraryServerCollection.Where(s => s.IsAllowed && s == LibraryServerWithReadProfile(s.ServiceName)).ToList();

        /// <summary>
        /// The profiles with write access that the licence allows.
        /// </summary>
        public IEnumerable<AMLLibraryServerViewModel> WriteServerCollection =>
            LibraryServerCollection.Where(s => s.IsAllowed && s.AccessRights == AccessRightsEnum.Write).ToList();

        /// <summary>
        /// The profile chosen in a server dialog; choosing a profile makes its service the active
        /// one.
        /// </summary>
        public AMLLibraryServerViewModel SelectedAMLLibraryServer
        {
            get => _selectedAMLLibraryServer;
            set
            {
                if (!Set(ref _selectedAMLLibraryServer, value))
                    return;
                ActiveReadOnlyLibraryServer = LibraryServerWithReadProfile(value?.ServiceName);
                ActiveWriteableLibraryServer = WriteServerCollection.FirstOrDefault(s => s.ServiceName == value?.ServiceName);
            }
        }

        /// <summary>
        /// The profile to read from the service with: its read profile, else its write profile.
        /// </summary>
        public AMLLibraryServerViewModel LibraryServerWithReadProfile(string serviceName)
        {
            var services = LibraryServerCollection.Where(s => s.IsAllowed && s.ServiceName == serviceName).ToList();
            return services.FirstOrDefault(s => s.AccessRights == AccessRightsEnum.Read)
                   ?? services.FirstOrDefault(s => s.AccessRights == AccessRightsEnum.Write);
        }

        private void SelectService(string serviceName)
        {
            _selectedAMLLibraryServer = LibraryServerWithReadProfile(serviceName);
            ActiveReadOnlyLibraryServer = _selectedAMLLibraryServer;
            ActiveWriteableLibraryServer = WriteServerCollection.FirstOrDefault(s => s.ServiceName == serviceName);
            RaisePropertyChanged(nameof(SelectedAMLLibraryServer));
        }

        /// <summary>
        /// Chooses the service of the saved server locks, else the AutomationML file server, else
        /// the first service.
        /// </summary>
        private void SelectServiceFromLocks()
        {
            ServerLocks locks = null;
            try
            {
                locks = ServerLocks.Load();
            }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger()?.WriteException(ex);
            }
            var serviceName = locks?.Locks.Select(l => l.ServiceName).FirstOrDefault(n => LibraryServerWithReadProfile(n) != null)
                              ?? ReadServerCollection.FirstOrDefault(s => s.IsAMLFileServer)?.ServiceName
                              ?? ReadServerCollection.FirstOrDefault()?.ServiceName;
            SelectService(serviceName);
        }

        /// <summary>
        /// Reads the profile files of the server profile folder and adds the profiles of the
        /// editor's configuration. A file that cannot be read is logged and left out.
        /// </summary>
        private void LoadProfiles()
        {
            LibraryServerCollection.Clear();
            if (Directory.Exists(AMLUtils.ServerProfileFolder))
            {
                foreach (var file in Directory.EnumerateFiles(AMLUtils.ServerProfileFolder, "*.profile.json"))
                {
                    try
                    {
                        var server = AMLLibraryServerViewModel.LoadFromFile(this, file);
                        if (server != null)
                            LibraryServerCollection.Add(server);
                    }
                    catch (Exception ex)
                    {
                        LoggerService.GetTextLogger()?.WriteException(ex);
                    }
                }
            }
            lock (_configurationProfiles)
            {
                foreach (var profile in _configurationProfiles)
                    AddConfigurationProfile(profile);
            }
            if (Licensing.EditorLicense != null)
                ApplyLicence(Licensing.EditorLicense);
        }

        /// <summary>
        /// Adds a profile of the editor's configuration unless the user has a profile for the same
        /// service and access rights.
        /// </summary>
        private void AddConfigurationProfile(AMLLibraryServerProfile profile)
        {
            if (LibraryServerCollection.Any(s => s.ServiceName == profile.ServiceName && s.AccessRights == profile.AccessRights))
                return;
            LibraryServerCollection.Add(new AMLLibraryServerViewModel(profile, this));
        }

        /// <summary>
        /// Reads a profile of the editor's configuration, e.g. a "*.profile.json" file downloaded at
        /// start, and adds it. When no service is active yet, the service is chosen again.
        /// </summary>
        public static void LoadAMLServerConfiguration(string fileName, Stream stream)
        {
            try
            {
                using var reader = new StreamReader(stream);
                var profile = AMLLibraryServerProfile.LoadFromString(reader.ReadToEnd());
                lock (_configurationProfiles)
                {
                    _configurationProfiles.RemoveAll(p => p.ServiceName == profile.ServiceName && p.AccessRights == profile.AccessRights);
                    _configurationProfiles.Add(profile);
                }
                Instance.AddConfigurationProfile(profile);
                if (Licensing.EditorLicense != null)
                    Instance.ApplyLicence(Licensing.EditorLicense);
                if (Instance.ActiveReadOnlyLibraryServer == null)
                    Instance.SelectServiceFromLocks();
                Instance.RaisePropertyChanged(nameof(ReadServerCollection));
                Instance.RaisePropertyChanged(nameof(WriteServerCollection));
            }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger()?.WriteException(new Exception($"Service profile {fileName} could not be read", ex));
            }
        }

        /// <summary>
        /// Reads the profiles again, e.g. before the configuration dialog opens, so that changes
        /// of a cancelled dialog are gone. The active service stays active when it still exists.
        /// </summary>
        public void Reinit()
        {
            var serviceName = ActiveReadOnlyLibraryServer?.ServiceName;
            LoadProfiles();
            SelectService(serviceName);
            if (ActiveReadOnlyLibraryServer == null)
                SelectServiceFromLocks();
            IsClosed = false;
            IsCanceled = false;
            Result = System.Windows.Forms.DialogResult.None;
            RaisePropertyChanged(nameof(ReadServerCollection));
            RaisePropertyChanged(nameof(WriteServerCollection));
        }

        /// <summary>
        /// Saves the user's profiles to their files; a new profile gets its proposed file name in
        /// the server profile folder. Profiles that cannot be changed (the AutomationML file server
        /// and the profiles of the editor's configuration) are not written.
        /// </summary>
        protected override void OkCommandExecute(object parameter)
        {
            Directory.CreateDirectory(AMLUtils.ServerProfileFolder);
            List<AMLLibraryServerProfile> configurationProfiles;
            lock (_configurationProfiles)
                configurationProfiles = _configurationProfiles.ToList();
            foreach (var server in LibraryServerCollection.Where(s => !s.IsReadonly && !configurationProfiles.Contains(s.LibraryServer)))
            {
                try
                {
                    server.SaveToFile(string.IsNullOrEmpty(server.FilePath)
                        ? Path.Combine(AMLUtils.ServerProfileFolder, server.ProposedFileName)
                        : server.FilePath);
                }
                catch (Exception ex)
                {
                    LoggerService.GetTextLogger()?.WriteException(ex);
                    MessageBox.Show($"The profile {server.ServiceNameRights} could not be saved: {ex.Message}", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            base.OkCommandExecute(parameter);
        }

        /// <summary>
        /// Keeps the active service in the server locks, so that the next start reads from it
        /// again.
        /// </summary>
        public void SaveServerLocks()
        {
            var locks = new ServerLocks();
            if (ActiveReadOnlyLibraryServer != null)
                locks.Locks.Add(new ServerLock { ServiceName = ActiveReadOnlyLibraryServer.ServiceName, AccessRights = ActiveReadOnlyLibraryServer.AccessRights });
            if (ActiveWriteableLibraryServer != null)
                locks.Locks.Add(new ServerLock { ServiceName = ActiveWriteableLibraryServer.ServiceName, AccessRights = ActiveWriteableLibraryServer.AccessRights });
            try
            {
                Directory.CreateDirectory(AMLUtils.ServerProfileFolder);
                locks.Save();
            }
            catch (Exception ex)
            {
                LoggerService.GetTextLogger()?.WriteException(ex);
            }
        }

        /// <summary>
        /// Applies the licence to the profiles: when it limits the service profiles with write
        /// access, only that many write profiles (besides the AutomationML file server) stay
        /// allowed, in the order they were read.
        /// </summary>
        public static void UpdateWithLicence(License license)
        {
            Instance.ApplyLicence(license);
            var serviceName = Instance.ActiveReadOnlyLibraryServer?.ServiceName;
            Instance.SelectService(serviceName);
            Instance.RaisePropertyChanged(nameof(ReadServerCollection));
            Instance.RaisePropertyChanged(nameof(WriteServerCollection));
        }

        private void ApplyLicence(License license)
        {
            var feature = license[FeatureTypeEnum.WriteServiceProfilesCount];
            var allowedWriteProfiles = feature?.IsLimited == true ? feature.MaxCount : int.MaxValue;
            foreach (var server in LibraryServerCollection)
            {
                if (server.AccessRights != AccessRightsEnum.Write || server.IsAMLFileServer)
                {
                    server.IsAllowed = true;
                    continue;
                }
                server.IsAllowed = allowedWriteProfiles > 0;
                allowedWriteProfiles--;
                server.RaisePropertyChanged(nameof(AMLLibraryServerViewModel.AllowWriteAccess));
                server.RaisePropertyChanged(nameof(AMLLibraryServerViewModel.LicenseInfo));
            }
        }

        #endregion

        #region Progress of the configuration dialog

        public bool IsInProgress
        {
            get => _isInProgress;
            set => Set(ref _isInProgress, value);
        }

        /// <summary>
        /// The part of the work done, from 0 to 1.
        /// </summary>
        public double CurrentProgress
        {
            get => _currentProgress;
            set => Set(ref _currentProgress, value);
        }

        public string ProgressMessage
        {
            get => _progressMessage;
            set => Set(ref _progressMessage, value);
        }

        #endregion

        #region Files of the active server

        public Task<List<AMLFileMetaModel>> LoadLibrariesAsync() => LoadFilesAsync(AMLFileContentType.Library);

        public Task<List<AMLFileMetaModel>> LoadExamplesAsync() => LoadFilesAsync(AMLFileContentType.Example);

        public Task<List<AMLFileMetaModel>> LoadLibraryCollectionsAsync() => LoadFilesAsync(AMLFileContentType.LibraryCollection);

        /// <summary>
        /// Lists the files of every folder of the content type on the server the editor reads
        /// from. A folder that cannot be read adds nothing; a lost connection is reported.
        /// </summary>
        private async Task<List<AMLFileMetaModel>> LoadFilesAsync(AMLFileContentType contentType)
        {
            var files = new List<AMLFileMetaModel>();
            var server = ActiveReadOnlyLibraryServer;
            if (server == null)
                return files;
            foreach (var data in server.DataViewModelCollection.Where(d => d.ContentType == contentType).ToList())
            {
                var (folderFiles, message) = await server.GetFilesAsync(data.Data);
                files.AddRange(folderFiles);
                if (!string.IsNullOrEmpty(message))
                    AMLLibraryServerViewModel.ShowNoConnectionMessage(message, false);
            }
            return files;
        }

        #endregion

        #region Library catalogues

        /// <summary>
        /// The library catalogue of the server, loaded from the server when it is not loaded yet;
        /// null when it cannot be loaded.
        /// </summary>
        public static PublicLibraryCatalog LibraryCatalogFromServer(AMLLibraryServerViewModel server)
        {
            if (server == null)
                return null;
            if (server.LibraryCatalog != null)
                return server.LibraryCatalog;
            using (NoSynchronizationContextScope.Enter())
            {
                return server.LoadLibraryCatalogAsync().Result.Item1;
            }
        }

        /// <summary>
        /// The published versions of a library on every server the editor can read from, with the
        /// name of the service that publishes each one; archived versions are left out.
        /// </summary>
        public static List<(PublicLibraryCatalog.LibraryVersion Version, string Server)> AllPublicLibraryVersions(string libName, string libType, string caexVersion = null)
        {
            return Instance.ReadServerCollection.SelectMany(s => s.PublicLibraryVersions(libName, libType, caexVersion)).ToList();
        }

        /// <summary>
        /// Tells whether this version of the library is published, on every server the editor can
        /// read from or only on the active one.
        /// </summary>
        public static bool IsPublicLibraryVersion(CAEXObject library, out PublicLibraryCatalog.LibraryVersion version, bool allServers)
        {
            version = null;
            var servers = allServers ? Instance.ReadServerCollection : new[] { ReadOnlyServer }.Where(s => s != null);
            foreach (var server in servers)
            {
                if (server.IsPublicLibraryVersion(library, out version))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Tells whether the document is a download of a library version that its library
        /// catalogue marks as archived.
        /// </summary>
        public static bool IsArchived(string documentPath)
        {
            foreach (var server in Instance.ReadServerCollection)
            {
                var catalog = LibraryCatalogFromServer(server);
                if (catalog == null)
                    continue;
                var archived = catalog.LibraryTypes.SelectMany(t => t.Libraries).SelectMany(l => l.Versions)
                    .Where(v => v.IsArchived)
                    .Any(v => v.AllDownloadLinks.Any(link => string.Equals(link.Item1, documentPath, StringComparison.OrdinalIgnoreCase)));
                if (archived)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Tells whether the address lies in a folder of the content type on one of the servers the
        /// editor can read from. The credentials that the service writes into its addresses, and
        /// the profile into its folders' addresses, are not compared.
        /// </summary>
        public static bool IsFromLibraryServer(string url, AMLFileContentType contentType = AMLFileContentType.Library)
        {
            if (string.IsNullOrEmpty(url))
                return false;
            if (Uri.TryCreate(url, UriKind.Absolute, out var address))
                url = WithoutUserInfo(address);
            foreach (var server in Instance.ReadServerCollection)
            {
                var profile = server.LibraryServer;
                IEnumerable<AMLLibraryServerDataProfile> folders = contentType switch
                {
                    AMLFileContentType.Library => profile.LibraryData,
                    AMLFileContentType.Example => profile.ExampleData,
                    AMLFileContentType.LibraryCollection => profile.LibrayCollectionData,
                    _ => profile.AdministrationData?.Where(d => d.ContentType == contentType)
                };
                if (folders == null)
                    continue;
                foreach (var folder in folders)
                {
                    var uri = profile.GetUri(folder);
                    if (uri != null && url.StartsWith(WithoutUserInfo(uri), StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            return false;
        }

        private static string WithoutUserInfo(Uri address)
            => address.GetComponents(UriComponents.AbsoluteUri & ~UriComponents.UserInfo, UriFormat.UriEscaped);

        #endregion

        /// <summary>
        /// A library of the open document with the result of its signature check against the
        /// library catalogue: the published version it claims to be and whether its signature
        /// matches that version.
        /// </summary>
        public class VerifiedLibrary
        {
            public string LibraryName { get; set; }

            /// <summary>
            /// The CAEX tag name of the library, e.g. "RoleClassLib".
            /// </summary>
            public string LibType { get; set; }

            public PublicLibraryCatalog.LibraryVersion Version { get; set; }

            public bool Verified { get; set; }

            /// <summary>
            /// True when the library comes from an external reference of the document.
            /// </summary>
            public bool IsExternal { get; set; }
        }
    }
}
