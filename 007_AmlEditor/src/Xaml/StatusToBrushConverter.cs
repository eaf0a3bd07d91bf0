/*
 * Passes a bound Geometry to StatusHelper.BrushOf to get the brush; a value that is not a Geometry
 * reaches BrushOf as null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Aml.Editor.Xaml
{
    /// <summary>
    /// Gives the brush of a status symbol.
    /// </summary>
    public class StatusToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return StatusHelper.BrushOf(value as Geometry);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
