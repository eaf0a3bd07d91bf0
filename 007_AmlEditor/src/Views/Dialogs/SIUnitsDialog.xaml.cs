/*
 * Code-behind for the SI units dialog. It hands its view model to the DialogWindow base, opens
 * clicked hyperlinks through the shell, and scrolls a list to its newly selected entry.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Aml.Editor.Views.Dialogs
{    
    /// <summary>
    /// Interaktionslogik für SIUnitsDialog.xaml
    /// </summary>
    public partial class SIUnitsDialog : DialogWindow
    {
        public SIUnitsDialog(ViewModels.Dialogs.SIUnitsViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }

        private void RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo()
            {
                UseShellExecute = true,
                FileName = e.Uri.ToString()
            });
        }

        private void ListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is scrolled to; a pure deselection adds nothing and leaves
            // the view unchanged.
            if(e.AddedItems.Count > 0)
                ((ListView)sender).ScrollIntoView(e.AddedItems[0]);
        }
    }
}
