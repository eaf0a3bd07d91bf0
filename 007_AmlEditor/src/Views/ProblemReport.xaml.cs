/*
 * Collects a problem report and, if it is confirmed, opens the default mail program with a message
 * that has been filled in. The dialog closes whenever the view model's Result changes. OnClosed
 * then builds the mail only for an OK result. The text is made from version information and the
 * contents of the description and reproduction boxes. Buttons open the log folder and, through the
 * main view model's command, the documentation folder.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Forms;

using Aml.Editor.Logger;
using Aml.Editor.Util;
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.CAEXEditors;

using MahApps.Metro.Controls;

namespace Aml.Editor.Views;

/// <summary>
/// Interaction logic for ProblemReport.xaml
/// </summary>
public partial class ProblemReport : MetroWindow
{
    public ProblemReport()
    {
        this.InitializeComponent();
        // The log file is included by default.
        ReportViewModel viewModel = new ReportViewModel
        {
            IncludeLogFile = true
        };
        this.DataContext = viewModel;
        // The handler is added only for Result, and it closes the window, so setting any result
        // ends the dialog.
        PropertyChangedEventManager.AddHandler(viewModel, this.DialogPropertyChanged, nameof(ReportViewModel.Result));
    }

    protected override void OnClosed(EventArgs e)
    {
        try
        {
            // A cancelled report, or a data context that is not a report view model, sends
            // nothing.
            if (!(this.DataContext is ReportViewModel viewModel) || (viewModel.Result != System.Windows.Forms.DialogResult.OK))
            {
                return;
            }

            StringBuilder emailMsg = new StringBuilder();
            // TextRange reads the plain text of the rich text documents, without formatting.
            var textRange = new TextRange(DescriptionText.Document.ContentStart, DescriptionText.Document.ContentEnd);
            var textRange1 = new TextRange(ReproText.Document.ContentStart, ReproText.Document.ContentEnd);
			emailMsg.AppendLine(ReportViewModel.EditorVersion);
            // These markers separate the sections; they are replaced with Environment.NewLine
            // before the body is escaped.
            emailMsg.Append("%0D%0A");
            emailMsg.AppendLine(ReportViewModel.OSversion);
            emailMsg.AppendLine(ReportViewModel.CLRversion);
            emailMsg.Append("%0D%0A");
            emailMsg.AppendLine("Description");
            emailMsg.AppendLine(textRange.Text);
            emailMsg.Append("%0D%0A");
            emailMsg.AppendLine("Steps to Reproduce");
            emailMsg.AppendLine(textRange1.Text);
            emailMsg.Append("%0D%0A");

            // Build the Email to send to Support
            string emailMsg1 = emailMsg.ToString();
            string emailReceiver = "support@vendor.example";
            string emailSubject = "AutomationML Editor Problem";
            var startInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = $@"mailto:{emailReceiver}?subject={emailSubject}&body={Uri.EscapeDataString(emailMsg1.Replace("%0D%0A", Environment.NewLine))}"
            };
            Process.Start(startInfo);
        }
        catch (Exception ex)
        {
            // Failures, such as having no mail handler, are only logged and are not shown to the
            // user.
            LoggerService.GetTextLogger()?.WriteLog(LogLevel.Information, $"Error message: {ex.Message}, Stack: {ex.StackTrace} ");
        }
    }

    private void DialogPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ReportViewModel.Result))
        {
            this.Close();
        }
    }

    private void OpenLogFileFolderButton_Click(object sender, RoutedEventArgs e)
    {
        var startInfo = new ProcessStartInfo
        {
            UseShellExecute = true,
            FileName = AMLUtils.AutomationMLEditorLocalApplicationFolder
        };
        // With shell execution, the folder path opens in the Windows file browser.
        Process.Start(startInfo);
    }

    private void OpenDocFileFolderButton_Click(object sender, RoutedEventArgs e)
    {
        MainViewModel.Instance.OpenFileFolderCommand.Execute(null);
    }
}
