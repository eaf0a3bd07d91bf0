using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Aml.Editor.ViewModels;
using Infragistics.Windows.DockManager;

namespace Aml.Editor.Util
{
    /// <summary>
    /// The editor's folders under the user's application data, its recent file and layout file
    /// histories, the window layouts of the docking manager and the stored credentials.
    /// </summary>
    public static class AMLUtils
    {
        private const string ConfigFileName = "config.xml";

        private const string CustomLayoutFileName = "CustomLayout.layout";

        private const int FileHistoryCount = 8;

        private const int LayoutFileHistoryCount = 5;

        private const int MenuPathLength = 70;

        private static readonly string UserApplicationDataFolder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AutomationMLEditor");

        private static XamDockManager _dockingManager;

        /// <summary>
        /// The layout of the main window as its page defines it, taken when the docking manager is
        /// handed over and before any saved layout is loaded.
        /// </summary>
        private static string _defaultLayout;

        /// <summary>
        /// The layout before a view was maximized, put back by RestoreNormalWindowLayout.
        /// </summary>
        private static string _normalLayout;

        /// <summary>
        /// The local folder of the editor: its configuration, the custom layout, the logs and the
        /// stored credentials.
        /// </summary>
        public static string AutomationMLEditorLocalApplicationFolder { get; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AutomationMLEditor");

        public static string UserLicenseFolder { get; } = Path.Combine(UserApplicationDataFolder, "Licenses");

        public static string ServerProfileFolder { get; } = Path.Combine(UserApplicationDataFolder, "ServerProfiles");

        public static string UserBackupFolder { get; } = Path.Combine(UserApplicationDataFolder, "Backup");

        private static string CredentialsFolder => Path.Combine(AutomationMLEditorLocalApplicationFolder, "Credentials");

        private static string CustomLayoutFile => Path.Combine(AutomationMLEditorLocalApplicationFolder, CustomLayoutFileName);

        /// <summary>
        /// The docking manager of the main window. Setting it keeps its current layout as the
        /// default layout.
        /// </summary>
        public static XamDockManager DockingManager
        {
            get => _dockingManager;
            set
            {
                _dockingManager = value;
                _defaultLayout = value?.SaveLayout();
            }
        }

        public static MenuItem LoadLayoutMenuItem { get; set; }

        public static MenuItem RecentFilesMenuItem { get; set; }

        /// <summary>
        /// True while one view fills the main window and the other panes are hidden.
        /// </summary>
        public static bool WindowIsMaximized { get; private set; }

        /// <summary>
        /// Creates the editor's folders, and the configuration file from the defaults when it is
        /// missing; the configuration file is then loaded into <see cref="AMLConfig"/>.
        /// </summary>
        public static void CreateResourceFiles()
        {
            foreach (var folder in new[] { AutomationMLEditorLocalApplicationFolder, UserLicenseFolder, ServerProfileFolder, UserBackupFolder })
            {
                Directory.CreateDirectory(folder);
            }

            var configFile = Path.Combine(AutomationMLEditorLocalApplicationFolder, ConfigFileName);
            if (!File.Exists(configFile))
            {
                AMLConfig.Instance.SaveSettings(configFile);
            }
            AMLConfig.Instance.LoadSettings(configFile);
        }

        /// <summary>
        /// The existing files of the recent file history, most recent first.
        /// </summary>
        public static IEnumerable<FileInfo> GetFileHistoryMenuItems()
        {
            return History("File", FileHistoryCount).Select(f => new FileInfo(f)).Where(f => f.Exists);
        }

        /// <summary>
        /// Puts the file at the top of the recent file history and rebuilds the recent files menu.
        /// </summary>
        public static void UpdateRecentFilesHistory(string file)
        {
            UpdateHistory("File", FileHistoryCount, file);
            RecentFilesMenuItem?.Dispatcher.Invoke(AddFileHistoryMenuItems);
        }

        /// <summary>
        /// Fills the recent files menu with one item for each existing file of the history; an
        /// item opens its file.
        /// </summary>
        public static void AddFileHistoryMenuItems()
        {
            FillMenu(RecentFilesMenuItem, GetFileHistoryMenuItems().Select(f => f.FullName), OpenRecentFile);
        }

        /// <summary>
        /// Fills the load layout menu with one item for each existing file of the layout history;
        /// an item loads its layout.
        /// </summary>
        public static void AddLayoutFileHistoryMenuItems()
        {
            FillMenu(LoadLayoutMenuItem, History("LayoutFile", LayoutFileHistoryCount).Where(File.Exists),
                file => LoadLayout(file, true));
        }

        /// <summary>
        /// Saves the layout of the main window, to the given file, which then heads the layout
        /// history, or else to the custom layout that the next start loads. While a view is
        /// maximized, the layout from before is saved.
        /// </summary>
        public static void SaveCustomLayout(string fileName = null)
        {
            if (DockingManager == null)
            {
                return;
            }

            File.WriteAllText(fileName ?? CustomLayoutFile, WindowIsMaximized ? _normalLayout : DockingManager.SaveLayout());
            if (fileName != null)
            {
                UpdateHistory("LayoutFile", LayoutFileHistoryCount, fileName);
                AddLayoutFileHistoryMenuItems();
            }
        }

        /// <summary>
        /// Loads the custom layout saved on closing, if it was saved after the given layout change
        /// date; an older one belongs to a former layout of the main window and is left.
        /// </summary>
        public static void LoadCustomLayout(DateTime layoutChangeDate, bool showErrors)
        {
            if (File.Exists(CustomLayoutFile) && File.GetLastWriteTime(CustomLayoutFile) > layoutChangeDate)
            {
                LoadLayout(CustomLayoutFile, showErrors);
            }
        }

        public static void RestoreDefaultWindowLayout()
        {
            if (DockingManager == null || _defaultLayout == null)
            {
                return;
            }

            DockingManager.LoadLayout(_defaultLayout);
            WindowIsMaximized = false;
        }

        /// <summary>
        /// Hides every visible pane but the active one, after keeping the layout for
        /// <see cref="RestoreNormalWindowLayout"/>.
        /// </summary>
        public static void MaximizeCurrentFocusedView()
        {
            var activePane = DockingManager?.ActivePane;
            if (activePane == null)
            {
                return;
            }

            _normalLayout = DockingManager.SaveLayout();
            foreach (var pane in DockingManager.GetPanes(PaneNavigationOrder.VisibleOrder).Where(p => p != activePane).ToList())
            {
                pane.Visibility = Visibility.Collapsed;
            }

            WindowIsMaximized = true;
        }

        public static void RestoreNormalWindowLayout()
        {
            if (_normalLayout != null)
            {
                DockingManager.LoadLayout(_normalLayout);
                _normalLayout = null;
            }

            WindowIsMaximized = false;
        }

        /// <summary>
        /// Shortens a path to at most maxLength characters by replacing the folders after its root
        /// with "...", e.g. "C:\...\Models\Plant.aml"; the file name always stays whole.
        /// </summary>
        public static string ShortenPathname(string pathname, int maxLength)
        {
            if (pathname.Length <= maxLength)
            {
                return pathname;
            }

            var root = Path.GetPathRoot(pathname) ?? string.Empty;
            var parts = pathname.Substring(root.Length).Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).ToList();
            var shortened = pathname;
            while (parts.Count > 1 && shortened.Length > maxLength)
            {
                parts.RemoveAt(0);
                shortened = root + "..." + Path.DirectorySeparatorChar + string.Join(Path.DirectorySeparatorChar, parts);
            }

            return shortened;
        }

