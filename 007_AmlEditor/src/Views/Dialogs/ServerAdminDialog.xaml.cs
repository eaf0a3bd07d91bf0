/*
 * Admin window for an AML library server, bound to an AMLLibraryServerAdminViewModel, that accepts
 * a dropped key file and uploads it.
 */
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.LibraryServer;
using MahApps.Metro.Controls;
using System.Windows;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ServerAdminDialog.xaml.
    /// </summary>
    public partial class ServerAdminDialog : MetroWindow
    {
        public ServerAdminDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML loads before the view model becomes
        /// the data context.
        /// </summary>
        public ServerAdminDialog(AMLLibraryServerAdminViewModel viewModel)
            : this()
        {
            this.DataContext = viewModel;

            // Owned by the main view, so it stays above that window.
            this.Owner = MainViewModel.Instance.View;
        }

        #region events
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only the first dropped file is considered, and its name must end with ".key.json".
        /// </summary>
        private async void DropBtn_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

                if (System.IO.Path.GetFileName(files[0]).EndsWith(".key.json") == false)
                {
                    return;
                }

                AMLLibraryServerAdminViewModel vm = (AMLLibraryServerAdminViewModel)DataContext;
                // The view model must also accept the file as a key file before it is uploaded.
                if (vm.IsKeyFile(files[0]))
                {
                    await vm.UploadKeyFileAsync(files[0]);
                }
            }
        }
        #endregion
    }
}
