/*
 * Signing dialog window that hands its signature view model to the DialogWindow base and loads its
 * XAML.
 */
using System.Windows;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaktionslogik für SigningDialog.xaml
    /// </summary>
    public partial class SigningDialog : DialogWindow
    {
        public SigningDialog(ViewModels.Dialogs.SignatureViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }
    }
}
