using System.Windows;
using System.Windows.Media;

namespace Aml.Editor.Xaml
{
    /// <summary>
    /// The status symbols that a library pane shows beside its header, their brushes, and the
    /// missing-files status that its tab item carries.
    /// </summary>
    public static class StatusHelper
    {
        /// <summary>
        /// True when a library model of the pane is missing.
        /// </summary>
        public static readonly DependencyProperty MissingFilesStatusProperty =
            DependencyProperty.RegisterAttached("MissingFilesStatus", typeof(bool), typeof(StatusHelper), new PropertyMetadata(false));

        /// <summary>
        /// A pencil: the library was changed since it was loaded.
        /// </summary>
        public static Geometry ModifiedGeometry { get; } = Frozen("M0,16 L0,12 10,2 14,6 4,16 Z M11,1 L13,-1 17,3 15,5 Z");

        /// <summary>
        /// A triangle with an exclamation mark: the library has errors.
        /// </summary>
        public static Geometry InvalidGeometry { get; } = Frozen("F0 M8,0 L16,16 0,16 Z M7,5 L9,5 9,11 7,11 Z M7,12 L9,12 9,14 7,14 Z");

        public static bool GetMissingFilesStatus(DependencyObject element)
        {
            return (bool)element.GetValue(MissingFilesStatusProperty);
        }

        public static void SetMissingFilesStatus(DependencyObject element, bool value)
        {
            element.SetValue(MissingFilesStatusProperty, value);
        }

        /// <summary>
        /// Red for errors, orange for changes, gray for any other symbol.
        /// </summary>
        public static Brush BrushOf(Geometry status)
        {
            if (status == InvalidGeometry)
            {
                return Brushes.Red;
            }

            return status == ModifiedGeometry ? Brushes.Orange : Brushes.Gray;
        }

        private static Geometry Frozen(string pathData)
        {
            var geometry = Geometry.Parse(pathData);
            geometry.Freeze();
            return geometry;
        }
    }
}
