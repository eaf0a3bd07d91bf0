/*
 * Turns a bound flag into a status sentence. Only a boxed true reads as modified; false, null and
 * any non-bool value read as unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Aml.Editor.Xaml
{
    /// <summary>
    /// Tells in words whether a library was modified.
    /// </summary>
    public class AMLLibraryModifiedModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? "The library has been modified." : "The library is unchanged.";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
