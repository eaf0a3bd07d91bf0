/*
 * Licensing dialog whose link handlers load a license from a local file or from the license server
 * over WebDAV, open the license folder, or start a trial request mail. The server path lists the
 * folder for a given year, downloads the first .lic file it finds and passes its stream to the
 * licensing utility. Each load path writes its outcome or error text into the view model's
 * Information and then calls Update, so the dialog reflects the new license state.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Win32;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Editor.Properties;
using Aml.Editor.Util;
using System;
using System.Threading.Tasks;
using WebDav;
using Settings = Aml.Editor.Properties.Settings;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for Licensing.xaml
    /// </summary>
    public partial class Licensing : DialogWindow
    {
        /// <summary>
        /// This asynchronous method attempts to connect to the AMLEditor license server using WebDAV.
        /// </summary>
        private async Task<(bool success, string errors)> LoadAMLLicenseFile(LoginBoxViewModel loginViewModel, int year)
        {
            // The server folder is the configured AmlLicense setting followed by the year, so
            // setting X and year N give X/N.
            var amlLicense = Settings.Default.AmlLicense;
            string licFilePath = null;
            var path = $"{amlLicense}/{year}";

            string out_errors = null;
            // Read before the import, so a true value means a license was already valid and the
            // message below reports a renewal.
            var isValid = Util.Licensing.LicenseIsValid;
            try
            {
                WebDavClientParams param = new WebDavClientParams
                {
                    BaseAddress = new Uri("https://license-server.example"),
                    Credentials = new NetworkCredential(loginViewModel.UserName, loginViewModel.Password),
                };

                var client1 = new WebDavClient(param);

                var response = await client1.Propfind(path);

                if (response.IsSuccessful)
                {
                    foreach (var item in response.Resources)
                    {
                        // The first non-folder entry whose URI ends in .lic is taken, and any
                        // later ones are ignored.
                        if (!item.IsCollection && item.Uri.EndsWith(".lic"))
                        {
                            licFilePath = item.Uri;
                            break;
                        }
                    }
                }

                if (string.IsNullOrEmpty(licFilePath))
                {
                    // Reached when the listing failed or held no .lic file; the server's response
                    // description becomes the error text.
                    return (false, response.Description);
                }

                var response2 = await client1.GetRawFile(licFilePath);

                if (response2.IsSuccessful)
                {
                    if (response2.Stream.CanSeek)
                    {
                        // Rewinds the stream so the loader reads from the start; a stream that
                        // cannot seek is passed on as it is.
                        response2.Stream.Seek(0, SeekOrigin.Begin);
                    }

                    bool isImported = Util.Licensing.LoadExistingLicenseFile(response2.Stream, "AmlEditorAutomationML.lic", out out_errors);

                    if (!isImported)
                    {
                        return (false, out_errors);
                    }

                    if (isValid)
                    {
                        ((LicensingViewModel)DataContext).Information = "You have successfully renewed your license. " + Util.Licensing.Information;
                    }
                    else
                    {
                        ((LicensingViewModel)DataContext).Information = Util.Licensing.Information;
                    }


                    return (true, out_errors);
                }

                ((LicensingViewModel)DataContext).Information = response2.Description;
                // A failed download reports only through Information; out_errors is still null at
                // this point.
                return (false, out_errors);

            }
            catch (Exception ex)
            {
                ((LicensingViewModel)DataContext).Information = ex.Message;
                // Any exception ends the attempt as a failure, and its message is shown in
                // Information.
                return (false, out_errors);
            }
        }

        /// <summary>
        /// Declared async void because it is a navigation event handler; LoadAMLLicenseFile catches
        /// its own exceptions.
        /// </summary>
        private async void LoadMemberLicense(object sender, RequestNavigateEventArgs e)
        {
            LoginBoxViewModel loginViewModel = new LoginBoxViewModel()
            {
                Title = "AutomationML Cloud",
            };

            var loginBox = new WPFLogInBox(loginViewModel)
            {
                Owner = this
            };

            loginBox.ShowDialog();

            // An empty user name or password ends the handler without contacting the server or
            // touching the view model.
            if (string.IsNullOrEmpty(loginViewModel.UserName) || string.IsNullOrEmpty(loginViewModel.Password))
            {
                return;
            }

            // The password is saved before the server is contacted, so it is kept even if no
            // license is found.
            if (loginViewModel.PWDSave)
            {
                loginViewModel.SavePassword();
            }

            var currentYear = DateTime.Now.Year;

            // Tries the current year's folder first and falls back to the previous year's (year N,
            // then N-1); only the errors from the second failure are shown.
            var result = await LoadAMLLicenseFile(loginViewModel, currentYear);

            if (!result.success)
            {
                result = await LoadAMLLicenseFile(loginViewModel, currentYear - 1);
                if (!result.success)
                {
                    ((LicensingViewModel)DataContext).Information = "No valid license found. " + result.errors;
                }
            }
            ((LicensingViewModel)DataContext).Update();
        }

        private void OpenLicenseFolder(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the shell open the folder path in the file explorer, which
            // starting the path as a process directly cannot do.
            var psi = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = AMLUtils.UserLicenseFolder,
            };

            Process.Start(psi);
        }

        private void LoadLicenseFile(object sender, RequestNavigateEventArgs e)
        {

            // Configure open file dialog box  
            var fileDlg = new OpenFileDialog
            {
                Filter = "License File (*.lic)|*.lic",
                Title = "Select AutomationML Editor License file",
                DefaultExt = "lic"
            };

            // Show open file dialog box  
            fileDlg.ShowDialog();

            // Process open file dialog box results  
            if (string.IsNullOrEmpty(fileDlg.FileName))
            {
                // An empty file name is treated as the dialog being closed without a choice.
                return;
            }

            // On failure the loader's errors are shown; on success the utility's license
            // information is shown.
            var canLoad = Util.Licensing.LoadExistingLicenseFile(fileDlg.FileName, out var errors);

            if (!canLoad)
            {
                ((LicensingViewModel)DataContext).Information = errors;
            }
            else
            {
                ((LicensingViewModel)DataContext).Information = Util.Licensing.Information;
            }

            ((LicensingViewModel)DataContext).Update();

        }

        private void RequestTrial(object sender, RequestNavigateEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Formulate your request, we will get back to you.");

            var psi = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = $"mailto:{"licensing@editor-vendor.example"}?subject={"Request for AutomationML Editor License"}&body={Uri.EscapeDataString(sb.ToString())}",
            };

            // The body is URL-escaped so that its trailing line break survives in the mailto link.
            Process.Start(psi);

        }

        public Licensing(LicensingViewModel viewModel) : base(viewModel)
        {
            this.InitializeComponent();
        }
    }
}
