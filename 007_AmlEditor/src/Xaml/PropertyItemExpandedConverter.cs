/*
 * Passes a bool through unchanged in both binding directions while copying it into the IsExpanded
 * flag of the property-grid item given as the converter parameter.
 */
using Infragistics.Controls.Editors;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Aml.Editor.Xaml
{
    public class PropertyItemExpandedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-bool input, including null, yields false and leaves the item untouched.
            if (!(value is bool))
                return false;

            var isExpaned = (bool)value;

            var propertyItem = parameter as PropertyGridPropertyItem;
            if (propertyItem != null)
                propertyItem.IsExpanded = isExpaned;

            return isExpaned;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var propertyItem = parameter as PropertyGridPropertyItem;
            if (propertyItem != null && value != null)
                propertyItem.IsExpanded = (bool)value;

            return value;
        }
    }
}
