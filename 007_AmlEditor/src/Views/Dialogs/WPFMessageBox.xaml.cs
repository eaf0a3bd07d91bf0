/*
 * Message dialog code-behind: the constructor passes the MessageBoxViewModel to the DialogWindow
 * base, then loads the markup.
 */
using Aml.Editor.ViewModels;
using System.Windows;
using Aml.Editor.ViewModels.CAEXEditors;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for WPFMessageBox.xaml
    /// </summary>
    public partial class WPFMessageBox : DialogWindow
    {
        public WPFMessageBox(MessageBoxViewModel viewModel) : base(viewModel)
        {
            this.InitializeComponent();
        }
    }
}
