using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace Aml.Editor.Xaml
{
    /// <summary>
    /// Gives the image resource with the key written in the page, e.g.
    /// {FileExtensionToIconResource libraryFile}; while the application holds no such image, a
    /// blank file symbol stands in.
    /// </summary>
    public class FileExtensionToIconResource : MarkupExtension
    {
        private static readonly ImageSource BlankFileIcon = CreateBlankFileIcon();

        public FileExtensionToIconResource(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Application.Current?.TryFindResource(Key) as ImageSource ?? BlankFileIcon;
        }

        private static ImageSource CreateBlankFileIcon()
        {
            var drawing = new GeometryDrawing(Brushes.White, new Pen(Brushes.Gray, 1), Geometry.Parse("M2,0 L10,0 14,4 14,16 2,16 Z"));
            var image = new DrawingImage(drawing);
            image.Freeze();
            return image;
        }
    }
}
