/*
 * The base window for the editor's dialogs: it links a dialog view model to the window and owns
 * the window under the main view.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.CAEXEditors;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Base window for dialogs
    /// </summary>
    public class DialogWindow : MetroWindow 
    {
        /// <summary>
        /// Used when no view model is given, which leaves DataContext, Owner and the window buttons
        /// unset.
        /// </summary>
        public DialogWindow()
        {

        }
        public DialogWindow(DialogViewModel viewModel)
        {
            DataContext = viewModel;
            viewModel.View = this;
            // With the main window as Owner, the dialog stays on top of it.
            Owner = MainViewModel.Instance.View;

            ShowMaxRestoreButton = false;
            ShowMinButton = false;
        }
    }
}
