/*
 * Settings window that closes on OK and can open the library server configuration dialog as a
 * modal child.
 */
using System.Windows;
using Aml.Editor.ViewModels.LibraryServer;
using MahApps.Metro.Controls;

namespace Aml.Editor.Views.Dialogs
{
    public partial class LayoutSettings : MetroWindow
    {
        public LayoutSettings()
        {
            this.InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ServerConfigButton_Click(object sender, RoutedEventArgs e)
        {
            // Reinit runs first, so the dialog receives the singleton after its reset.
            AMLLibraryServerConfiguration.Instance.Reinit();
            new ServerConfigDialog(AMLLibraryServerConfiguration.Instance).ShowDialog();

        }
    }
}
