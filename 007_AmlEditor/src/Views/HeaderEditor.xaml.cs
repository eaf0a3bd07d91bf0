/*
 * Opens a window for editing the header of a CAEX object, bound to a header editor view model for
 * the active hierarchy. The window is moved to the mouse position once it has loaded.
 */
using System.Windows;

using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.CAEX;

using MahApps.Metro.Controls;
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.EditorViewModels;
using System.Windows.Media;
using Aml.Editor.Views.Dialogs;

namespace Aml.Editor.Views;

/// <summary>
/// Interaction logic for HeaderEditor.xaml
/// </summary>
public partial class HeaderEditor : MetroWindow
{
    public HeaderEditor(CAEXBasicObject caexObject)
    {
        InitializeComponent();
        // The window title is copied from Name, which is the object's tag name followed by " -
        // Header".
        var viewModel = new CAEXHeaderEditorViewModel(MainViewModel.Instance, caexObject)
        {
            ActiveLibrary = MainViewModel.Instance.ActiveHierarchy,
            IsEnabled = true,
            Name = caexObject.TagName + " - Header",
        };
        this.DataContext = viewModel;
        this.Title = viewModel.Name;
        // Positioning waits for Loaded, because before that the window has no presentation source
        // and no actual size.
        this.Loaded += this.HeaderEditor_Loaded;
    }

    private void MoveBottomRightEdgeOfWindowToMousePosition()
    {
        var presentationSource = PresentationSource.FromVisual(this);
        // Without a composition target there is no device-to-DIP matrix, so the window keeps its
        // default position.
        if (presentationSource?.CompositionTarget != null)
        {
            Matrix m = presentationSource.CompositionTarget.TransformFromDevice;
            var mouse = PasteSpecialDialog.GetMousePosition();
            Left = mouse.X;
            Top = mouse.Y;
            // The screen check is given the window size plus 200 in each direction.
            ScreenOperations.IsWindowOnAnyScreen(this, ActualWidth + 200, ActualHeight + 200, true);
            Point p2 = new Point(Left, Top);
            // Left and Top are converted from device pixels to WPF units; at 150% scaling, a mouse
            // X of 300 becomes a Left of 200.
            p2 = m.Transform(p2);
            Left = p2.X;
            Top = p2.Y;
        }
    }

    private void HeaderEditor_Loaded(object sender, RoutedEventArgs e)
    {
        MoveBottomRightEdgeOfWindowToMousePosition();
    }
}
