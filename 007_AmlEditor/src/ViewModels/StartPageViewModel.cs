/*
 * Drives the editor's start page: it loads a settings document first, either downloaded or
 * embedded, and derives the remote addresses for model categories, the model catalog, news and
 * product keys from it. It then loads those sources in parallel and exposes the results as
 * bindable properties. Several results are kept in static properties so other code can read them:
 * web pages, tool pages, licenses, product keys and redirections. GetModelInformation must run
 * LoadConfiguration first, because every later download depends on the addresses it fills in. The
 * file also downloads and runs installer packages to update the editor.
 */
using Aml.Editor.API;
using Aml.Editor.Logger;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.PlugInManager.Web;
using Aml.Editor.Properties;
using Aml.Editor.Util;
using Aml.Editor.ViewModels.Configuration;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Editor.MVVMBase;
using Aml.Tools.Licensing.Model;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Version = System.Version;

namespace Aml.Editor.ViewModels
{
  /// <summary>
  /// The view model owns no download logic of its own; every remote read goes through
  /// WebAccess.DownloadStream with one handler for the received stream and one alternative handler.
  /// </summary>
  public sealed class StartPageViewModel : ViewModelBase
  {
    /// <summary>
    /// LoadWebSettings clears and refills this list on every settings load, so it only holds the
    /// pages of the most recent settings document.
    /// </summary>
    public static List<string> AMLToolPages { get; } = [];
    public static string QuaviFenDownloadPage{ get; private set; }
    public static string AMLHome { get; private set; }
    public static string AMLFileService { get; private set; }
    public static string AMLEditorPage { get; private set; }
    public static string BugTrack { get; private set; }

    /// <summary>
    /// Rebuilt as new lists on each settings load, so older references keep the previous pages.
    /// </summary>
    internal List<NavigationItem> WebPages { get; private set; }
    internal List<NavigationItem> HelpPages { get; private set;}

    /// <summary>
    /// Each entry pairs the last dot-separated part of a settings key with its value; for example,
    /// the key "a.b.Role" with value "X" becomes ("Role", "X").
    /// </summary>
    internal List<(string, string)> LibraryTypes { get; private set; }

    /// <summary>
    /// Set at the end of LoadWebSettings so other threads can wait for settings; nothing in this
    /// class resets it, so later waiters pass straight through.
    /// </summary>
    public static ManualResetEvent ConfigurationLoaded { get; } = new ManualResetEvent(false);

    /// <summary>
    /// Stores its state on the MainViewModel singleton, so the loading flag is shared with the main
    /// window rather than kept here.
    /// </summary>
    public bool IsLoadingFromCloud
    {
      get => MainViewModel.Instance.IsLoadingFromCloud;
      set
      {
        MainViewModel.Instance.IsLoadingFromCloud = value;
        RaisePropertyChanged(nameof(IsLoadingFromCloud));
      }
    }


    private News _news;
    public News About
    {
      get => _news;
      set => Set(ref _news, value);
    }

    public string LocalCategories { get; private set; }

    /// <summary>
    /// Null until a catalog is assigned; LoadConfiguration assigns an empty catalog before any data
    /// is loaded.
    /// </summary>
    public List<string> AvailableModelTypes => Catalog?.AvailableCategories;


    /// <summary>
    /// Keeps the same order as AvailableModelTypes, which the ModelType setter relies on to map a
    /// description back to its type by index.
    /// </summary>
    public List<string> AvailableModelDescriptions => AvailableModelTypes?.Select(CategoryDescription).ToList() ?? [];

    public bool CanGoBack { get; set; }

    private ModelCatalog _catalog;
    public ModelCatalog Catalog
    {
      get => _catalog;
      private set => Set(ref _catalog, value);
    }
    
    public static ModelCategoriesCatalog CategoriesCatalog { get; set; }

    public NewsGroup CurrentNewsGroup { get; set; }

