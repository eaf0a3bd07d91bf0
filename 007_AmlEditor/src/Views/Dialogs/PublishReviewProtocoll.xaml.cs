/*
 * Review protocol window that hands its ConformanceReviewProtocollViewModel to the DialogWindow
 * base class and opens clicked hyperlinks with the shell's default handler.
 */
using Aml.Editor.ViewModels.Publication.Conformance;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for PublishReviewProtocoll.xaml
    /// </summary>
    public partial class PublishReviewProtocoll : DialogWindow
    {
        public PublishReviewProtocoll(ConformanceReviewProtocollViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the URI open in its registered application, such as a browser.
            Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = e.Uri.ToString() });
        }
    }
}
