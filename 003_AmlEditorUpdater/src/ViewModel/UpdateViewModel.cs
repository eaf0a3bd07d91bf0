/*
 * View model behind the update dialogs. CheckUpdate uses the skipped version and reminder time in
 * UpdateSettings to decide whether to offer NewVersion, and a one-shot timer calls Refresh when a
 * postponed reminder falls due. UpdateCommand asks the host through Unload for the document to
 * reopen and downloads the installer from DownloadLink to the temp folder. It then writes the
 * embedded updater beside the installer, starts that updater elevated and reports the outcome
 * through Updated.
 */
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.PlugInManager.Web;
using Aml.Engine.Resources.Files;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using SynchronizationContext = System.Threading.SynchronizationContext;
using Timer = System.Timers.Timer;

namespace Aml.Editor.Updater.ViewModel
{
    public class UpdateViewModel : ViewModelBase
    {
        private RelayCommand<object>? _updateCommand;
        private string? _amlFile;
        private Timer? _remindLaterTimer;
        private string? _downloadFile;

        public string? DownloadLink { get; set; }
        
        public string? NewVersion { get; set; }

        public string? OldVersion => Assembly.GetEntryAssembly()?.GetName().Version?.ToString();

        /// <summary>
        /// Unload is called with both flags true and returns through its out parameter the path of
        /// the document to reopen; a false result cancels the update.
        /// </summary>
        public delegate bool UnloadAction<T1, T2, T3>(out T1 a, T2 b, T3 c);
        public UnloadAction<string?, bool, bool> Unload { get; set; }

        /// <summary>
        /// Returns false while the offered version is at or below a skipped one or cannot be
        /// parsed, and while a reminder time lies in the future. Example: with 2.1.0 skipped,
        /// NewVersion "2.1.0" gives false, while "2.2.0" clears the skip and moves on to the
        /// reminder check. An empty NewVersion bypasses the skip check entirely.
        /// </summary>
        public bool CheckUpdate()
        {
            // check if update skipped
            var skipVersion = UpdateSettings.SkippedVersion;
            if (skipVersion != null)
            {
                if (!string.IsNullOrEmpty(NewVersion))
                {
                    if (!SemanticVersion.TryParse(NewVersion, out var newSementicVersion))
                        return false;

                    if (newSementicVersion.Version <= skipVersion)
                        return false;

                    UpdateSettings.SkippedVersion = null;
                }
            }
            
            // check if update not until "remind after" expired
            var remindDate = UpdateSettings.RemindLater;
            if (remindDate != null)
            {
                // Once the reminder time has passed, the update is offered again. The stored time
                // stays until a download or the reminder dialog clears it.
                if (DateTime.Compare(DateTime.Now, (DateTime)remindDate) < 0)
                    return false;                
            }             

            return true;
        }