    public List<FileInfo> Documents { get; set; }
    public static string InstalledVersion => Assembly.GetExecutingAssembly().GetName().Version?.ToString();

    /// <summary>
    /// Starts equal to the installed version, so IsUpdateAvailable stays false until something
    /// assigns a newer value.
    /// </summary>
    public static string UpdatedVersion { get; set; } = InstalledVersion;

    /// <summary>
    /// Compares parsed versions rather than strings, so "2.10.0" is newer than "2.9.0"; both values
    /// must be parseable version strings.
    /// </summary>
    public static bool IsUpdateAvailable =>
      !MainViewModel.Instance.IsOffline && new Version(UpdatedVersion) > new Version(InstalledVersion);
    
    public bool LoadFromQuaviFen { get; set; }
    
    /// <summary>
    /// Events that is raised, when model data was loaded
    /// </summary>
    internal event EventHandler ModelDataLoaded;

    /// <summary>
    /// Event that is raised, when configuration is loaded
    /// </summary>
    internal event EventHandler ConfigurationIsLoaded;

    /// <summary>
    /// Remote settings document read by ReadConfiguration when online; the embedded Settings.json
    /// replaces it when offline.
    /// </summary>
    private const string WebSettings = @"https://config.example/example-repository/main/Settings.json";

    /// <summary>
    /// These addresses stay null until LoadWebSettings builds them from the AMLProjectPage setting;
    /// LoadConfiguration checks the first one to decide whether defaults must be loaded.
    /// </summary>
    private static string RemoteModelCategoriesJson;
    private static string RemoteModelCatalogJson;
    private static string RemoteNewsCatalogJson;
    private static string RemoteProductKeysJson;

    public List<Model> Models => Catalog?.ModelsOfCategory(SelectedModelType);




    private string _selectedModelType;
    /// <summary>
    /// A null value is ignored, so clearing the selection is not possible and a catalog with no
    /// categories keeps the old selection; changing it also refreshes Models and ModelType, which
    /// are derived from it.
    /// </summary>
    public string SelectedModelType
    {
      get => _selectedModelType;
      set
      {
        if (value == null)
        {
          return;
        }

        _selectedModelType = value;

        RaisePropertyChanged(nameof(SelectedModelType));
        RaisePropertyChanged(nameof(Models));
        RaisePropertyChanged(nameof(ModelType));
      }
    }

    /// <summary>
    /// Shows the description of the selected type; the setter finds the description's position in
    /// AvailableModelDescriptions and selects the type at the same position.
    /// </summary>
    public string ModelType
    {
      get => CategoryDescription(SelectedModelType);
      set
      {
        if (string.IsNullOrEmpty(value))
        {
          return;
        }
        var index = AvailableModelDescriptions.IndexOf(value);
        SelectedModelType = AvailableModelTypes[index];
      }
    }

    public List<NewsGroup> NewsGroups => About?.NewsCategories;

    public string LocalModelPage { get; internal set; }
    public string LocalNewsPage { get; internal set; }
    public static string ListAttributes { get; internal set; }
    public static string LibTypes { get; internal set; }

    private RelayCommand<object> _loadWebResources;

    /// <summary>
    /// Created once on first access and then reused.
    /// </summary>
    public ICommand LoadWebResources => _loadWebResources ??= new RelayCommand<object>(LoadWebResourcesExecute, LoadWebResourcesCanExecute);

    public bool NoConnection => MainViewModel.Instance.IsOffline;

    /// <summary>
    /// Reads the settings embedded in the entry assembly; it is used offline and as the fallback
    /// when the remote settings cannot be used.
    /// </summary>
    public void LoadDefaultSettings()
    {
      using var stream = Assembly.GetEntryAssembly()?.GetManifestResourceStream("Aml.Editor.Resources.JSON.Settings.json");
      LoadWebSettings(stream);
    }

