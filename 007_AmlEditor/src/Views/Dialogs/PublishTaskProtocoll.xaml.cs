/*
 * Task protocol window that passes its PublishTaskViewModel to the DialogWindow base class and
 * opens clicked hyperlinks with the shell's default handler for the URI.
 */
using Aml.Editor.ViewModels.Publication;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for PublishTaskProtocoll.xaml
    /// </summary>
    public partial class PublishTaskProtocoll : DialogWindow
    {
        public PublishTaskProtocoll(PublishTaskViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Without UseShellExecute, Process.Start would try to run the URI as an executable
            // file.
            Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = e.Uri.ToString() });
        }
    }
}
