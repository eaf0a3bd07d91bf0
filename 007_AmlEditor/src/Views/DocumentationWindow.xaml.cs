/*
 * Shows Markdown documentation inside the window, opening with the release notes once the window
 * has loaded. Every page load goes through Navigate, which reads a file below the application's
 * base folder into the viewer. While the window is open, the process working directory is switched
 * to the Documentation folder, and it is put back when the window closes. Links inside a page call
 * Navigate again, while the hyperlink command opens addresses through the Windows shell.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;

using MahApps.Metro.Controls;
using Markdig;
using Markdig.Wpf;

namespace Aml.Editor.Views;

/// <summary>
/// Interaction logic for DocumentationWindow.xaml
/// </summary>
public partial class DocumentationWindow : MetroWindow
{
    private string _initialDirectory;

    public DocumentationWindow()
    {
        InitializeComponent();
        // The pipeline is built and the first page is loaded in Loaded rather than in the
        // constructor, so Viewer exists and is ready by then.
        this.Loaded += this.OnLoaded;
    }

    private void ClickOnImage(object sender, ExecutedRoutedEventArgs e)
    {
        // Image clicks only show the image URL in a message box; nothing is opened.
        MessageBox.Show($"URL: {e.Parameter}", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// On load, we use a <see cref="MarkdownPipelineBuilder"/> with the supported extensions (e.g. tables).
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // The pipeline has to be assigned before Markdown, because it is used when the text is
        // rendered.
        Viewer.Pipeline = new MarkdownPipelineBuilder().UseSupportedExtensions().Build();
        Navigate("Documentation/ReleaseNotes.md");
    }

    /// <summary>
    /// Open an hyperlink in an external browser (default browser of Windows)
    /// </summary>
    private void OpenHyperlink(object sender, ExecutedRoutedEventArgs e)
    {
        // Null or empty parameters are ignored, so a link without a target starts no process.
        if (!string.IsNullOrEmpty(e?.Parameter?.ToString()))
        {
            ProcessStartInfo info = new ProcessStartInfo(e.Parameter.ToString())
            {
                UseShellExecute = true
            };
            Process.Start(info);
        }
    }

    private void Navigate(string document)
    {
        try
        {
            var baseFolder = AppContext.BaseDirectory;
            var docFolder = Path.Combine(baseFolder, "Documentation");
            var working = Directory.GetCurrentDirectory();
            // The working directory is changed before the text is loaded and stays changed for as
            // long as the window is open.
            Directory.SetCurrentDirectory(docFolder);
            Viewer.Markdown = File.ReadAllText(Path.Combine(baseFolder, document));
            // The saved directory is only null on the first successful navigation, so the
            // directory from before the window was opened is kept and only one Closed handler is
            // added.
            if (_initialDirectory == null)
            {
                _initialDirectory = working;
                this.Closed += (o, s) =>
                {
                     Directory.SetCurrentDirectory(_initialDirectory);
                };
            }
        }
        catch (Exception e)
        {
            // Missing files or folders are shown as an error message and the window stays open.
            MessageBox.Show(e.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Navigate to the document referenced by the clicked link
    /// </summary>
    private void Link_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        // Link targets are taken relative to the Documentation folder: a link "Setup.md" loads
        // BaseDirectory/Documentation/Setup.md.
        Navigate(Path.Combine("Documentation", e.Uri.OriginalString));
    }
}
