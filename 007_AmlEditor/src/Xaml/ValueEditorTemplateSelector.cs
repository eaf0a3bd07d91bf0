/*
 * Picks the editor template for a property-grid row holding an attribute value, mainly by the
 * value's XML schema type. Read-only rows get the read-only template, and Description gets a
 * multi-line editor without options. For the value-like names, the XML type code comes from the
 * row's source object: an ordinal constraint editor, a custom-type attribute editor (which may
 * instead divert to a nominal-value selection or a plain string editor for MIME types), or a CAEX
 * value held directly in the row. That type code is then mapped onto a type-specific template, and
 * unmatched cases fall back to the context's edit template or the base selector.
 */
using Aml.Editor.Util;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Infragistics.Controls.Editors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Schema;

namespace Aml.Editor.Xaml
{
    public class ValueEditorTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The templates are set from XAML; one left unset makes the selector return null for its
        /// case.
        /// </summary>
        public DataTemplate NominalScaledTypeSelectionTemplate { get; set; }
        public DataTemplate YearTemplate { get; set; }
        public DataTemplate MonthTemplate { get; set; }
        public DataTemplate DayTemplate { get; set; }
        public DataTemplate DateTimeTemplate { get; set; }
        public DataTemplate DateTemplate { get; set; }
        public DataTemplate TimeTemplate { get; set; }
        public DataTemplate YearMonthTemplate { get; set; }
        public DataTemplate DayMonthTemplate { get; set; }
        public DataTemplate PosIntTemplate { get; set; }
        public DataTemplate NegIntTemplate { get; set; }
        public DataTemplate IntegerTemplate { get; set; }
        public DataTemplate NonPosIntTemplate { get; set; }
        public DataTemplate NonNegIntTemplate { get; set; }
        public DataTemplate DecimalTemplate { get; set; }
        public DataTemplate ReadOnlyTemplate { get; set; }
        public DataTemplate NameTemplate { get; set; }
        public DataTemplate NCNameTemplate { get; set; }
        public DataTemplate NMTokenTemplate { get; set; }
        public DataTemplate TokenTemplate { get; set; }
        public DataTemplate QNameTemplate { get; set; }
        public DataTemplate LanguageTemplate { get; set; }
        public DataTemplate StringTemplate { get; set; }
        public DataTemplate BinaryTemplate { get; set; }
        public DataTemplate MultiLineStringTemplate { get; set; }
        public DataTemplate MultiLineStringTemplateWithoutOption { get; set; }
        public DataTemplate IntTemplate { get; set; }
        public DataTemplate UIntTemplate { get; set; }
        public DataTemplate DoubleTemplate { get; set; }
        public DataTemplate UByteTemplate { get; set; }
        public DataTemplate FloatTemplate { get; set; }
        public DataTemplate ByteTemplate { get; set; }
        public DataTemplate ULongTemplate { get; set; }
        public DataTemplate LongTemplate { get; set; }
        public DataTemplate UShortTemplate { get; set; }
        public DataTemplate ShortTemplate { get; set; }
        public DataTemplate TimeSpanTemplate { get; set; }
        public DataTemplate UriTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            PropertyGridPropertyItem propertyItem;
            // Set when the row's value is a CAEX value editor; for such rows strings get the
            // single-line editor and unknown types fall back to a string editor instead of the
            // context template.
            var requiredValueEditor = false;
            
            // Abfragen wird item vom Typ dem PropertyGridTemplateSelectorContext ist
            var context = item as PropertyGridTemplateSelectorContext;
            // A bare property item has no context, so every later fallback to context.EditTemplate
            // is skipped for it.
            if (context == null)
            {
                context = null;
                // kommt ein PropertyGridPropertyItem
                var notContext = item as PropertyGridPropertyItem;
                if (notContext != null)
                {
                    // PrpertyItem wird weiterverarbeitet
                    propertyItem = notContext;
                }
                else
                    return base.SelectTemplate(item, container);
            }
            else
                propertyItem = context.PropertyItem;

            // Read-only rows return before the name is examined, so even a read-only Description
            // row gets this template.
            if (propertyItem.IsReadOnly)
            {
                return this.ReadOnlyTemplate;
            }

            // A row whose value is a CAEX value editor is treated as "RequiredValue" whatever its
            // own name, so it always enters the type-based branch below.
            string name = propertyItem.Value is CAEXCaexValueEditor ? "RequiredValue" : propertyItem.PropertyName;