        /// <summary>
        /// Reads the credentials stored for the user; false when none are stored.
        /// </summary>
        public static bool GetCredentials(string userName, out byte[] credentials)
        {
            var file = CredentialsFile(userName);
            credentials = File.Exists(file) ? File.ReadAllBytes(file) : null;
            return credentials != null;
        }

        /// <summary>
        /// Stores the credentials of the user, replacing earlier ones. Null credentials, which the
        /// caller gets when encryption fails, are not stored.
        /// </summary>
        public static void SaveCredentials(string userName, byte[] credentials)
        {
            if (credentials == null)
            {
                return;
            }

            Directory.CreateDirectory(CredentialsFolder);
            File.WriteAllBytes(CredentialsFile(userName), credentials);
        }

        /// <summary>
        /// The file name is the hash of the user name, so any user name gives a valid file name.
        /// </summary>
        private static string CredentialsFile(string userName)
        {
            return Path.Combine(CredentialsFolder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(userName))));
        }

        /// <summary>
        /// The non-empty entries of a history, whose settings are named prefix1 to prefixN, most
        /// recent first.
        /// </summary>
        private static List<string> History(string prefix, int count)
        {
            return Enumerable.Range(1, count)
                .Select(i => AMLConfig.Instance.GetPropertyValue(prefix + i) as string)
                .Where(f => !string.IsNullOrEmpty(f)).ToList();
        }

        /// <summary>
        /// Puts the file first in the history; the same path further down is removed, and the last
        /// entry falls out when the history is full.
        /// </summary>
        private static void UpdateHistory(string prefix, int count, string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return;
            }

            var files = History(prefix, count).Where(f => !string.Equals(f, file, StringComparison.OrdinalIgnoreCase)).Prepend(file).ToList();
            for (var i = 0; i < count; i++)
            {
                AMLConfig.Instance.SetPropertyValue(prefix + (i + 1), i < files.Count ? files[i] : string.Empty);
            }
        }

        private static void FillMenu(MenuItem menu, IEnumerable<string> files, Action<string> open)
        {
            if (menu == null)
            {
                return;
            }

            menu.Items.Clear();
            foreach (var file in files)
            {
                // Underscores are doubled, since a single one marks an access key in a header.
                var item = new MenuItem { Header = ShortenPathname(file, MenuPathLength).Replace("_", "__"), ToolTip = file };
                item.Click += (_, _) => open(file);
                menu.Items.Add(item);
            }

            menu.IsEnabled = menu.Items.Count > 0;
        }

        /// <summary>
        /// Opens a recent file as the open command does: the current document is unloaded first,
        /// and the user may cancel when asked to save it.
        /// </summary>
        private static void OpenRecentFile(string file)
        {
            if (MainViewModel.Instance.UnloadFile(out _, false))
            {
                MainViewModel.Instance.Load(file, true);
            }
        }

        private static void LoadLayout(string file, bool showErrors)
        {
            try
            {
                DockingManager.LoadLayout(File.ReadAllText(file));
                _normalLayout = null;
                WindowIsMaximized = false;
            }
            catch (Exception e)
            {
                if (showErrors)
                {
                    MessageBox.Show($"The layout file {file} could not be loaded: {e.Message}", "AMLEditor",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
