using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Aml.Editor.Xaml
{
    /// <summary>
    /// Gives OutValue for true and InValue for false, written in the page, e.g.
    /// {TrueFalseStringResource OutValue='valid', InValue='invalid'}.
    /// </summary>
    public class TrueFalseStringResource : MarkupExtension, IValueConverter
    {
        public string OutValue { get; set; }

        public string InValue { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? OutValue : InValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as string == OutValue;
        }
    }
}
