/*
 * Window presenting an available update. On load it downloads the release notes as Markdown and
 * renders them. Its buttons either start the view model's update command, open the remind-later
 * dialog sharing the same view model, or record the offered version as skipped. Hyperlink and
 * image commands raised by the Markdown viewer are handled here too.
 */
using Aml.Editor.PlugInManager.Web;
using Aml.Editor.Updater.ViewModel;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Markdig;
using Markdig.Wpf;

namespace Aml.Editor.Updater.View
{
    public partial class UpdateView : MahApps.Metro.Controls.MetroWindow
    {
        public UpdateView(UpdateViewModel updateModel)
        {
            this.DataContext = updateModel;
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void ClickOnImage(object sender, ExecutedRoutedEventArgs e)
        {
            MessageBox.Show($"URL: {e.Parameter}");
        }

        private void LoadRelease(Stream obj)
        {
            // Dispatcher.Invoke runs the viewer update on the window's thread, whichever thread
            // calls LoadRelease. Any exception from reading or rendering is swallowed, leaving the
            // viewer as it was.
            try
            {
                Dispatcher.Invoke(() =>
                {
                    Viewer.Pipeline = new MarkdownPipelineBuilder().UseSupportedExtensions().Build();
                    using StreamReader reader = new StreamReader(obj);
                    Viewer.Markdown = reader.ReadToEnd();
                });
            }
            catch
            { }
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            string downloadLink = "https://releases.example/editor/main/Release/ReleaseNotes.md";

            // If the download fails, the error callback shows a connection message naming the
            // link; the window stays open either way.
            await WebAccess.DownloadStream(downloadLink, LoadRelease, () =>
            {
                UpdateViewModel.AccessToLinkedDataNotPossible(downloadLink);
            });
        }

        private void OpenHyperlink(object sender, ExecutedRoutedEventArgs e)
        {
            string? link = e.Parameter?.ToString();
            if (!string.IsNullOrEmpty(link))
            {
                // Shell execution lets the system open the link with its default handler.
                Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
            }
        }

        private void RemindBtn_Click(object sender, RoutedEventArgs e)
        {
            var remindDlg = new RemindLaterView
            {
                Owner = this, 
                DataContext = DataContext
            };
            remindDlg.ShowDialog();
            // The dialog clears RemindLater when the user declines a reminder, so the update
            // starts right away. Otherwise a reminder has been set and this window closes.
            if (UpdateSettings.RemindLater is null)
            {
                if (DataContext is UpdateViewModel model)
                {
                    model.UpdateCommand.Execute(null);
                }
            }
            else
            {
                Close();
            }
        }

        private void SkipBtn_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is not UpdateViewModel model)
                return;

            // The version is stored so CheckUpdate can compare later offers against it. An empty
            // NewVersion leaves any earlier skip in place but still stops the timer.
            if (!string.IsNullOrEmpty(model.NewVersion))
            {
                UpdateSettings.SkippedVersion = Version.Parse(model.NewVersion);
            }

            model.StopTimer();
            Close();
        }
    }
}
