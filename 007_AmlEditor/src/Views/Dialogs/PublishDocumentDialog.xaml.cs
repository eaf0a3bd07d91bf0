/*
 * Publishing dialog bound to a PublishingViewModel, which also receives this window as its View.
 * The window closes when the view model raises a change notification for IsClosed. Hyperlinks in
 * the layout open through the system's default handler.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Aml.Editor.ViewModels.Publication;
using MahApps.Metro.Controls;
using Infragistics.Windows.DataPresenter;

namespace Aml.Editor.Views.Dialogs;

/// <summary>
/// Interaction logic for PublishDocumentDialog.xaml
/// </summary>
public partial class PublishDocumentDialog : MetroWindow
{
    #region Constructors

    public PublishDocumentDialog(PublishingViewModel viewModel)
    {
        DataContext = viewModel;
        viewModel.View = this;

        PropertyChangedEventManager.AddHandler(viewModel, ViewModelPropertyChanged, nameof(viewModel.IsClosed));

        InitializeComponent();
    }

    private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PublishingViewModel.IsClosed))
        {
            Close();
        }
    }

    #endregion

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute lets a URL open in the default browser instead of being started as a
        // program.
        Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = e.Uri.ToString() });
    }
}
