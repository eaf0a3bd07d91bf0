using System;
using System.Globalization;
using System.Windows.Data;

namespace Aml.Editor.Xaml
{
    /// <summary>
    /// Gives the member of the target enum that is named by TrueValue or FalseValue.
    /// </summary>
    public class BooleanToEnumConverter : IValueConverter
    {
        public string TrueValue { get; set; }

        public string FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Enum.Parse(targetType, value is true ? TrueValue : FalseValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString() == TrueValue;
        }
    }
}
