/*
 * Captures the window's rendered content as a 300 DPI PNG, which is either saved to a file the
 * user picks or passed as a stream to a clipboard callback. In dark mode the window calls
 * AMLApp.SetColors(false) while it is open and SetColors(true) when it closes, so captures are
 * taken with those colors. CaptureImage writes into the shared _imageStream field, so each button
 * handler must assign that field before calling it. A completed capture makes closing report a
 * true DialogResult.
 */
using Aml.Toolkit.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using Microsoft.Win32;
using MahApps.Metro.Controls;
using Aml.Skins;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Threading;

namespace Aml.Editor.Views.Dialogs

{
    /// <summary>
    /// Interaction logic for RenderContainer.xaml
    /// </summary>
    public partial class RenderContainer : MetroWindow
    {
        #region fields


        private readonly Action<Stream> _captureClipboard;
        private readonly bool _resetColorsToDark;
        private readonly AMLNodeViewModel _selectedElement;

        private bool _captured;
        private string _filename;
        /// <summary>
        /// Target stream for CaptureImage; the button handlers assign it and then close or dispose
        /// it themselves.
        /// </summary>
        private Stream _imageStream;

        #endregion
        #region Constructors

        public RenderContainer(AMLNodeViewModel selectedElement, Action<Stream> captureClipboard)
        {
            InitializeComponent();
            
            SizeToContent = SizeToContent.WidthAndHeight;
            _selectedElement = selectedElement;
            _captureClipboard = captureClipboard;
            if (AMLApp.IsDarkMode)
            {
                _resetColorsToDark = true;
                AMLApp.SetColors(false);
            }
            // Stays disabled until a file path has been chosen, because it opens the last saved
            // file.
            ImageLoadBtn.IsEnabled = false;
        }
        #endregion
        #region UI Eventers

        private void CatureClipBtn_Click(object sender, RoutedEventArgs e)
        {
            _imageStream = new MemoryStream();

            try
            {
                CaptureImage();
                // The callback reads the image from the start of the stream that CaptureImage wrote.
                _imageStream.Position = 0;
                _captureClipboard?.Invoke(_imageStream);

            }
            finally
            {
                // The stream is disposed as soon as the callback returns, so the callback must
                // read or copy the image before it returns.
                _imageStream?.Dispose();
            }
           
        }

        private void ImageLoadBtn_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = _filename });
        }

        private void CatureFileBtn_Click(object sender, RoutedEventArgs e)
        {
            // The default file name is the selected element's name, or AMLCapture when no element
            // was given.
            var over = _selectedElement != null ? _selectedElement.Name : "AMLCapture";

            var dlg = new SaveFileDialog
            {
                FileName = over,
                DefaultExt = "png",
                Filter = "Png Image (.png)|*.png"
            };
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            _filename = dlg.FileName;

            ImageLoadBtn.IsEnabled = true;

            using (_imageStream = File.Create(dlg.FileName))
            {
                CaptureImage();
                _imageStream.Close();
            }
        }

        #endregion
        #region Properties

        public RenderTargetBitmap Capture { get; private set; }

        #endregion

        #region Overrides
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            DialogResult = _captured;
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            if (_resetColorsToDark)
            {
                AMLApp.SetColors(true);
            }
            base.OnClosed(e);
        }


        #endregion


        private void CaptureImage()
        { 
   
            // 3.125 is 300/96, which scales WPF's 96 units per inch to the 300 DPI bitmap; a
            // border 200 units wide gives 625 pixels.
            int width =  Convert.ToInt32(InnerBorder.ActualWidth*3.125);
            int height = Convert.ToInt32(InnerBorder.ActualHeight * 3.125);

            // A collapsed border would give a zero size, which RenderTargetBitmap rejects, so each
            // side is kept at least one pixel.
            width = width == 0 ? 1 : width;    
            height = height == 0 ? 1 : height;

            Capture = new RenderTargetBitmap(width, height, 300, 300, PixelFormats.Default);

            Capture.Render(cvWrapper);

            var graphLayout = AdornerLayer.GetAdornerLayer(RenderTree);
            if (graphLayout != null)
            {
                Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => graphLayout.UpdateLayout()));
            }

            // Encoding runs synchronously on the UI thread at Render priority, after the adorner
            // layout update invoked just before it.
            Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
            {
                var bitmap = Capture;
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                encoder.Save(_imageStream);
            }));


         _captured = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
          Close();
        }
    }
}
