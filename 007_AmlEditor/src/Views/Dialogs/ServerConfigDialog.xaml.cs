using System.Windows;
using System.Windows.Controls;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaktionslogik für ServerConfigDialog.xaml
    /// </summary>
    public partial class ServerConfigDialog : DialogWindow
    {
        /// <summary>
        /// Password boxes cannot be bound, so the server box is filled from the selected server
        /// here and kept in sync by the handlers below.
        /// </summary>
        public ServerConfigDialog(ViewModels.LibraryServer.AMLLibraryServerConfiguration viewModel) : base(viewModel)
        {
            InitializeComponent();
            this.ServerPWDBox.Password = viewModel.SelectedAMLLibraryServer?.PassWord; // this has to be done here as binding in on propertychanged does not update password box
        }

        /// <summary>
        /// Shared by both password boxes; the box's DataContext decides whether a server or a data
        /// entry gets the typed password.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (sender is PasswordBox passwordBox)
            {
                if (passwordBox.DataContext is ViewModels.LibraryServer.AMLLibraryServerViewModel serverViewModel)
                {
                    serverViewModel.PassWord = passwordBox.Password;
                }
                else if(passwordBox.DataContext is ViewModels.LibraryServer.AMLLibraryServerDataViewModel viewModel)
                {
                    viewModel.PassWord = passwordBox.Password;                    
                }
            }
        }

        /// <summary>
        /// Selection can change while InitializeComponent is still running, before DataPWDBox
        /// exists, hence the null check.
        /// </summary>
        private void FolderDataBtn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is MahApps.Metro.Controls.SplitButton splitButton)
            {
                if (splitButton.SelectedItem is ViewModels.LibraryServer.AMLLibraryServerDataViewModel viewModel)
                {
                    if (this.DataPWDBox == null) return;
                    this.DataPWDBox.Password = viewModel.PassWord; // this has to be done here as binding in on propertychanged does not update password box
                }
            }
        }

        /// <summary>
        /// Can fire during InitializeComponent, before ServerPWDBox is assigned; a null selected
        /// server clears the box.
        /// </summary>
        private void ActiveServerBtn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.ServerPWDBox == null) return;
            this.ServerPWDBox.Password = ((ViewModels.LibraryServer.AMLLibraryServerConfiguration)this.DataContext).SelectedAMLLibraryServer?.PassWord; // this has to be done here as binding in on propertychanged does not update password box
        }
    }
}
