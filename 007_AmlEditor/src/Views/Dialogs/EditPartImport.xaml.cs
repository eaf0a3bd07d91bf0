/*
 * Part import dialog that passes the EditPartImportViewModel to the DialogWindow base before
 * building its XAML-defined content.
 */
using System.Windows;
using Aml.Editor.ViewModels.CAEXEditors;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for EditPartImport.xaml
    /// </summary>
    public partial class EditPartImport : DialogWindow
    {
        public EditPartImport(EditPartImportViewModel import) : base(import)
        {
            this.InitializeComponent();
        }
    }
}
