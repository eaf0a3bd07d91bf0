/*
 * Dialog window for a library import that shows its items in a hierarchical data grid. Each record
 * is expanded and scrolled into view as the grid initializes it. Every expand or collapse forces a
 * new measure and arrange pass, so the grid resizes to its new content. Closing the dialog hands
 * focus back to the main window.
 */
using Aml.Editor.Views.Controls;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows;
using System.Windows.Controls;
using Aml.Editor.ViewModels.CAEXEditors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Aml.Editor.Util;
using System;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ImportLibraryDialog.xaml
    /// </summary>
    public partial class ImportLibraryDialog : DialogWindow
    {
        public ImportLibraryDialog()
        {
            this.InitializeComponent();

            // Only this constructor attaches the expand and collapse handlers; the view-model
            // constructors below do not.
            ImportLibraryGrid.RecordExpanded += ImportLibraryGrid_RecordExpanded;
            ImportLibraryGrid.RecordCollapsed += ImportLibraryGrid_RecordCollapsed;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // return Main Window
            Application.Current.MainWindow?.Focus();
        }

        private void ImportLibraryGrid_RecordCollapsed(object sender, RecordCollapsedEventArgs e)
        {
            // Invalidating both layout passes lets the grid recompute its size after child rows
            // disappear.
            ImportLibraryGrid.InvalidateMeasure();
            ImportLibraryGrid.InvalidateArrange();
        }

        private void ImportLibraryGrid_RecordExpanded(object sender, RecordExpandedEventArgs e)
        {
            ImportLibraryGrid.InvalidateMeasure();
            ImportLibraryGrid.InvalidateArrange();
        }

        public ImportLibraryDialog(LibraryImportFromFileViewModel viewModel) : base(viewModel)
        {
            this.InitializeComponent();
        }

        public ImportLibraryDialog(LibraryImportFromMultipleFileViewModel viewModel) : base(viewModel)
        {
            this.InitializeComponent();
        }

        private void XamDataGrid_InitializeRecord(object sender, InitializeRecordEventArgs e)
        {
            // Records that are already expanded are left alone, so they are not expanded or
            // scrolled to a second time.
            if (e.Record.IsExpanded)
            {
                return;
            }

            e.Record.IsExpanded = true;
            ImportLibraryGrid.BringRecordIntoView(e.Record);
        }
    }
}
