/*
 * Library exchange dialog that creates its own LibraryExchangeViewModel for the DialogWindow base
 * instead of taking one from the caller.
 */
using Aml.Editor.ViewModels.Dialogs;

namespace Aml.Editor.Views.Dialogs
{
    // <summary>
    // Interaction logic for ExchangeLibrariesDialog.xaml
    // </summary>
    public partial class ExchangeLibrariesDialog : DialogWindow
    {
        public ExchangeLibrariesDialog() : base(new LibraryExchangeViewModel())
        {
            this.InitializeComponent();
        }
    }
}
