/*
 * Collects a user suggestion and, once the dialog result is OK, opens a mail draft through the
 * shell. Setting the view model's Result closes the window, and OnClosed then builds the body from
 * the editor version and the rich text. Any exception during that step is logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using Aml.Editor.Logger;
using Aml.Editor.ViewModels.CAEXEditors;
using MahApps.Metro.Controls;

namespace Aml.Editor.Views
{
    /// <summary>
    /// Interaktionslogik für Suggestion.xaml
    /// </summary>
    public partial class SuggestionReport : MetroWindow
    {
        public SuggestionReport()
        {
            InitializeComponent();

            var viewModel = new ReportViewModel();

            DataContext = viewModel;
            // Closing is driven by the view model. A change to Result triggers Close, which leads
            // to OnClosed.
            viewModel.PropertyChanged += DialogPropertyChanged;
           
        }

        protected override void OnClosed(EventArgs e)
        {
            try
            {
                // Closing without an OK result, including through the title bar, creates no mail.
                if (!(DataContext is ReportViewModel reportViewModel) || reportViewModel.Result != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                StringBuilder result = new StringBuilder();

                var textRange = new TextRange(SuggestionText.Document.ContentStart, SuggestionText.Document.ContentEnd);

                result.Append(ReportViewModel.EditorVersion);
                // The %0D%0A marker stands for a line break while the body is built. Text newlines
                // are turned into the same marker.
                result.Append("%0D%0A");
                result.Append("%0D%0A");
                result.Append("Suggestion");
                result.Append("%0D%0A");
                result.Append(textRange.Text.Replace("\n", "%0D%0A"));
                result.Append("%0D%0A");
                string mailstring =result.ToString();

                // Every marker is turned into Environment.NewLine, and the whole body is then
                // escaped with Uri.EscapeDataString so the line breaks survive inside the mailto
                // query.
                Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = $@"mailto:{"editor-support@vendor.example"}?subject={"AutomationML Editor Suggestion"}&body={Uri.EscapeDataString(mailstring.Replace("%0D%0A", Environment.NewLine))}" });
            }
            catch (Exception exception)
            {
                // The logger may be null, in which case the error is dropped.
                var logger = LoggerService.GetTextLogger();
                logger?.WriteLog(LogLevel.Error,$@"Error message: {exception.Message}, Stack: {exception.StackTrace} ");
            }
        }

        private void DialogPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the Result property closes the window; other property changes are ignored.
            switch (e.PropertyName)
            {
                case nameof(ReportViewModel.Result):
                    Close();
                    break;
            }
        }
    }
}
