/*
 * Backup selection dialog. After it closes, focus returns to the application's main window, and
 * its folder button opens the user backup folder through the shell.
 */
using System.Diagnostics;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.Dialogs;
using System.Windows;
using Aml.Editor.Util;

namespace Aml.Editor.Views.Dialogs
{
    public partial class BackupSelection
    {
        public BackupSelection(BackupViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // The base close handling runs before focus is moved back to the main window, if one
            // exists.
            base.OnClosed(e);

            //Fenster nach Schließen wieder in den Vordergrund bringen
            Application.Current.MainWindow?.Focus();
        }

        private void folderBtn_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute lets the shell open the folder path in the system file browser.
            Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = AMLUtils.UserBackupFolder });
        }
    }
}
