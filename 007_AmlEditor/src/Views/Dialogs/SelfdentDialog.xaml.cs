/*
 * Dialog window for a SourceDocumentInformationIssue, which is handed to the DialogWindow base
 * constructor before the XAML loads.
 */
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.Publication.Conformance.Repair;
using MahApps.Metro.Controls;
using System.Windows;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for SelfdentDialog.xaml.
    /// </summary>
    public partial class SelfdentDialog : DialogWindow
    {
        public SelfdentDialog(SourceDocumentInformationIssue viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }
    }
}
