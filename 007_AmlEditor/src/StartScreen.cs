/*
 * Decides at startup whether to show a topmost splash window over the main window, then signals
 * through StartScreenClosed that the start phase is over. Show keeps the main window and runs the
 * decision at once, reading and writing the shared AMLConfig keys "ResetSettings",
 * "ApplicationVersion" and "ShowSplash". When the splash is shown, the main window is blurred and
 * grayed, and Screen_Closed restores it and stores the user's ShowAgain choice.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Aml.Editor
{
    public class StartScreen
    {
        public event EventHandler StartScreenClosed;
        /// <summary>
        /// Holds the main window's own background while a gray brush replaces it, so Screen_Closed
        /// can put it back.
        /// </summary>
        Brush current;
        private SplashScreen screen;
        MainWindow main;

        public void Show(MainWindow main)
        {
            this.main = main;
            // With a null window nothing runs, so StartScreenClosed is not raised either.
            if (main != null)
            {
                MainContentRendered(this, EventArgs.Empty);
            }
        }


        private void MainContentRendered(object sender, EventArgs e)
        {
            var resetValue = Aml.Editor.Util.AMLConfig.Instance.GetPropertyValue("ResetSettings") as string;
            var storedAppVersion = Aml.Editor.Util.AMLConfig.Instance.GetPropertyValue("ApplicationVersion") as string;

            Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;

            if (appVersion != null)
            {
                string version = appVersion.ToString(3);
                if (version != storedAppVersion)
                    Aml.Editor.Util.AMLConfig.Instance.SetPropertyValue("ShowSplash", true);


                Aml.Editor.Util.AMLConfig.Instance.SetPropertyValue("ApplicationVersion", version);
            }

            var showSplash = (bool)Aml.Editor.Util.AMLConfig.Instance.GetPropertyValue("ShowSplash");
            // A "ShowSplash" reset request sets the stored flag to true and clears the request, so
            // it is applied once.
            if (!string.IsNullOrEmpty(resetValue) && resetValue == "ShowSplash")
            {
                Aml.Editor.Util.AMLConfig.Instance.SetPropertyValue("ShowSplash", true);
                Aml.Editor.Util.AMLConfig.Instance.SetPropertyValue("ResetSettings", "");
            }

            if (!showSplash)
            {
                // No splash needed: listeners are told right away instead of after a window
                // closes.
                StartScreenClosed?.Invoke(this, EventArgs.Empty);
                return;
            }
            BlurEffect bur;
            this.screen = new SplashScreen
            {
                Topmost = true,
                ShowInTaskbar = false,
                Owner = main
            };
            this.screen.Closed += new EventHandler(Screen_Closed);
            bur = new BlurEffect();
            this.current = this.main.Background;
            bur.Radius = 4;
            this.main.Background = new SolidColorBrush(Colors.DarkGray);
            this.main.Effect = bur;
           
            // The flow continues in Screen_Closed when this window closes.
            this.screen.Show();
        }

        private void Screen_Closed(object sender, EventArgs e)
        {
            if (main != null)
            {
                this.main.Effect = null;
                this.main.Background = this.current;
                // Persists the user's ShowAgain choice so the next start reads it at the
                // ShowSplash check.
                Aml.Editor.Util.AMLConfig.Instance.SetPropertyValue("ShowSplash", this.screen.ShowAgain);
            }
            this.screen = null;

            StartScreenClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
