/*
 * Derives multi-line editing settings for a property grid row from the custom attribute editor
 * behind it. Only the first bound value is read. When that value is not a property item, or its
 * source object is not a CAEXCustomTypeAttributeEditor, it is passed back unchanged. The string
 * parameter selects what is returned: the bare flag, a minimum line count, a visibility or a
 * scroll bar visibility.
 */
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Editor.Views;
using Infragistics.Controls.Editors;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Aml.Editor.Xaml
{
    public class EditWithMultiLineConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object returnVal = values[0];

            # region prüfe source
            PropertyGridPropertyItem propItem = returnVal as PropertyGridPropertyItem;

            if (propItem == null)
                return returnVal;

            CAEXCustomTypeAttributeEditor caexEditor = PropertyEditor.SourceObject(propItem) as CAEXCustomTypeAttributeEditor;

            if (caexEditor == null)
                return returnVal;
            # endregion


            // Looked up by the row's property name; it drives the flag, the line count and the
            // scroll bar cases.
            bool isMultiline = caexEditor.PropertyWithName(propItem.PropertyName).MultiLineEditor;

            string parm = parameter as string;

            if (parm == null)
                return returnVal;
                      
            // Any parameter starting with a capital "A" returns the boolean flag itself; the check
            // is case-sensitive.
            if (parm.StartsWith("A"))
                return isMultiline;

            switch (parm)
            {
                case "MinLines":
                    // Multi-line rows get at least four lines, and all others get one.
                    return isMultiline ? 4 : 1;
                case "Visibility":
                    // Uses HasMultilines rather than MultiLineEditor: the element is collapsed
                    // when the property has multiple lines.
                    return caexEditor.PropertyWithName(propItem.PropertyName).HasMultilines ? Visibility.Collapsed : Visibility.Visible;
                default:
                    // Any other parameter text, including an empty string, yields Visible scroll
                    // bars for multi-line rows and Auto otherwise.
                    return isMultiline ? ScrollBarVisibility.Visible : ScrollBarVisibility.Auto;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