            // prüfen welches Eigenschaftsfeld ausgewählt wurde
            switch (name)
            {
                // Beschreibungstext soll im mehrzeiligen Editor dargestellt und nicht wieder auf den Default Wert gesetzt werden
                case "Description":
                    return this.MultiLineStringTemplateWithoutOption;
                // Attributwerte haben mehrere properties, welche jeweils einen template Namen besitzen
                case "RequiredValue":
                case "RequiredMinValue":
                case "RequiredMaxValue":
                case "Value":
                case "DefaultValue":
                    XmlTypeCode xmlTypeCode = XmlTypeCode.None;
                    {
                        // Each branch below tests the runtime type of this object and casts it
                        // explicitly before use.
                        dynamic item_refs = Views.PropertyEditor.SourceObject(propertyItem);

                        // The three branches are exclusive, and only the last one sets
                        // requiredValueEditor.
                        if (item_refs is CAEXOrdinalConstraintEditor)
                        {
                            var typeValues = (CAEXOrdinalConstraintEditor)item_refs;

                        // The ordinal constraint is asked for the value named by the row, such as
                        // RequiredMinValue, and that value's type code is used.
                        xmlTypeCode = typeValues.OrdinalConstraint.GetCaexValue(propertyItem.PropertyName).TypeCodeOfAttribute;
                        }
                        else if (item_refs is CAEXCustomTypeAttributeEditor)
                        {
                            var typeValue = (CAEXCustomTypeAttributeEditor)item_refs;
                            xmlTypeCode = typeValue.TypeCode;

                            // With attribute verification switched on, any nominal values restrict
                            // input to a selection, and this takes precedence over the type code.
                            if (AMLConfig.IsAttributeVerification && typeValue.NominalValues.Count > 0)
                            {
                            return NominalScaledTypeSelectionTemplate;
                            }

                            var attributeType = typeValue.CAEXObject as AttributeType;
                            // MIME attribute types are edited as plain strings whatever their type
                            // code.
                            if (attributeType != null && AutomationMLBaseAttributeTypeLib.IsMIMEType(attributeType))
                            {
                                return StringTemplate;
                            }
                        }
                        else
                        {
                            // Other source objects yield a type code only when the row's value is
                            // itself a CAEX value editor; otherwise the code stays None and ends
                            // in the default case.
                            var typeValue = propertyItem.Value as CAEXCaexValueEditor;
                            if (typeValue != null)
                            {
                                requiredValueEditor = true;
                                xmlTypeCode = typeValue.TypeCode;
                            }
                        }
                    }
                    // Example: a custom-type attribute with type code Integer, no nominal values
                    // and no MIME type returns IntegerTemplate, while Base64Binary returns
                    // BinaryTemplate.
                    switch (xmlTypeCode)
                    {
                        case XmlTypeCode.String:
                        case XmlTypeCode.NormalizedString:
                            // Strings use the multi-line editor except for CAEX value rows, which
                            // get the single-line one.
                            if (!requiredValueEditor)
                                return MultiLineStringTemplate;
                            else
                                return StringTemplate;

                        case XmlTypeCode.DateTime:
                            return DateTimeTemplate;
                        case XmlTypeCode.Date:
                            return DateTemplate;
                        case XmlTypeCode.Time:
                            return TimeTemplate;
                        case XmlTypeCode.GMonth:
                            return MonthTemplate;
                        case XmlTypeCode.GYear:
                            return YearTemplate;
                        case XmlTypeCode.GDay:
                            return DayTemplate;
                        case XmlTypeCode.GYearMonth:
                            return YearMonthTemplate;
                        case XmlTypeCode.GMonthDay:
                            return DayMonthTemplate;
                        case XmlTypeCode.NonNegativeInteger:
                            return NonNegIntTemplate;
                        case XmlTypeCode.NonPositiveInteger:
                            return NonPosIntTemplate;
                        case XmlTypeCode.Duration:
                            return TimeSpanTemplate;
                        case XmlTypeCode.PositiveInteger:
                            return PosIntTemplate;
                        case XmlTypeCode.NegativeInteger:
                            return NegIntTemplate;
                        case XmlTypeCode.Decimal:
                            return DecimalTemplate;
                        case XmlTypeCode.Integer:
                            return IntegerTemplate;
                        case XmlTypeCode.Language:
                            return LanguageTemplate;
                        case XmlTypeCode.Name:
                            return NameTemplate;
                        case XmlTypeCode.QName:
                            return QNameTemplate;
                        case XmlTypeCode.NCName:
                            return NCNameTemplate;
                        case XmlTypeCode.Token:
                            return TokenTemplate;
                        case XmlTypeCode.NmToken:
                            return NMTokenTemplate;
                        case XmlTypeCode.AnyUri:
                            return UriTemplate;

                        // The fixed-size integer and floating types each have their own template,
                        // separate from the unbounded XML Integer and Decimal ones above.
                        case XmlTypeCode.Int:
                            return IntTemplate;
                        case XmlTypeCode.UnsignedInt:
                            return UIntTemplate;
                        case XmlTypeCode.Short:
                            return ShortTemplate;
                        case XmlTypeCode.UnsignedShort:
                            return UShortTemplate;
                        case XmlTypeCode.Long:
                            return LongTemplate;
                        case XmlTypeCode.UnsignedLong:
                            return ULongTemplate;
                        case XmlTypeCode.Byte:
                            return ByteTemplate;
                        case XmlTypeCode.UnsignedByte:
                            return UByteTemplate;
                        case XmlTypeCode.Float:
                            return FloatTemplate;
                        case XmlTypeCode.Double:
                            return DoubleTemplate;

                        // Both binary encodings share one editor.
                        case XmlTypeCode.HexBinary:
                        case XmlTypeCode.Base64Binary:
                            return BinaryTemplate;
                        default:
                            // For CAEX value rows, including those whose type code stayed None, an
                            // unmatched type is edited as a plain string.
                            if (requiredValueEditor)
                                return StringTemplate;

                            var editTemplate = context?.EditTemplate;
                            if (editTemplate != null)
                                return editTemplate;
                            return base.SelectTemplate(item, container);
                    }

            }

            // Names outside the switch use the context's template when there is one, else the base
            // selection.
            var template = context?.EditTemplate;
            if (template == null)
                template = base.SelectTemplate(item, container);
            return template;
        }

    }
}