        internal static void AccessToLinkedDataNotPossible(string link)
        {
            System.Windows.MessageBox.Show($"Cannot access {link}. Please check your internet connection.",
                "QuaviFen editor", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }

        public ICommand UpdateCommand => _updateCommand ?? (_updateCommand = new RelayCommand<object>(Update, (o) => true));

        public event EventHandler<DialogResult>? Updated;

        public Action? Refresh { get; set; }

        public UpdateViewModel()
        {
            DateTime? remindDate = UpdateSettings.RemindLater;
            // Resumes a pending reminder after a restart. A reminder already in the past needs no
            // timer, because CheckUpdate lets the update through anyway.
            if (remindDate is not null && remindDate > DateTime.Now)
            {
                SetTimer((DateTime)remindDate);
            }
        }

        internal void StopTimer()
        {
            if (_remindLaterTimer != null)
            {
                _remindLaterTimer.Stop();
                _remindLaterTimer.Close();
                _remindLaterTimer = null;
            }
        }

        internal void SetTimer(DateTime remindLater)
        {
            // Callers stop any running timer first, because the field is overwritten without
            // stopping the old instance.
            TimeSpan intervalTimeSpan = remindLater - DateTime.Now;

            // invoking on UI thread
            SynchronizationContext? syncContext = SynchronizationContext.Current;

            // The timer needs a positive interval, so a due time already past becomes 1 ms and
            // fires at once. Example: a reminder one hour ahead gives 3,600,000 ms. AutoReset
            // false makes the timer fire only once.
            _remindLaterTimer = new Timer { Interval = Math.Max(1, intervalTimeSpan.TotalMilliseconds), AutoReset = false };

            // The synchronization context is captured at call time because Elapsed runs on a
            // thread-pool thread. Send runs Refresh synchronously on the captured thread; if that
            // thread is gone, the catch calls Refresh directly instead.
            _remindLaterTimer.Elapsed += (a, b) =>
            {
                // Clearing the field first means a later StopTimer finds no timer to stop.
                _remindLaterTimer = null;

                if (syncContext != null)
                {
                    try
                    {
                        syncContext.Send(_ => Refresh?.Invoke(), null);
                    }
                    catch (System.ComponentModel.InvalidAsynchronousStateException)
                    {
                        Refresh?.Invoke();
                    }
                }
                else
                {
                    Refresh?.Invoke();
                }
            };

            _remindLaterTimer.Start();
        }

        private async Task DownloadUpdateVersion()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            StopTimer();

            // clear record
            UpdateSettings.SkippedVersion = null;
            // Clearing both records means later checks offer updates normally, even if this
            // download fails.
            UpdateSettings.RemindLater = null;

            string? path = null;
            // A null Unload gives null here, not false, so the update goes on without asking the
            // host.
            if (Unload?.Invoke(out path, true, true) == false)
                return;

            if (!string.IsNullOrEmpty(path))
            {
                // The name "newfile.aml" is never passed on for reopening.
                if (path != "newfile.aml")
                {
                    _amlFile = path;
                }
            }

            // Path.GetFileName keeps only the last segment of the link, which becomes the
            // installer's file name in the temp folder.
            _downloadFile = Path.GetFileName(DownloadLink);

            await WebAccess.DownloadStream(DownloadLink, SaveVersion, () =>
            {
                AccessToLinkedDataNotPossible(DownloadLink);
            });           
        }

        /// <summary>
        /// Receives the downloaded stream and always ends by raising Updated. It reports Abort if
        /// starting the updater or any earlier step fails, and OK once the updater process has
        /// started.
        /// </summary>
        private void SaveVersion(Stream stream)
        {
            string path = Path.GetTempPath();
            try
            {
                if (string.IsNullOrEmpty(_downloadFile))
                    return;

                string msiFileName = Path.Combine(path, _downloadFile);

                using (FileStream fs = File.Create(msiFileName))
                {
                    stream.CopyTo(fs);
                }

                // GetTempPath ends with a separator, so this yields the temp folder itself
                // ("C:\Temp\" becomes "C:\Temp"), and the updater lands beside the installer.
                string? dirPath = Path.GetDirectoryName(path);
                if (dirPath is null)
                    throw new InvalidOperationException();

                string updateExe = Path.Combine(dirPath, "AMLEditorUpdater.exe");
                // Any updater file left from an earlier run at this path is overwritten.
                File.WriteAllBytes(updateExe, Properties.Resources.AMLEditorUpdater);

                // the updater reads the installer first and the document to reopen second.
                var arg = new System.Text.StringBuilder($"\"{msiFileName}\"");

                if (!string.IsNullOrEmpty(_amlFile))
                    arg.Append($" \"{_amlFile}\"");

                // The runas verb requires shell execution and asks Windows to start the updater
                // with administrator rights.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = updateExe,
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Arguments = arg.ToString(),
                    Verb = "runas"
                };

                // A Win32Exception means the process did not start, for example because the
                // elevation prompt was declined. This is reported as Abort without a message box.
                try
                {
                    Process.Start(startInfo);
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    Updated?.Invoke(this, DialogResult.Abort);
                    return;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, ex.GetType().ToString(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                Updated?.Invoke(this, DialogResult.Abort);
                return;
            }

            Updated?.Invoke(this, DialogResult.OK);
        }

        /// <summary>
        /// Runs DownloadUpdateVersion through the current thread's dispatcher. Because this method
        /// is async void, the command returns before the download finishes.
        /// </summary>
        private async void Update(object obj)
        {
            await Dispatcher.CurrentDispatcher.InvokeAsync(DownloadUpdateVersion);
        }
    }
}
