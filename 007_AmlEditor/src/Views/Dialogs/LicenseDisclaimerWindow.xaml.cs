/*
 * Window that shows disclaimer text read from a file next to the application and returns focus to
 * the main window when it closes.
 */
using System;
using System.IO;
using System.Windows;
using MahApps.Metro.Controls;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for LicenseDisclaimerWindow.xaml
    /// </summary>
    public partial class LicenseDisclaimerWindow : MetroWindow
    {
        /// <summary>
        /// Resolved against AppContext.BaseDirectory, not the current working directory.
        /// </summary>
        private const string LicenseFileName = "AutomationML-Editor-Disclaimer.txt";

        public LicenseDisclaimerWindow()
        {
            InitializeComponent();
            SetTextBoxText();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            // return Main Window
            Application.Current.MainWindow?.Focus();

        }

        private void SetTextBoxText()
        {
            string filePath = Path.Combine(AppContext.BaseDirectory, LicenseFileName);
            // A missing file is not treated as an error; the text box simply stays empty.
            if (!File.Exists(filePath))
            {
                return;
            }

            string licenseText = File.ReadAllText(filePath);
            // The whole file is added as a single inline run.
            licenseTextBox.Inlines.Add(licenseText);
        }
    }
}
