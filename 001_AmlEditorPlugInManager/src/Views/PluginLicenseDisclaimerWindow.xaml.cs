/*
 * Window that shows a plugin's license disclaimer bound to a PluginLicenseViewModel. It closes
 * when the view model raises IsClosed and opens clicked hyperlinks with the system's default
 * handler.
 */
using Aml.Editor.PlugInManager.ViewModels;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace Aml.Editor.PlugInManager.Views
{
    public partial class PluginLicenseDisclaimerWindow : Window
    {
        public PluginLicenseDisclaimerWindow(PluginLicenseViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
            PropertyChangedEventManager.AddHandler(viewModel, ViewModelPropertyChanged, "IsClosed");
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Shell execution lets the operating system choose the program. Trailing slashes are
            // trimmed from the address before it is started.
            var psi = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = e.Uri.ToString().TrimEnd('/'),
            };
            Process.Start(psi);
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the IsClosed notification closes the window; the handler is filtered to that
            // name.
            if(e.PropertyName== "IsClosed")
            {
                Close();
            }
        }
    }
}
