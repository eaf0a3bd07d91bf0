/*
 * Supplies the nominal values list for an attribute row, read from a CAEXCustomTypeAttributeEditor
 * passed as the second bound value.
 */
using Aml.Editor.ViewModels.PropertyEditor;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Aml.Editor.Xaml
{
    public class NominalSourceConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            // Requires exactly two bound values: first a non-empty string, then the editor. Any
            // other shape returns null.
            if (values.Length != 2)
                return null;

            if (values[0] is string attName && !String.IsNullOrEmpty(attName) && values[1] is CAEXCustomTypeAttributeEditor caexEditor && caexEditor != null)
            {
                var nominalValue = caexEditor.GetNominalValues();
                // An empty list becomes null, the same as a missing list, so the target never
                // receives an empty collection.
                if (nominalValue == null || nominalValue.Count <= 0)
                    return null;

                return nominalValue;
            }

            return null;

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
