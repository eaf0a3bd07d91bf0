/*
 * Gathers the editor's configuration files for a settings dialog. At construction it scans the
 * license folder, the local application folder, the plug-in folder and the server profile folder
 * once each, fills observable collections that the view binds to, and then creates a backup view
 * model. Nothing rescans later, so files added while the dialog is open do not appear. Two
 * commands complete the dialog: one opens the plug-in manager, and the other maps the header text
 * of a selected tab to one of those folders and opens it in the system shell, creating the folder
 * first if needed.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.PlugInManager.ViewModels;
using Aml.Editor.Util;
using Aml.Editor.ViewModels.CAEXEditors;

namespace Aml.Editor.ViewModels.Dialogs
{
    public class EditorConfigViewModel : CAEXEditors.DialogViewModel
    {
        /// <summary>
        /// Created lazily by ManagePluginCommand on first read, so every later read returns the
        /// same instance.
        /// </summary>
        private RelayCommand<object> _managePluginCommand;

        private RelayCommand<object> _openFolderCommand;

        public ObservableCollection<FileInfo> LicenseFiles { get; } = new ObservableCollection<FileInfo>();

        public ObservableCollection<FileInfo> RedirFiles { get; } = new ObservableCollection<FileInfo>();

        public ObservableCollection<FileInfo> ErrorFiles { get; } = new ObservableCollection<FileInfo>();

        public ObservableCollection<FileInfo> ProfileFiles { get; } = new ObservableCollection<FileInfo>();

        public ObservableCollection<DirectoryInfo> PluginDirectories { get; } =
            new ObservableCollection<DirectoryInfo>();

        /// <summary>
        /// Each Populate step checks that its folder exists first, so a missing folder leaves its
        /// collection empty instead of throwing.
        /// </summary>
        public EditorConfigViewModel()
        {
            PopulateLicenseFiles();
            PopulateErrorFiles();
            PopulatePluginDirs();
            PopulateProfileFiles();
            PopulateRedirFiles();

            Backups = new BackupViewModel();
        }

        private void PopulateLicenseFiles()
        {
            if (Directory.Exists(AMLUtils.UserLicenseFolder))
            {
                DirectoryInfo projectFolder = new DirectoryInfo(AMLUtils.UserLicenseFolder);
                foreach (FileInfo licenseFile in projectFolder.EnumerateFiles("*.lic"))
                {
                    // Hidden files are skipped here. The license, profile and redirect lists apply
                    // this filter, while the error log and plug-in lists do not.
                    if ((File.GetAttributes(licenseFile.FullName) & FileAttributes.Hidden) != FileAttributes.Hidden)
                    {
                        LicenseFiles.Add(licenseFile);
                    }
                }
            }
        }

        private void PopulatePluginDirs()
        {
            if (Directory.Exists(PluginManagerViewModel.PlugInFolder))
            {
                DirectoryInfo pluginFolder = new DirectoryInfo(PluginManagerViewModel.PlugInFolder);
                // The pattern matches subfolders whose name contains ".Plugin", such as
                // "Foo.Plugin" or "Foo.Plugins". Plain files in the plug-in folder are not listed.
                foreach (DirectoryInfo pluginDir in pluginFolder.EnumerateDirectories("*.Plugin*"))
                {
                    PluginDirectories.Add(pluginDir);
                }
            }
        }

        public ICommand ManagePluginCommand =>
            _managePluginCommand ??=
                new RelayCommand<object>(ManagePluginCommandExecute, ManagePluginCommandCanExecute);

        private void ManagePluginCommandExecute(object parameter)
        {
            // Delegates to the static StartPluginManagerDialog command of PluginManagerViewModel
            // with a null parameter.
            PluginManagerViewModel.StartPluginManagerDialog.Execute(null);
        }

        private bool ManagePluginCommandCanExecute(object parameter)
        {
            return true;
        }

        public ICommand OpenFolderCommand =>
            _openFolderCommand ??= new RelayCommand<object>(OpenFolderCommandExecute, OpenFolderCommandCanExecute);

        private void OpenFolderCommandExecute(object parameter)
        {
            // The command parameter must be the TabItem itself, because its Header text, not its
            // position, selects the folder.
            if (!(parameter is System.Windows.Controls.TabItem tabitem))
                return;

            string folder = null;
            // The header must be a plain string that matches a case exactly. Any other header, or
            // one that is not a string, leaves folder null and the command does nothing. Both
            // profile tabs open the same folder because profile and redirect files sit side by
            // side there and are told apart only by suffix.
            switch (tabitem.Header as string)
            {
                case "License":
                    folder = AMLUtils.UserLicenseFolder;
                    break;
                case "Service Profiles":
                case "Server Redirections":
                    folder = AMLUtils.ServerProfileFolder;
                    break;
                case "Backup Files":
                    folder = AMLUtils.UserBackupFolder;
                    break;
                case "Error Log":
                    folder = AMLUtils.AutomationMLEditorLocalApplicationFolder;
                    break;
            }

            if (folder == null)
            {
                return;
            }

            // A missing folder is created so the shell has something to open. If creation throws,
            // the command returns without any message.
            if (!Directory.Exists(folder))
            {
                try
                {
                    Directory.CreateDirectory(folder);
                }
                catch
                {
                    return;
                }
            }

            // UseShellExecute hands the folder path to the shell, which opens it in the default
            // file browser. Without it, Process.Start would try to start the path as a program.
            Process.Start(new ProcessStartInfo()
            {
                UseShellExecute = true,
                FileName = folder
            });
        }

        /// <summary>
        /// Keeps the command disabled unless the bound parameter is a TabItem, which matches the
        /// type check in the execute method.
        /// </summary>
        private bool OpenFolderCommandCanExecute(object parameter)
        {
            return parameter is System.Windows.Controls.TabItem;
        }

        private void PopulateErrorFiles()
        {
            if (Directory.Exists(AMLUtils.AutomationMLEditorLocalApplicationFolder))
            {
                DirectoryInfo projectFolder = new DirectoryInfo(AMLUtils.AutomationMLEditorLocalApplicationFolder);
                // Only files named Error*.txt count as error logs; other files in the local
                // application folder are ignored.
                foreach (FileInfo errorFile in projectFolder.EnumerateFiles("Error*.txt"))
                {
                    ErrorFiles.Add(errorFile);
                }
            }
        }

        private void PopulateProfileFiles()
        {
            if (Directory.Exists(AMLUtils.ServerProfileFolder))
            {
                DirectoryInfo profileFolder = new DirectoryInfo(AMLUtils.ServerProfileFolder);
                // Profiles and redirections share ServerProfileFolder. The ".profile.json" and
                // ".redirect.json" suffixes are all that separates the two lists.
                foreach (FileInfo profileFile in profileFolder.EnumerateFiles("*.profile.json"))
                {
                    if ((File.GetAttributes(profileFile.FullName) & FileAttributes.Hidden) != FileAttributes.Hidden)
                    {
                        ProfileFiles.Add(profileFile);
                    }
                }
            }
        }

        private void PopulateRedirFiles()
        {
            if (Directory.Exists(AMLUtils.ServerProfileFolder))
            {
                DirectoryInfo redirFolder = new DirectoryInfo(AMLUtils.ServerProfileFolder);
                foreach (FileInfo redirFile in redirFolder.EnumerateFiles("*.redirect.json"))
                {
                    if ((File.GetAttributes(redirFile.FullName) & FileAttributes.Hidden) != FileAttributes.Hidden)
                    {
                        RedirFiles.Add(redirFile);
                    }
                }
            }
        }

        public BackupViewModel Backups { get; }
    }
}
