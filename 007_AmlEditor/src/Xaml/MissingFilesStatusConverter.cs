/*
 * Serves both as a markup extension, returning itself so XAML can use it inline, and as a
 * multi-value converter. It gives true when any bound value is null or
 * DependencyProperty.UnsetValue, which WPF passes for a binding that did not resolve.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Aml.Editor.Xaml
{
    /// <summary>
    /// Gives true when one of the library models bound is missing.
    /// </summary>
    public class MissingFilesStatusConverter : MarkupExtension, IMultiValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // With no bound values, Any gives false.
            return values.Any(v => v == null || v == DependencyProperty.UnsetValue);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