    private void LoadWebSettings(Stream stream)
    {
      // The JSON is read through the configuration builder, so nested values and array items are
      // addressed with colon-separated keys such as "AMLToolPages:0:Page".
      var config = new ConfigurationBuilder().AddJsonStream(stream).Build();

      var aMLProject = config["AMLProjectPage"];
      // For example, an AMLProjectPage value "P" gives "P/Configuration/ModelCategories.json"; the
      // other three addresses follow the same pattern.
      RemoteModelCategoriesJson = $"{aMLProject}/Configuration/ModelCategories.json";
      RemoteModelCatalogJson = $"{aMLProject}/Configuration/Aml.Editor.Configuration.Models_v2.json";
      RemoteNewsCatalogJson = $"{aMLProject}/Configuration/Aml.Editor.Configuration.Messages_v2.json";
      RemoteProductKeysJson = $"{aMLProject}/Configuration/Aml.Editor.Configuration.PublicProductKeys.json";
      // Clearing first, together with resetting the main view model's web resources, keeps a
      // second settings load from adding duplicates.
      AMLToolPages.Clear();
      MainViewModel.Instance.ResetWebResources();

      var hasToolPages = true;
      var toolPageIndex = 0;
      // Reads indexed entries 0, 1, 2 and so on, and stops at the first index with no page or an
      // empty page, so a gap ends the list.
      while (hasToolPages)
      {
        var query = $"AMLToolPages:{toolPageIndex}:Page";
        var toolPage = config[query];
        if (!string.IsNullOrEmpty(toolPage))
        {
          AMLToolPages.Add(toolPage);
          toolPageIndex++;
        }
        else
        {
          hasToolPages = false;
        }
      }

      // The first tool page is also kept as the download page; it is null when no tool pages were
      // configured.
      QuaviFenDownloadPage = AMLToolPages.FirstOrDefault();
      BugTrack = config["Track"];
      AMLHome = config["AmlHome"];
      AMLFileService = config["AMLFileService"];
      AMLEditorPage = config["AMLEditorPage"];
      ListAttributes = config["ListAttributes"];

      var amlLibTypes = config.GetSection("AMLLibTypes");
      HelpPages = new List<NavigationItem>();
      WebPages = new List<NavigationItem>();
      LibraryTypes = [];
      foreach (var section in amlLibTypes.GetChildren())
      {
        var item = section.Key.Split('.').Last();
        LibraryTypes.Add(ValueTuple.Create(item, section.Value));
      }

      // The web pages are mirrored into the application settings under a section of the same name,
      // so they are available beyond this view model.
      var section1 = AMLEditor.AMLApplication.Settings.AddSection("AMLWebPages");
      foreach (var item in config.GetSection("AMLWebPages").GetChildren())
      {               

        WebPages.Add(new NavigationItem { Title = item.Key, Url = item.Value });
        section1.AddSetting(item.Key, item.Value);
      }

      var helpPages = config.GetSection("AMLHelpPages");
      var section2 = AMLEditor.AMLApplication.Settings.AddSection("AMLHelpPages");
      foreach (var item in helpPages.GetChildren())
      {
        HelpPages.Add(new NavigationItem { Title = item.Key, Url = item.Value });
        section2.AddSetting(item.Key, item.Value);
      }
      // Signalled only after every static and instance property above has been filled, so waiters
      // see complete settings.
      ConfigurationLoaded.Set();
    }

    /// <summary>
    /// When offline it goes straight to the embedded settings; otherwise LoadWebSettings handles
    /// the downloaded stream and LoadDefaultSettings is passed as the alternative handler.
    /// </summary>
    private async Task ReadConfiguration()
    {
      if (MainViewModel.Instance.IsOffline)
      {
        LoadDefaultSettings();
        return;
      }
      await WebAccess.DownloadStream(WebSettings, LoadWebSettings, LoadDefaultSettings).ConfigureAwait(false);
    }

