/*
 * Editor configuration window that creates its own EditorConfigViewModel as DataContext before
 * building the XAML content, and closes when OK is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using Aml.Editor.ViewModels.Dialogs;

namespace Aml.Editor.Views.Dialogs
{
    // <summary>
    // Interaction logic for EditorConfig.xaml
    // </summary>
    public partial class EditorConfig
    {
        public EditorConfig()
        {
            this.DataContext = new EditorConfigViewModel();
            this.InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
