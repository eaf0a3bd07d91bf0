using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Aml.Editor.Xaml
{
    /// <summary>
    /// Gives the modified symbol for a modified library, and no symbol otherwise.
    /// </summary>
    public class StatusToGeometryStreamConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? StatusHelper.ModifiedGeometry : Geometry.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
