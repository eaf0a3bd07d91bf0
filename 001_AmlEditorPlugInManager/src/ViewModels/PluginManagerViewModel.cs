/*
 * Manages the editor's plug-ins as one lazily created instance. It loads and saves the
 * managed-plug-in list in an XML file in the user's application data folder. Removals and updates
 * chosen in a session are only marked and saved; the static constructor carries them out on the
 * next start by deleting folders and copying staged versions out of a cache folder. Searching
 * remote sources and downloading share one background-task slot, `PluginsSearching`, and a new
 * task is refused while one runs. Each task raises change notifications so bound lists and command
 * states are re-read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.PlugInManager.AssemblyLoader;
using Aml.Editor.PlugInManager.Helper;
using Aml.Editor.PlugInManager.Loader;
using Aml.Editor.PlugInManager.Views;
using Aml.Toolkit.ViewModel.Commands;


namespace Aml.Editor.PlugInManager.ViewModels
{
    public class PluginManagerViewModel : MVVMBase.ViewModelBase
    {
        /// <summary>
        /// Pairs a loaded plug-in with its metadata; default plug-ins carry null metadata.
        /// </summary>
        public record AMLPlugin(IAMLEditorPlugin Plugin, IAMLEditorPluginMetadata Metadata);

        /// <summary>
        /// Settings of the editor's plug-ins that the editor imports by name.
        /// </summary>
        public static class COESettings
        {
        }
        public static readonly string AutomationMLEditorUserApplicationDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AutomationMLEditor");
        internal static readonly string PlugInCache = Path.Combine(PluginManagerViewModel.AutomationMLEditorUserApplicationDataFolder, "PlugInsCache6");

        internal static readonly string PluginManagerFile = Path.Combine(PluginManagerViewModel.AutomationMLEditorUserApplicationDataFolder, "PlugInManager6.xml");

        private ObservableCollection<AMLPlugin> _plugins;

        private static readonly object sourceaccess = new();

        #region Singleton

        private static PluginManagerViewModel _instance;

        private static PluginDataModel _pluginData;

        /// <summary>
        /// Runs once, before the first static member or instance access, so staged deletes and
        /// updates finish before any plug-in is loaded.
        /// </summary>
        static PluginManagerViewModel()
        {
            // ensure the user data folder exists
            if (!Directory.Exists(AutomationMLEditorUserApplicationDataFolder))
            {
                Directory.CreateDirectory(AutomationMLEditorUserApplicationDataFolder);
            }

            // Do not load in test environment of Aml Engine
            if (AppDomain.CurrentDomain.FriendlyName.StartsWith("TempDomain"))
            {
                // `_pluginData` stays null in this case, so members that read it cannot be used in
                // such a domain.
                return;
            }

            if (File.Exists(PluginManagerFile))
            {
                _pluginData = XmlReaderWriter.ReadObject<PluginDataModel>(PluginManagerFile) ?? new PluginDataModel();
                if (_pluginData.ManagedPlugIns != null)
                {
                    // Deletion runs before update: it removes the marked old versions and adds
                    // their staged new versions. The update `Where` is only evaluated when
                    // `UpdatePlugIns` enumerates it, so it sees those added entries.
                    UninstallPlugIns(_pluginData.ManagedPlugIns.Where(p => p.MarkedToDelete));
                    UpdatePlugIns(_pluginData.ManagedPlugIns.Where(p => p.MarkedToUpdate));
                }
            }
            else
            {
                _pluginData = new PluginDataModel();
            }

            _pluginData.PluginDataInitializer();
            // The list is emptied only after both passes have used it. The saved file then holds
            // no managed plug-ins; entries are rebuilt in the session from loaded plug-ins and
            // source searches.
            _pluginData.ManagedPlugIns.Clear();
            XmlReaderWriter.WriteObject(PluginManagerFile, _pluginData);
        }

        private PluginManagerViewModel()
        {
            InitPlugins();
        }

        public static PluginManagerViewModel Instance
        {
            // The instance is created on first read without locking; `InitPluginManagerViewModel`
            // normally makes that first read on a thread-pool thread.
            get { return _instance ??= new PluginManagerViewModel(); }
        }
        #endregion Singleton

        private RelayCommand<object> _editSourceListCommand;

        private bool _hasPlugins;

        private RelayCommand<object> _installCommand;

        private NotifyTaskCompletion<bool> _plugingsSearching;
        private PluginSourceEditViewModel _pluginSourceEditModel;

        /// <summary>
        /// Indicates if plug-in been updated before
        /// </summary>
        private bool _pluginsUpdated;

        private RelayCommand<object> _removeCommand;
        private RelayCommand<object> _startPluginManagerDialogCommand;

        private RelayCommand<object> _updateCommand;

        private PluginViewModel _selectedPlugin;

        public static string PlugInFolder
        {
            get { return Path.Combine(AutomationMLEditorUserApplicationDataFolder, "PlugIns6"); }
        }

        /// <summary>
        /// Dispatcher of the main window, on whose thread the plug-ins are created and added.
        /// </summary>
        internal static System.Windows.Threading.Dispatcher UIDispatcher { get; private set; }

        /// <summary>
        /// Creates the manager, which finishes the staged removals and updates, off the UI thread, before
        /// the plug-ins are loaded; they are added on the main window's thread.
        /// </summary>
        public static async Task InitPluginManagerViewModel(Window mainWindow)
        {
            // Setting this static property counts as an access to the type. If nothing touched the
            // type earlier, the static constructor runs here, on the calling thread, before
            // `Task.Run`.
            UIDispatcher = mainWindow.Dispatcher;
            // Reading `Instance` inside the task builds the instance, and its plug-in collections,
            // on a thread-pool thread.
            await Task.Run(() => Instance);
        }

        public static ICommand StartPluginManagerDialog
        {
            get
            {
                var instance = Instance;
                // The command is built once and cached on the instance, so every binding shares
                // it.
                return instance._startPluginManagerDialogCommand ??= new RelayCommand<object>(Instance.StartPluginManagerDialogExecute, o => true);

            }
        }
        /// <summary>
        ///     Contains all AutomationML editor plugins whether they are installed or not
        /// </summary>
        public ObservableCollection<AMLPlugin> AllInstalledPlugins
        {
            // Builds a new collection on each read, with loaded plug-ins first and then default
            // plug-ins; changing it does not change either source collection.
            get { return new ObservableCollection<AMLPlugin>(Plugins.Concat(DefaultPlugins)); }
        }

        public ICollectionView AvailablePlugIns
        {
            get
            {
                // While some managed entry is available, only entries whose source exists and is
                // active are shown.
                if (HasAvailablePlugIns)
                {
                    return CollectionViewSource.GetDefaultView(_pluginData.ManagedPlugIns.Where(p => p.IsAvailable && p.Source != null && p.Source.IsActive));
                }

                // Only reached when no entry is available yet.
                if (PluginsSearching is { IsNotCompleted: true } || PluginsSearching is { IsRunning: true })
                {
                    // in case the search is running, the content of the AvailablePlugIns.CollectionView is not accurate - return an empty view until processing is completed
                    return CollectionViewSource.GetDefaultView(new List<PluginViewModel>());
                }
                //in case not available PlugIn has been detected a first search should be processed
                if (_pluginsUpdated)
                {
                    // A search was already started once and found nothing usable, so no new search
                    // is triggered on every read.
                    return null;
                }

                // The flag is set before the search starts, so a read during or after the first
                // search never starts a second one. The search's notification for
                // `AvailablePlugIns` makes bindings read this property again.
                _pluginsUpdated = true;
                GetAvailablePlugIns();
                return null;
            }
        }

        public ObservableCollection<AMLPlugin> DefaultPlugins { get; set; }

        public ICommand EditSourceListCommand
        {
            get { return _editSourceListCommand ??= new RelayCommand<object>(EditSourceListCommandExecute, EditSourceListCommandCanExecute); }
        }

        public bool HasAvailablePlugIns
        {
            get { return _pluginData.ManagedPlugIns.Any(p => p.IsAvailable); }
        }

        public bool HasInstalledPlugIns
        {
            get { return _pluginData.ManagedPlugIns.Any(p => p.IsInstalled); }
        }

        public bool HasPlugins
        {
            get { return _hasPlugins; }
            set
            {
                _hasPlugins = value;
                // Loaded-plug-in lists are re-announced together with the flag so bindings refresh
                // them.
                RaisePropertyChanged("HasPlugins");
                RaisePropertyChanged("LoadedPlugins");
                RaisePropertyChanged("LoadedDefaultPlugins");
            }
        }

        public bool HasUpdatedPlugIns
        {
            get { return _pluginData.ManagedPlugIns.Any(p => p.IsUpdate); }
        }

        public ICommand InstallCommand
        {
            get { return _installCommand ??= new RelayCommand<object>(InstallExecute, InstallCanExecute); }
        }

        public ICollectionView InstalledPlugins
        {
            get { return CollectionViewSource.GetDefaultView(_pluginData.ManagedPlugIns.Where(p => p.IsInstalled)); }
        }

        public bool IsAvailableSelected
        {
            // Reading `AvailablePlugIns` here can start the first source search, as its getter
            // does.
            get { return AvailablePlugIns is not null && AvailablePlugIns.OfType<PluginViewModel>().Any(p => p.IsSelected); }
        }

        public bool IsInstalledSelected
        {
            get { return InstalledPlugins is not null && InstalledPlugins.OfType<PluginViewModel>().Any(p => p.IsSelected); }
        }

        public bool IsUpdatedSelected
        {
            get { return UpdatedPlugIns is not null && UpdatedPlugIns.OfType<PluginViewModel>().Any(p => p.IsSelected); }
        }

        public IList<IAMLEditorPlugin> LoadedDefaultPlugins
        {
            // Projects only the plug-in objects; a new list is built on each read.
            get { return DefaultPlugins.Select(p => p.Plugin).ToList(); }
        }

        public IList<IAMLEditorPlugin> LoadedPlugins
        {
            get { return Plugins.Select(p => p.Plugin).ToList(); }
        }

        public PluginDataModel PluginList
        {
            get { return _pluginData; }
            set { _pluginData = value; }
        }

        public PluginManagerView PluginManagerView { get; private set; }
        public ObservableCollection<AMLPlugin> Plugins
        {
            get { return _plugins; }
            set
            {
                _plugins = value;
                RaisePropertyChanged("Plugins");
            }
        }

        public NotifyTaskCompletion<bool> PluginsSearching
        {
            get { return _plugingsSearching; }

            private set
            {
                // The handler is moved from the old wrapper to the new one, so only the current
                // task drives status updates.
                if (_plugingsSearching != null)
                {
                    _plugingsSearching.PropertyChanged -= PluginsSearchingStatusChanged;
                }

                _plugingsSearching = value;

                if (_plugingsSearching != null)
                {
                    _plugingsSearching.PropertyChanged += PluginsSearchingStatusChanged;
                }

                RaisePropertyChanged("PluginsSearching");
            }
        }

        public ICommand RemoveCommand
        {
            get { return _removeCommand ??= new RelayCommand<object>(RemoveExecute, RemoveCanExecute); }
        }

        public PluginViewModel SelectedPlugin
        {
            get { return _selectedPlugin; }
            set
            {
                _selectedPlugin = value;
                // Marks selection on every managed entry, so the three `Is...Selected` properties,
                // which scan their views for `IsSelected`, reflect only this plug-in.
                _pluginData.ManagedPlugIns.ForEach(p => p.IsSelected = p.Equals(value));
                RaisePropertyChanged("IsInstalledSelected");
                RaisePropertyChanged("IsUpdatedSelected");
                RaisePropertyChanged("IsAvailableSelected");
                // Install, remove and update availability depends on the selection, so their
                // `CanExecute` is re-queried.
                UpdateCommandsExecution();
            }
        }

        public ICommand UpdateCommand
        {
            get { return _updateCommand??= new RelayCommand<object>(UpdateExecute, UpdateCanExecute); }
        }

        public ICollectionView UpdatedPlugIns
        {
            get { return CollectionViewSource.GetDefaultView(_pluginData.ManagedPlugIns.Where(p => p.IsUpdate && p.Source != null && p.Source.IsActive)); }
        }

        public static event EventHandler<IAMLEditorPlugin> PluginDeletedEvent;


        /// <summary>
        /// True when the path contains the folder of a managed plug-in that is marked for deletion.
        /// For example, with the plug-in file `...\PlugIns6\A\A.dll`, the path
        /// `...\PlugIns6\A\dep.dll` matches while that entry is marked. Returns false for a null or
        /// empty path, or when no plug-in data is loaded.
        /// </summary>
        public static bool IsAssemblyOfUnUsedPlugin(string assemblyPath)
        {
            if (string.IsNullOrEmpty(assemblyPath))
            {
                return false;
            }
            if (_pluginData?.ManagedPlugIns == null)
            {
                return false;
            }

            return _pluginData.ManagedPlugIns
                .Where(f => !string.IsNullOrEmpty(f.FilePath))
                .Any(p => assemblyPath.Contains(Path.GetDirectoryName(p.FilePath) ?? string.Empty) && p.MarkedToDelete);
        }

        public static string PluginName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = "undefined";
            }

            // Example: "My Plugin (v1)" becomes "My_Plugin__v1_"; a null or empty name yields
            // "undefined".
            return name.Replace(' ', '_').Replace('-', '_').Replace('(', '_').Replace(')', '_').Replace(':', '_');
        }

        public void ShowPlugInManager(PluginManagerView pluginManagerView)
        {
            if (_pluginData != null)
            {
                // Replaces any equal managed entry with one built from the currently loaded
                // plug-in, so the installed view shows live plug-ins.
                foreach (var installedPlugin in PluginViewModel.CreateFromPlugin(Plugins))
                {

                    var p = _pluginData.ManagedPlugIns.FirstOrDefault(p => p.Equals(installedPlugin));


                    if (p != null)
                    {
                        _pluginData.ManagedPlugIns.Remove(p);
                    }

                    _pluginData.ManagedPlugIns.Add(installedPlugin);
                }

                RaisePropertyChanged("InstalledPlugins");
                RaisePropertyChanged("HasInstalledPlugIns");
            }

            // Kept so the source-edit dialog can use this view as its owner.
            PluginManagerView = pluginManagerView;
            UpdateCommandsExecution();
        }

        private static void ShowRestartMessageBox()
        {
            MessageBox.Show("To load the new version of the plugIn, the editor must be restarted. ", "Restart required", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK,
                MessageBoxOptions.DefaultDesktopOnly);
        }

        /// <summary>
        ///     This method deletes one or more uninstalled plug-ins
        /// </summary>
        /// <param name="deletedPlugIns">
        ///     list of plug-ins which have been deleted in this session
        ///     the deletion will be processed when the editor is restarted
        /// </param>
        private static void UninstallPlugIns(IEnumerable<PluginViewModel> deletedPlugIns)
        {
            // The list is copied before the loop because the loop removes from and adds to
            // `ManagedPlugIns`, which the incoming query reads.
            var plugIns = deletedPlugIns.ToList();
            if (!plugIns.Any())
            {
                return;
            }
            DirectoryInfo plugInDir = new(PlugInFolder);
            foreach (var plugin in plugIns.ToList())
            {
                if (!string.IsNullOrEmpty(plugin.DirPath))
                {
                    DirectoryInfo di = new(plugin.DirPath);
                    if (di.Exists)
                    {
                        di.Delete(true);
                    }
                }
                else if (!string.IsNullOrEmpty(plugin.FilePath) && File.Exists(plugin.FilePath))
                {
                    // Without a recorded folder, the plug-in folder's subdirectory that holds the
                    // file is deleted.
                    foreach (var directory in plugInDir.GetDirectories())
                    {
                        // The separator is appended so `...\PlugIns6\A` does not match a file
                        // under `...\PlugIns6\AB\`.
                        if (Path.GetFullPath(plugin.FilePath).StartsWith(directory.FullName + Path.DirectorySeparatorChar))
                        {
                            directory.Delete(true);
                            break;
                        }
                    }
                }
                // A staged new version is promoted to a managed entry only if its folder exists;
                // it keeps its update mark, so the update pass that follows installs it.
                if (plugin.NewVersion != null && plugin.NewVersion.MarkedToUpdate)
                {
                    if (Directory.Exists(plugin.NewVersion.DirPath))
                    {
                        _pluginData.ManagedPlugIns.Add(plugin.NewVersion);
                    }

                    plugin.NewVersion = null;
                }
                _pluginData.ManagedPlugIns.Remove(plugin);
            }
        }

        /// <summary>
        ///     This method updates one or more uninstalled plug-ins
        /// </summary>
        /// <param name="updatedPlugIns"></param>
        private static void UpdatePlugIns(IEnumerable<PluginViewModel> updatedPlugIns)
        {
            // This one is used when the plugin is still loaded from the file system
            var plugIns = updatedPlugIns.ToList();
            if (!plugIns.Any())
            {
                return;
            }
            foreach (var plugin in plugIns)
            {
                // Copy the new plug-in from the cache folder to the PlugIn folder   
                PluginDataModel.DownloadFromFileSystem(plugin.Source, plugin, PlugInFolder);
                // after update action is finished plug in is still marked for update. e.g. update is canceled for some reason, so update this value
                plugin.MarkedToUpdate = false;
            }
            // loaded plugin has been updated now delete old version from the cache folder
            DirectoryInfo cacheFolder = new(PlugInCache);

            // Clear cache folder
            foreach (var file in cacheFolder.GetFiles())
            {
                file.Delete();
            }
            foreach (var directory in cacheFolder.GetDirectories())
            {
                directory.Delete(true);
            }
        }

        /// <summary>
        ///     Download of a new PlugIn
        /// </summary>
        /// <param name="source">Plug-in source should contain the remote location</param>
        /// <param name="plugin">metaData of the plug-in holding name and version</param>
        /// <param name="folder">
        ///     either the cache folder for an update or new version before the editor is restarted
        ///     or the Aml Editor PlugIn folder for new installations
        /// </param>
        /// <param name="postBuildAction">Updates the internal data model</param>
        private void DownloadPlugIn(PluginSourceViewModel source, PluginViewModel plugin, string folder, Action<PluginViewModel> postBuildAction)
        {
            // Shares the single task slot with source searches; a call made while a task is
            // pending or running is ignored.
            if (PluginsSearching is not null)
            {
                if (PluginsSearching.IsNotCompleted || PluginsSearching.IsRunning)
                {
                    return;
                }
            }
            // The lock serialises starting a task. The slot is cleared first so the worker below
            // can wait for its own wrapper.
            lock (sourceaccess)
            {
                PluginsSearching = null;
                var task = Task.Factory.StartNew(() =>
                {
                    // The worker waits until the wrapper is assigned after `StartNew`, so
                    // `Refresh` and status events refer to this task.
                    do
                    {
                    } while (PluginsSearching == null);

                    PluginsSearching?.Refresh();

                    //start download and create process
                    if (PluginDataModel.DownloadFromSource(source, plugin, folder).Result)
                    {
                        postBuildAction.Invoke(plugin);
                        XmlReaderWriter.WriteObject(PluginManagerFile, _pluginData);
                    }
                    else
                    {
                        MessageBox.Show("Installation of " + plugin.Name + " not successful", "PlugInManager", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    // Raised from the worker thread even after a failure, so every list is re-read
                    // either way.
                    RaisePropertyChanged("HasAvailablePlugIns");
                    RaisePropertyChanged("AvailablePlugIns");
                    RaisePropertyChanged("HasUpdatedPlugIns");
                    RaisePropertyChanged("UpdatedPlugIns");
                    RaisePropertyChanged("HasInstalledPlugIns");
                    RaisePropertyChanged("InstalledPlugins");
                    return true;
                });
                PluginsSearching = new NotifyTaskCompletion<bool>(task)
                {
                    Info = "Loading an AutomationML Editor PlugIn"
                };
                PluginsSearching.WatchTask();
            }
        }

        private bool EditSourceListCommandCanExecute(object param)
        {
            // Editing sources is blocked while a search or download runs.
            return PluginsSearching == null || !PluginsSearching.IsRunning;
        }

        private void EditSourceListCommandExecute(object param)
        {
            // The first configured source is left out of editing; the sync below also skips it, so
            // it can never be removed.
            _pluginSourceEditModel = new PluginSourceEditViewModel(_pluginData.PlugInSources.Skip(1));
            var editPluginSourceWindow = new EditPluginSource(_pluginSourceEditModel)
            {
                Owner = PluginManagerView
            };
            foreach (var source in _pluginSourceEditModel.PluginSources)
            {
                // Each listed source can trigger a rescan of only itself while the dialog is open.
                source.UpdateSource += UpdatePluginsFromSource;
            }
            _pluginSourceEditModel.PluginSources.CollectionChanged += PluginSourceCollectionChanged;
            // The dialog is modal, so handlers are detached only after it closes.
            editPluginSourceWindow.ShowDialog();
            _pluginSourceEditModel.PluginSources.CollectionChanged -= PluginSourceCollectionChanged;
            foreach (var source in _pluginSourceEditModel.PluginSources)
            {
                source.UpdateSource -= UpdatePluginsFromSource;
            }
            if (_pluginSourceEditModel.Result == System.Windows.Forms.DialogResult.OK)
            {
                // On OK, sources added in the dialog are appended and sources deleted there are
                // removed, keeping the first source. The result is then applied and saved.
                foreach (var source in _pluginSourceEditModel.PluginSources.ToList().Where(source => !_pluginData.PlugInSources.Contains(source)))
                {
                    _pluginData.PlugInSources.Add(source);
                }
                foreach (var source in _pluginData.PlugInSources.Skip(1).ToList().Where(source => !_pluginSourceEditModel.PluginSources.Contains(source)))
                {
                    _pluginData.PlugInSources.Remove(source);
                }
                _pluginData.UpdateSource();
                XmlReaderWriter.WriteObject(PluginManagerFile, _pluginData);
                RaisePropertyChanged("AvailablePlugIns");
                RaisePropertyChanged("UpdatedPlugIns");
            }
            _pluginSourceEditModel = null;
        }

        private void GetAvailablePlugIns(PluginSourceViewModel updatedSource = null)
        {
            if (PluginsSearching is not null)
            {
                if (PluginsSearching.IsNotCompleted || PluginsSearching.IsRunning)
                {
                    return;
                }
            }
            lock (sourceaccess)
            {
                PluginsSearching = null;
                Task<bool> task = Task.Factory.StartNew(() =>
                {
                    do
                    {
                    } while (PluginsSearching == null);

                    PluginsSearching?.Refresh();

                    //Retrieve all available PlugIns from the configured sources.
                    try
                    {
                        // `updatedSource` is passed through; null is the value used for the first
                        // full search.
                        var availablePlugIns = new List<PluginViewModel>(_pluginData.ReadAvailablePlugIns(updatedSource));

                        // none plug in available finish processing
                        if (availablePlugIns.Count == 0)
                        {
                            return true;
                        }
                        // Get distinct plugins by name. In case the plugin has multiple version select the latest
                        availablePlugIns = availablePlugIns
                            .GroupBy(p => p.Name)
                            .Select(g => g.OrderByDescending(v => v.Version).First())
                            .ToList();


                        foreach (var plugin in availablePlugIns)
                        {
                            PluginViewModel loadedPlugin = _pluginData.ManagedPlugIns.FirstOrDefault(p => p.Equals(plugin));

                            if (loadedPlugin is not null)
                            {
                                // New Version available?
                                if (loadedPlugin.IsNewVersionAvailable(plugin))
                                {
                                    // update for loaded plugin is available
                                    loadedPlugin.NewVersion = plugin;
                                    RaisePropertyChanged("HasUpdatedPlugIns");
                                }

                                loadedPlugin.IsAvailable = true;
                                // An existing source is kept; the found one is used only when none
                                // was set.
                                loadedPlugin.Source ??= plugin.Source;
                            }
                            else
                            {
                                // new version of plug in is available
                                _pluginData.ManagedPlugIns.Add(plugin);
                            }

                        }
                    }
                    catch (Exception)
                    {
                    }
                    RaisePropertyChanged("HasAvailablePlugIns");
                    RaisePropertyChanged("AvailablePlugIns");
                    RaisePropertyChanged("HasUpdatedPlugIns");
                    RaisePropertyChanged("UpdatedPlugIns");
                    return true;
                });
                PluginsSearching = new NotifyTaskCompletion<bool>(task)
                {
                    Info = "Search for AutomationML Editor PlugIns"
                };
                PluginsSearching.WatchTask();
            }
        }

        private void InitPlugins()
        {
            Plugins = new ObservableCollection<AMLPlugin>();
            Plugins.CollectionChanged += Plugins_CollectionChanged;
            // The default list holds the reset plug-in without metadata.
            DefaultPlugins = new ObservableCollection<AMLPlugin>
            {
                new(new AmlEditorResetPlugin(),null),
            };
        }

        private bool InstallCanExecute(object args)
        {
            // Also enabled when nothing is selected; `InstallExecute` then returns early.
            return !IsInstalledSelected;
        }

        private void InstallExecute(object args)
        {
            //Method will be enacted only for one single plugin, a marked to delete PlugIn will be preferred
            if (SelectedPlugin is null || SelectedPlugin.IsInstalled)
            {
                return;
            }
            //Is a local PlugIn selected
            if (SelectedPlugin.MarkedToDelete && SelectedPlugin.Plugin.Plugin != null)
            {
                //PlugIns is shipped with the editor - it unmarked for delete
                SelectedPlugin.MarkedToDelete = false;
                SelectedPlugin.IsInstalled = true;
                Plugins.Add(SelectedPlugin.Plugin);
                XmlReaderWriter.WriteObject(PluginManagerFile, _pluginData);
                RaisePropertyChanged("InstalledPlugins");
                RaisePropertyChanged("HasInstalledPlugIns");
                return;
            }
            //PlugIns should be downloaded and installed
            if (SelectedPlugin.Source is not null)
            {
                // Other plug-ins are downloaded straight into the plug-in folder.
                DownloadPlugIn(SelectedPlugin.Source, SelectedPlugin, PlugInFolder, PostInstallAction);
            }
        }

        private void Plugins_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("LoadedPlugins");
        }

        private void PluginSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keeps rescan handlers in step with sources added to or removed from the dialog list;
            // other changes need no handler work.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (PluginSourceViewModel source in e.NewItems)
                        {
                            source.UpdateSource += UpdatePluginsFromSource;
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (PluginSourceViewModel source in e.OldItems)
                        {
                            source.UpdateSource -= UpdatePluginsFromSource;
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                default:
                    break;
            }
        }

        private void PluginsSearchingStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            // Status is shown only while the source dialog is open; command states are also
            // refreshed only then.
            if (_pluginSourceEditModel is null)
            {
                return;
            }
            if (sender is NotifyTaskCompletion<bool> pluginsFiltering)
            {
                // The property name is checked as well, so the flag changes only on the matching
                // notification.
                if (pluginsFiltering.IsRunning && e.PropertyName == "IsRunning")
                {
                    _pluginSourceEditModel.IsLoading = true;
                }
                else if (pluginsFiltering.IsCompleted && e.PropertyName == "IsCompleted")
                {
                    _pluginSourceEditModel.IsLoading = false;
                }
            }
            UpdateCommandsExecution();
        }

        private void PostInstallAction(PluginViewModel plugin)
        {
            // - only post install actions needed(e.g.add to file manager list)
            plugin.IsInstalled = true;
            // The download folder becomes the plug-in's folder; the loader reload then loads
            // plug-ins again.
            plugin.DirPath = plugin.DownloadFolder;
            PluginLoader.Instance.Reload();
            // The plug-in loaded from that folder, which a removal in this session terminates.
            plugin.Plugin = Plugins.FirstOrDefault(p => p.Plugin.GetType().Assembly.Location.StartsWith(plugin.DirPath + Path.DirectorySeparatorChar));
        }

        private void PostUpdateAction(PluginViewModel plugin)
        {
            //An plugin has been downloaded  -it is neccesarry to store the update in a temporary folder - the new version will be moved to the existing folder as a use plugin
            //The old version will be uninstalled during editor restart
            PluginViewModel oldVersion = plugin.OldVersion;
            if (oldVersion is not null)
            {
                oldVersion.MarkedToUpdate = true;
                oldVersion.MarkedToDelete = true;
            }
            plugin.Source = new PluginSourceViewModel
            {
                SourceLocation = PlugInCache,
                Name = "Cache"
            };
            plugin.MarkedToUpdate = true;
            ShowRestartMessageBox();
        }

        private bool RemoveCanExecute(object args)
        {
            // Only an installed plug-in can be removed.
            return IsInstalledSelected;
        }

        private void RemoveExecute(object args)
        {
            //Method will be enacted only for one single plugin
            if (SelectedPlugin is null || !SelectedPlugin.IsInstalled)
            {
                return;
            }

            //call delete plug-in event for plug-ins which are no longer needed
            PluginDeletedEvent?.Invoke(this, SelectedPlugin.Plugin?.Plugin);

            SelectedPlugin.MarkedToDelete = true; //Processing will take place during editor startup
            SelectedPlugin.IsInstalled = false; //Plugin is no longer set as installed
            // Matches by reference to the entry's own loaded plug-in.
            var plugin = Plugins.FirstOrDefault(p => p == SelectedPlugin.Plugin);
            if (plugin != null)
            {
                Plugins.Remove(plugin);
            }

            // Saved so the next start deletes the plug-in's folder.
            XmlReaderWriter.WriteObject(PluginManagerFile, _pluginData);
            RaisePropertyChanged("InstalledPlugins");
        }

        private void StartPluginManagerDialogExecute(object args)
        {
            // Each run opens a new modeless window owned by the main window.
            Window pluginManagerSidebar = new PluginManagerView();
            pluginManagerSidebar.Owner = Application.Current.MainWindow;
            pluginManagerSidebar.Show();
        }

        private bool UpdateCanExecute(object args)
        {
            return IsUpdatedSelected;
        }

        private void UpdateCommandsExecution()
        {
            // Commands not yet created by their properties are skipped.
            _removeCommand?.RaiseCanExecuteChanged();
            _updateCommand?.RaiseCanExecuteChanged();
            _editSourceListCommand?.RaiseCanExecuteChanged();
            _installCommand?.RaiseCanExecuteChanged();
            _startPluginManagerDialogCommand?.RaiseCanExecuteChanged();
        }

        private void UpdateExecute(object args)
        {
            if (SelectedPlugin?.NewVersion == null)
            {
                return;
            }

            // The back-link lets `PostUpdateAction` mark the installed version for replacement.
            // The new version goes to the cache, not the plug-in folder, because the old one is
            // still loaded.
            SelectedPlugin.NewVersion.OldVersion = SelectedPlugin;
            DownloadPlugIn(SelectedPlugin.NewVersion.Source, SelectedPlugin.NewVersion, PlugInCache, PostUpdateAction);
        }

        private void UpdatePluginsFromSource(object sender, EventArgs e)
        {
            if (sender is PluginSourceViewModel source)
            {
                // Rescans only the source that raised the event.
                GetAvailablePlugIns(source);
            }
        }
    }
}
