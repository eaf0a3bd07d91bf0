/*
 * Shows a startup window that closes itself after five seconds unless the terms of use still need
 * accepting, in which case it stays open until the user accepts or declines. Accepting stores the
 * flag in the application settings, so later starts do not require it again. Declining shuts down
 * the whole application. The timer fires on a thread-pool thread, so its callback marshals back to
 * the window's dispatcher before touching the window.
 */
using Aml.Editor.Properties;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace Aml.Editor
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        /// <summary>
        /// True while the saved settings say the terms have not been accepted; the timer callback
        /// reads it to decide whether the window may close.
        /// </summary>
        public bool AcceptRequired { get ; set ; }

        private System.Threading.Timer closeTimer;

        public bool ShowAgain { get; set; } = true;

        public SplashScreen()
        {
        DataContext = this;
            AcceptRequired = !Settings.Default.TermsOfUseAccepted;

            InitializeComponent();

             // One-shot timer: due after 5000 ms, and a period of -1 disables repeating, so the
             // callback runs at most once.
             closeTimer = new System.Threading.Timer(TimerCallback, null, 5000, -1); 


        }

        private void TimerCallback(object state)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (!AcceptRequired)
                    Close();
            }));
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var psi = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = e.Uri.ToString(),
            };

            Process.Start(psi);
        }

        private async void AcceptBtn_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.TermsOfUseAccepted = true;
            // Saved before closing so the accepted state survives a restart.
            Settings.Default.Save();
            AcceptRequired = false;
            this.Close();
        }

        private void DeclioneBtn_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
