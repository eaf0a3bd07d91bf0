using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Aml.Editor.Xaml
{
    /// <summary>
    /// Makes the title of a library preview from the path of the library, whether it is external
    /// and whether it was modified, e.g. "Library Preview: C:\Libs\Roles.aml (external) *".
    /// </summary>
    public class LibraryPreviewTitleConvertor : MarkupExtension, IMultiValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var title = $"Library Preview: {values[0] as string}";
            if (values[1] is true)
            {
                title += " (external)";
            }

            return values[2] is true ? title + " *" : title;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