    /// <summary>
    /// Looks up the category whose Type equals the given name and returns its Description; when no
    /// catalog is loaded or nothing matches, the name itself is returned, so "Robot" with no entry
    /// stays "Robot".
    /// </summary>
    public static string CategoryDescription(string enumName)
    {
      var category = CategoriesCatalog?.ModelCategories?.FirstOrDefault(c => c.Type == enumName);
      if (category == null)
      {
        return enumName;
      }
      return category.Description;
    }

    #region InitResourceData

    /// <summary>
    /// Embedded fallback for the model categories, used when offline or as the alternative to the
    /// remote download.
    /// </summary>
    private void InitModelCatalogs()
    {
      using var stream = Assembly.GetEntryAssembly()?.GetManifestResourceStream("Aml.Editor.Resources.JSON.ModelCategories.json");
      LoadModelCategories(stream);
    }

    private void InitServerData()
    {

    }

    #endregion

    #region JSON Loading

    /// <summary>
    /// A parse failure is swallowed, leaving CategoriesCatalog as it was, so descriptions then fall
    /// back to the raw category names.
    /// </summary>
    private void LoadModelCategories(Stream stream)
    {
      using var reader = new StreamReader(stream);
      try
      {
        CategoriesCatalog = JsonConvert.DeserializeObject<ModelCategoriesCatalog>(reader.ReadToEnd());
      }
      catch
      {
      }
    }

