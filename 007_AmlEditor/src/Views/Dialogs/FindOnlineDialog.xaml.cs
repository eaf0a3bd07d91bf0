/*
 * Online search dialog that passes the given FindOnlineViewModel to the DialogWindow base and then
 * builds its XAML content.
 */
using Aml.Editor.ViewModels.Dialogs.ClassCatalog;

namespace Aml.Editor.Views.Dialogs
{
    // <summary>
    // Interaction logic for FindOnlineDialog.xaml
    // </summary>
    public partial class FindOnlineDialog : DialogWindow
    {
        public FindOnlineDialog(FindOnlineViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }
    }
}
