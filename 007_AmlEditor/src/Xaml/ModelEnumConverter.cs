/*
 * Converts a model type name into its category description for display, and parses text back into
 * a ModelTypeEnum.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.Configuration;

namespace Aml.Editor.Xaml
{
    public class ModelEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string input yields null.
            if (value is not string strVal)
                return null;

            return StartPageViewModel.CategoryDescription(strVal);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not string strVal)
                return value;

            // The TryParse result is ignored: text that does not parse leaves the default
            // ModelTypeEnum value, and that value is returned.
            Enum.TryParse(strVal, out ModelTypeEnum result);
            return result;
        }
    }
}
