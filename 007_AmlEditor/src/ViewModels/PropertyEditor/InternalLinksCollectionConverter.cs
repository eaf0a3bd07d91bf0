/*
 * Converts a CAEXInternalLinksSequenceEditor to its CAEX object's name for display; any other
 * value yields null.
 */
using Infragistics.Controls.Editors;
using System.ComponentModel;
using Aml.Engine.AmlObjects;

namespace Aml.Editor.ViewModels.PropertyEditor;

public class InternalLinksCollectionConverter : TypeConverter
{
    public override object? ConvertTo(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, object? value, Type? destinationType)
    {
        return (value as CAEXInternalLinksSequenceEditor)?.CaexObject?.Name;
    }
}
