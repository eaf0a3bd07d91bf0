/*
 * Dialog for choosing how pasted objects are handled, bound to a PasteDialogViewModel whose rows
 * are PasteObjectViewModel items with Add and Copy flags. Activating a cell in the Add or Copy
 * column flips that flag on the row. Once loaded, the window moves to the mouse pointer. It closes
 * itself when the view model reports IsClosed, then returns focus to the main window.
 */
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using MahApps.Metro.Controls;
using System;
using Aml.Skins;
using Aml.Editor.ViewModels.CAEXEditors;
using System.ComponentModel;

namespace Aml.Editor.Views.Dialogs;

/// <summary>
/// Interaction logic for PasteSpecialDialog.xaml
/// </summary>
public partial class PasteSpecialDialog : MetroWindow
{
    #region Constructors

    public static Point GetMousePosition()
    {
        var point = System.Windows.Forms.Control.MousePosition;
        return new Point(point.X, point.Y);
    }

    /// <summary>
    /// Update Cell values when mouse click
    /// </summary>
    private void XamDataGrid_CellActivated(object sender, CellActivatedEventArgs e)
    {
        // Columns are matched by field name, so renaming the "Add" or "Copy" fields in the XAML
        // stops the toggling without any error.
        if (e.Cell.Field.Name == "Add") {
            if (e.Cell.Record.DataItem is PasteObjectViewModel viewModel) {
                viewModel.Add =!viewModel.Add;
            }
        }

        if (e.Cell.Field.Name == "Copy") {
            if (e.Cell.Record.DataItem is PasteObjectViewModel viewModel) {
                viewModel.Copy =!viewModel.Copy;
            }
        }
    }

    public PasteSpecialDialog()
    {
        InitializeComponent();
    }

    public PasteSpecialDialog(PasteDialogViewModel viewModel)
    {
        DataContext = viewModel;

        // A weak subscription, so the view model does not keep this window alive; only IsClosed
        // changes reach the handler.
        PropertyChangedEventManager.AddHandler(viewModel, DialogPropertyChanged, nameof(viewModel.IsClosed));

        InitializeComponent();
        Loaded += PasteSpecialDialog_Loaded;
    }

    private void DialogPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (((DialogViewModel)sender).IsClosed) {
            Close();
        }
    }

    void MoveBottomRightEdgeOfWindowToMousePosition()
    {
        var visual = PresentationSource.FromVisual(this);
        if (visual?.CompositionTarget != null) {
            var transformToDevice = visual.CompositionTarget.TransformFromDevice;
            var mouse = GetMousePosition();
            // Converts physical screen pixels to device-independent units so Left and Top line up
            // on scaled displays; at 150% scaling, pixel 300 becomes 200.
            mouse = transformToDevice.Transform(mouse);
            Left = mouse.X;
            Top = mouse.Y;
        }

        ScreenOperations.IsWindowOnAnyScreen(this, ActualWidth * 2, ActualHeight * 2, true);
    }

    private void PasteSpecialDialog_Loaded(object sender, RoutedEventArgs e)
    {
        MoveBottomRightEdgeOfWindowToMousePosition();
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        (Application.Current.MainWindow)?.Focus();
    }

    #endregion

}
