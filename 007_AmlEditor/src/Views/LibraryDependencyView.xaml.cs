using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using Infragistics.Controls.Maps;
using Infragistics.Controls.Editors;

using Aml.Editor.ViewModels.PropertyEditor;
using System.IO;
using System.Windows.Media;
using System.Linq;
using System;
using System.Windows.Threading;

namespace Aml.Editor.Views;

/// <summary>
/// Interaction logic for LibraryDependencyView.xaml
/// </summary>
public partial class LibraryDependencyView : UserControl
{
    /// <summary>
    /// Set once the graph control has loaded; the button and filter handlers do nothing while it is
    /// null.
    /// </summary>
    private NetworkNodeRelocation _networkNodeRelocation;
    private void xnn_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is XamNetworkNode node)
        {
            _networkNodeRelocation = new NetworkNodeRelocation(node);
            if (node.Nodes.Any())
            {
                // This strange construct is required. The problem probably is that when we initialize the NetworkNode,
                // all nodes (NetworkNodeNode) are still in the initial position 0/0. And as the Loaded events is fired too fast
                // the ScaleToFit method will not create the right scaling and translation.
                // This behavior will be corrected with the workaround of the dispatcher/BeginInvoke
                node.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            node.ScaleToFit();
                        }));
            }
        }
    }

    public LibraryDependencyView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Renders at 300 dpi, so the pixel size is the WPF size times 300/96 = 3.125; e.g. 400 units
    /// become 1250 pixels.
    /// </summary>
    private void btnPrint_Click(object sender, RoutedEventArgs e)
    {
        var networkNodeControl = xnn;
        // Take a screenshot of the network node control and copy it to the clipboard.
        int width = Convert.ToInt32(networkNodeControl.ActualWidth * 3.125);
        int height = Convert.ToInt32(networkNodeControl.ActualHeight * 3.125);
        // RenderTargetBitmap rejects zero sizes, so a control that has not been laid out still
        // gets a 1×1 image.
        width = width == 0 ? 1 : width;
        height = height == 0 ? 1 : height;

        var bitmap = new RenderTargetBitmap(width, height, 300, 300, PixelFormats.Default);
        bitmap.Render(networkNodeControl);

        using (var stream = new MemoryStream())
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(stream);
            // Re-encoding through System.Drawing puts the image on a white background, since
            // transparent areas would otherwise come out dark in other applications.
            System.Drawing.Image img = System.Drawing.Image.FromStream(stream);
            var bitmap1 = new System.Drawing.Bitmap(img.Width, img.Height);
            // Keeps the 300 dpi resolution on the copy so it pastes at the right physical size.
            bitmap1.SetResolution(img.HorizontalResolution, img.VerticalResolution);
            using (var graphics = System.Drawing.Graphics.FromImage(bitmap1))
            {
                graphics.Clear(System.Drawing.Color.White);
                graphics.DrawImage(img, 0, 0);
            }
            System.Windows.Forms.Clipboard.SetImage(bitmap1);
            MessageBox.Show("Copied to clipboard", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    private void RearrangeNodeBtn_Click(object sender, RoutedEventArgs e)
    {
        _networkNodeRelocation?.Rearrange();
    }

    private void multiChbCombo_SelectionChanged(object sender, Infragistics.Controls.Editors.SelectionChangedEventArgs e)
    {
        _networkNodeRelocation?.FilterRelations();
    }

    private void multiChbCombo_DropDownClosed(object sender, EventArgs e)
    {
        _networkNodeRelocation?.FilterRelations();
    }
}
