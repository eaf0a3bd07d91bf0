/*
 * Keeps a login dialog's PasswordBox and its view model's Password in step both ways, because
 * PasswordBox.Password is not a dependency property and cannot be bound. A weak property-change
 * subscription pushes model changes into the box, and the box's change event pushes typed text
 * back.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.Dialogs;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for WPFLogInBox.xaml
    /// </summary>
    public partial class WPFLogInBox : DialogWindow
    {
        public WPFLogInBox(LoginBoxViewModel viewModel) : base(viewModel)
        {
            this.InitializeComponent();
            PropertyChangedEventManager.AddHandler(
                viewModel, PasswordPropertyChanged, "Password"
            );
        }

        /// <summary>
        /// Assumes DataContext is the LoginBoxViewModel. Skipping equal values stops a write to the
        /// box from raising PasswordChanged and echoing back into the model.
        /// </summary>
        private void PasswordPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var password = ((LoginBoxViewModel)this.DataContext).Password;
            if (PWD.Password != password)
            {
                PWD.Password = password;
            }
        }

        /// <summary>
        /// Copies typed text into the view model, and does nothing while DataContext is not a
        /// LoginBoxViewModel.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is LoginBoxViewModel viewModel)
            {
                viewModel.Password = PWD.Password;
            }
        }
    }
}
