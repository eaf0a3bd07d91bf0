/*
 * A modal confirm/cancel dialog over a debug-pages view model, whose result the caller reads from
 * DialogResult.
 */
using System.Windows;
using Aml.Editor.ViewModels.Dialogs;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for DebugPagesDialog.xaml
    /// </summary>
    public partial class DebugPagesDialog 
    {
        public DebugPagesDialog(DebugPagesViewModel vm)
        {
            this.InitializeComponent();
            // The window sizes itself to fit its content instead of using a fixed size.
            this.SizeToContent = SizeToContent.WidthAndHeight;
            DataContext = vm;
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // If closed outside the OK button dialog was cancled
            if (DialogResult == null) DialogResult = false;
            base.OnClosed(e);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