    /// <summary>
    /// Parse errors are collected instead of thrown, so a broken catalog leads to a warning dialog
    /// rather than ending the loading task.
    /// </summary>
    private void LoadModelDataContent(Stream stream)
    {
      using var reader = new StreamReader(stream);

      IList<string> messages = new List<string>();
      try
      {
        Catalog = JsonConvert.DeserializeObject<ModelCatalog>(reader.ReadToEnd());
      }
      catch (Exception ex)
      {
        messages.Add(ex.Message);
      }

      if (messages.Count > 0)
      {
        // Called from a background continuation, since the callers use ConfigureAwait(false), so
        // the message box is shown through the view's dispatcher on the UI thread.
        MainViewModel.Instance.View.Dispatcher.Invoke(() =>
        {
          var builder = new StringBuilder();
          builder.AppendLine("An internal error has occurred. ");
          builder.AppendLine("Model data cannot be loaded because the data is not stored in schema-compliant form.");
          builder.AppendLine("If possible, please check the configuration file. ");
          builder.AppendLine("The following errors have been detected:\n");
          for (int i = 0; i < messages.Count; i++)
          {
            builder.AppendLine(messages[i]);
          }
          MessageBox.Show(builder.ToString(), "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Warning);
        });
        // Returning here skips category selection and InitParts, so after a failed parse the
        // catalog assigned earlier stays in place.
        return;
      }

      // Selects the first available category; with no categories this is null, which the setter
      // ignores.
      SelectedModelType = AvailableModelTypes.FirstOrDefault();
      RaisePropertyChanged(nameof(Catalog));
      RaisePropertyChanged(nameof(Models));
      RaisePropertyChanged(nameof(AvailableModelTypes));
      // Runs after the property notifications, once the new catalog has been assigned.
      Catalog?.InitParts();
    }
    
    /// <summary>
    /// On a read or parse failure the error is logged and the method returns before touching the
    /// selected news group.
    /// </summary>
    private void LoadNewsContent(Stream stream)
    {
      try
      {
        using var reader = new StreamReader(stream);
        About = JsonConvert.DeserializeObject<News>(reader.ReadToEnd());
      }
      catch (Exception ex)
      {
        var logger = LoggerService.GetTextLogger();
        logger?.WriteLog(LogLevel.Error, ex.Message);
        return;
      }

      // Picks the news item with the latest PublishDate and selects the group of the same
      // category; with no items, no group is selected.
      var latestNews = About?.NewsItems?.MaxBy(n => n?.PublishDate);
      CurrentNewsGroup = NewsGroups?.FirstOrDefault(n => latestNews != null && n.NewsCategory == latestNews.Category);
      if (CurrentNewsGroup != null) { CurrentNewsGroup.IsSelected = true; }

      RaisePropertyChanged(nameof(About));
      RaisePropertyChanged(nameof(UpdatedVersion));
      RaisePropertyChanged(nameof(IsUpdateAvailable));
      RaisePropertyChanged(nameof(NewsGroups));
      RaisePropertyChanged(nameof(CurrentNewsGroup));
      // The group raises its own IsSelected change so views bound to the group itself refresh as
      // well.
      CurrentNewsGroup?.RaisePropertyChanged(nameof(CurrentNewsGroup.IsSelected));
    }

    #endregion

    #region Command Execution
    
    /// <summary>
    /// Runs the whole load sequence; being async void, its caller cannot await it.
    /// </summary>
    private async void LoadWebResourcesExecute(object parameter)
    {
      await GetModelInformation().ConfigureAwait(false);
    }

    private bool LoadWebResourcesCanExecute(object parameter)
    {
      return true;
    }

    #endregion

    #region Helper to thread loading

    /// <summary>
    /// When online the remote categories are read with the embedded ones as the alternative;
    /// offline, only the embedded ones are used.
    /// </summary>
    private async Task LoadModelCategoriesAsync()
    {
      if (!NoConnection)
      {
        await WebAccess.DownloadStream(RemoteModelCategoriesJson, LoadModelCategories, InitModelCatalogs).ConfigureAwait(false);
      }
      else
      {
        InitModelCatalogs();
      }
    }

    /// <summary>
    /// A local model file, when set and present, replaces the remote catalog entirely; offline with
    /// no local file, nothing is loaded and the empty catalog remains.
    /// </summary>
    private async Task LoadModelDataAsync()
    {
      if (!string.IsNullOrEmpty(LocalModelPage) && File.Exists(LocalModelPage))
      {
        LoadModelDataContent(File.Open(LocalModelPage, FileMode.Open, FileAccess.Read));
        return;
      }
      if (!NoConnection)
      {
        await WebAccess.DownloadStream(RemoteModelCatalogJson, 
                                       LoadModelDataContent,
                                       () => AccessToChannelNotPossible("Model")).ConfigureAwait(false);
      }
    }

    /// <summary>
    /// Lists the remote configuration folder and handles each file by its suffix: profiles
    /// configure library servers, redirect files add to GlobalRedirections, and .lic files add
    /// licenses.
    /// </summary>
    private async Task LoadServerDataAsyncWithLicense()
    {
      var owner = "example-org";
      var repository = "example-repository";
      var path = "Configuration";

      var hasLicense = false;
      var files = await AMLGitHubClient.ListContents(owner, repository, path).ConfigureAwait(false);
      
      foreach (var remoteFile in files)
      {
        if (remoteFile.EndsWith(".profile.json"))
        { 
          await WebAccess.DownloadStream(remoteFile, 
                                         s => AMLLibraryServerConfiguration.LoadAMLServerConfiguration(remoteFile, s), 
                                         InitServerData).ConfigureAwait(false);
        }

        if (remoteFile.EndsWith(".redirect.json"))
        {
          await WebAccess.DownloadStream(remoteFile,
                                         s => LoadGlobalRedirections(remoteFile, s),
                                         null).ConfigureAwait(false);
        }

        if (remoteFile.EndsWith(".lic"))
        {
          // Set before the download so that, whatever its outcome, the embedded license is not
          // loaded a second time after the loop.
          hasLicense = true;
          await WebAccess.DownloadStream(remoteFile, LoadLicenseFile, InitLicenseData).ConfigureAwait(false);
        }
      }

      // Without any remote license file the embedded standard license is loaded, so Licenses holds
      // at least one entry after this runs.
      if (!hasLicense)
      {
        InitLicenseData();
      }
    }

    /// <summary>
    /// Same online and offline pattern as the categories: remote product keys with the embedded
    /// keys as the alternative.
    /// </summary>
    private async Task LoadProductKeysAsync()
    {
      if (!NoConnection)
      {
        await WebAccess.DownloadStream(RemoteProductKeysJson, LoadProductKeys, InitProductData).ConfigureAwait(false);
      }
      else
      {
        InitProductData();
      }
    }

    private void InitProductData()
    {
      using var stream = Assembly.GetEntryAssembly()?.GetManifestResourceStream("Aml.Editor.Resources.JSON.PublicProductKeys.json");
      LoadProductKeys(stream);
    }


    private void InitLicenseData()
    {
      using var stream = Assembly.GetEntryAssembly()?.GetManifestResourceStream("Aml.Editor.Resources.JSON.AMLEditorStandard.lic");
      LoadLicenseFile(stream);
    }




    #endregion

    #region License

    internal static ProductCatalog AMLEditorProductKeys { get; private set; }
    /// <summary>
    /// Each LoadLicenseFile call appends, and nothing in this class clears the list, so repeated
    /// loads accumulate licenses.
    /// </summary>
    internal static List<License> Licenses { get; set; } = [];

    private void LoadProductKeys(Stream stream)
    {
      AMLEditorProductKeys = ProductCatalog.Load(stream);
    }
    
    private void LoadLicenseFile(Stream stream)
    {
      // The load messages are returned through the out parameter, and the license is added
      // whatever they say.
      var license = new License();
      license.Load(stream, out string messages);
      Licenses.Add(license);
    }
    /// <summary>
    /// Keyed by external address; when several redirect files name the same address, the last one
    /// read wins.
    /// </summary>
    internal static Dictionary<string, string> GlobalRedirections { get; set; } = [];

    #endregion

    /// <summary>
    /// Each entry maps its ExternalAddress to its RedirectionAddress in the shared static
    /// dictionary.
    /// </summary>
    private void LoadGlobalRedirections(string fileName, Stream s)
    {
      using var reader = new StreamReader(s);
      using var jsonReader = new JsonTextReader(reader);
      var serializer = new JsonSerializer();
      var redirections = serializer.Deserialize<List<ExternalRedirection>>(jsonReader);
      foreach (var redirection in redirections)
      {
        GlobalRedirections[redirection.ExternalAddress] = redirection.RedirectionAddress;
      }
    }



    /// <summary>
    /// After reading settings, a still-empty category address means no settings were applied, so
    /// the embedded defaults are loaded to make sure the derived addresses exist before any
    /// download starts.
    /// </summary>
    private async Task LoadConfiguration()
    {
      await ReadConfiguration().ConfigureAwait(false);
      if (string.IsNullOrEmpty(RemoteModelCategoriesJson))
      {
        LoadDefaultSettings();
      }
      ConfigurationIsLoaded?.Invoke(this, EventArgs.Empty);
      // Fresh, empty catalog and news objects replace the previous ones, so bindings show nothing
      // stale while the parallel loads run.
      Catalog = new ModelCatalog();
      About = new News();
    }

    private async Task LoadNewsAsync()
    {
      if (!string.IsNullOrEmpty(LocalNewsPage) && File.Exists(LocalNewsPage))
      {
        LoadNewsContent(File.Open(LocalNewsPage, FileMode.Open, FileAccess.Read));
      }
      else
      {
        if (!NoConnection)
        {
          await WebAccess.DownloadStream(RemoteNewsCatalogJson, 
                                         LoadNewsContent,
                                         () => AccessToChannelNotPossible("News")).ConfigureAwait(false);
        }
      }
    }

    /// <summary>
    /// Sets the loading flag, loads the configuration first, then starts five independent loads
    /// together and waits for all of them before raising ModelDataLoaded and clearing the flag.
    /// </summary>
    internal async Task GetModelInformation()
    {
      IsLoadingFromCloud = true;

      await LoadConfiguration().ConfigureAwait(false);

      var loadModelCategoriesTask = LoadModelCategoriesAsync();
      var loadModelDataTask = LoadModelDataAsync();
      var loadInfoTask = LoadNewsAsync();
      var loadServerDataAsyncWithLicense = LoadServerDataAsyncWithLicense();
      var loadProductDataAsync = LoadProductKeysAsync();

      await Task.WhenAll(loadModelCategoriesTask,
                         loadModelDataTask,
                         loadInfoTask,
                         loadServerDataAsyncWithLicense,
                         loadProductDataAsync).ConfigureAwait(false);

      // raise event to charge the model data
      ModelDataLoaded?.Invoke(this, EventArgs.Empty);
      IsLoadingFromCloud = false;
    }

    /// <summary>
    /// Takes the first archive entry with a non-empty name (directory entries have empty names),
    /// extracts it to the temp folder, unloads the open document and starts the extracted
    /// installer, then exits the editor.
    /// </summary>
    internal static void InstallEditorPackage(Stream stream)
    {
      using var myArchive = new ZipArchive(stream, ZipArchiveMode.Read, true);
      var installer = myArchive.Entries.FirstOrDefault(f => !string.IsNullOrEmpty(f.Name));
      if (installer == null)
      {
        return;
      }

      var tempPath = Path.GetTempPath();
      var file = Path.Combine(tempPath, installer.Name);
      try
      {
        installer.ExtractToFile(file, true);

        var appName = Assembly.GetEntryAssembly()?.GetName().Name;
        // The count includes the current process, so more than one means other instances; the
        // dialog repeats until they are closed or the user cancels.
        while (Process.GetProcessesByName(appName).Length > 1)
        {
          if (MessageBox.Show("Other instances of QuaviFen editor are running. Please close these instances to proceed with the installation", "AMLEditor", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
          {
            return;
          }
        }
        var abortInstall = false;
        var editedFile = "";
        // Unloading the document touches the UI, so it runs through the dispatcher; if the user
        // keeps the document, the installation is abandoned.
        MainViewModel.Instance.View.Dispatcher.Invoke(() =>
        {
          if (!MainViewModel.Instance.UnloadFile(out editedFile, true, true))
          {
            abortInstall = true;
          }
        });
        if (abortInstall)
        {
          return;
        };
        // Stored before the installer starts so that the application settings record when the
        // update was begun.
        Settings.Default.RemindUpdateDate = DateTime.Now;
        using var setup = Process.Start(file);
        MainViewModel.Instance.View.Dispatcher.Invoke(() =>
        {
          MainViewModel.Instance.ExitCommand.Execute(null);
        });
      }
      catch
      {
        return;
      }
    }

    /// <summary>
    /// Runs the updater installer from the first archive entry and waits for it with the main
    /// window minimized, then restores the previous window state and goes on to install the editor.
    /// </summary>
    private void InstallUpdaterPackage(Stream stream)
    {
      using var myArchive = new ZipArchive(stream, ZipArchiveMode.Read, true);
      var installer = myArchive.Entries[0];

      var tempPath = Path.GetTempPath();
      var file = Path.Combine(tempPath, installer.Name);
      installer.ExtractToFile(file, true);

      var state = WindowState.Normal;
      MainViewModel.Instance.View.Dispatcher.Invoke(() =>
      {
        state = MainViewModel.Instance.View.WindowState;
        MainViewModel.Instance.View.WindowState = WindowState.Minimized;
      });
      using var proc = new Process
      {
        StartInfo =
        {
          FileName    = file,
          ErrorDialog = true,
          WindowStyle = ProcessWindowStyle.Minimized
        }
      };
      proc.Start();
      proc.WaitForExit();
      MainViewModel.Instance.View.Dispatcher.Invoke(() =>
      {
        MainViewModel.Instance.View.WindowState = state;
      });
      InstallEditor();
    }

    /// <summary>
    /// Only runs when online; the download link comes from the loaded news data.
    /// </summary>
    private async void InstallEditor()
    {
      if (!MainViewModel.Instance.IsOffline)
      {
        await WebAccess.DownloadStream(About.AutomationMLEditorDownloadLink, InstallEditorPackage, () => AccessToLinkedDataNotPossible(About.AutomationMLEditorDownloadLink));
      }
    }

    /// <summary>
    /// Looks for the installer in both the 32-bit and 64-bit registry views; if it is missing or
    /// older than the version named in the news data, the user is offered the installer first, and
    /// only otherwise is the editor installed.
    /// </summary>
    private async void InstallUpdater()
    {
      if (!IsProgramInstalled("AMLEditorInstaller", RegistryView.Registry32, out string version, out string _) &&
          !IsProgramInstalled("AMLEditorInstaller", RegistryView.Registry64, out version, out _))
      {
        if (MessageBox.Show("To use the update function, the AMLEditorInstaller must be installed first.\n Would you like to install it now?", "AMLEditor", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          await WebAccess.DownloadStream(About.AutomationMLEditorInstallerDownloadLink, InstallUpdaterPackage, () => AccessToLinkedDataNotPossible(About.AutomationMLEditorInstallerDownloadLink));
        }
        return;
      }
      var installerVersion = new Version(version);
      var installerCurrent = new Version(About.AutomationMLEditorInstallerVersion);

      if (installerCurrent > installerVersion)
      {
        if (MessageBox.Show("To use the update function, an updated version of the AMLEditorInstaller must be installed first.\n Would you like to install it now?", "AMLEditor", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          await WebAccess.DownloadStream(About.AutomationMLEditorInstallerDownloadLink, InstallUpdaterPackage, () => AccessToLinkedDataNotPossible(About.AutomationMLEditorInstallerDownloadLink));
        }
        return;
      }
      InstallEditor();
    }

    private static void AccessToChannelNotPossible(string channel)
    {
    }

    /// <summary>
    /// Shows the message on the UI thread; when the main view is null no message is shown.
    /// </summary>
    internal static void AccessToLinkedDataNotPossible(string link)
    {
      MainViewModel.Instance.View?.Dispatcher.Invoke(() =>
      {
        return MessageBox.Show("Cannot access " + link + ". Please check your internet connection.", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
      });
    }

    /// <summary>
    /// Scans the machine-wide uninstall keys for an entry whose DisplayName equals the given name
    /// exactly; the first match supplies the version and location, otherwise both stay empty
    /// strings.
    /// </summary>
    private static bool IsProgramInstalled(string programDisplayName, RegistryView regView, out string version, out string location)
    {
      version = "";
      location = "";
      var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, regView);
      key = key.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
      if (key == null)
      {
        return false;
      }
      foreach (var subKey in key.GetSubKeyNames())
      {
        var item = key.OpenSubKey(subKey);
        if (Equals(item?.GetValue("DisplayName"), programDisplayName))
        {
          version = item?.GetValue("DisplayVersion") as string;
          location = item?.GetValue("InstallLocation") as string;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Populates the recent files for the application
    /// </summary>
    internal void PopulateRecentFiles()
    {
      // Newest access first, so the most recently used file heads the list.
      Documents = new List<FileInfo>(AMLUtils.GetFileHistoryMenuItems().OrderByDescending(f => f.LastAccessTime));
      RaisePropertyChanged(nameof(Documents));
    }

    private void UpdateEditor(object args)
    {
      InstallUpdater();
    }

    /// <summary>
    /// A new command is created on every read; it can always execute and starts the updater check.
    /// </summary>
    public RelayCommand<object> UpdateEditorVersion
    {
      get
      {
        return new RelayCommand<object>((o) => UpdateEditor(o),
                                        o => true);
      }
    }
  }
}
