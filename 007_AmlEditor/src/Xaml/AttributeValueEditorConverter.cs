/*
 * Turns an attribute value into a DataTemplate that hosts the Infragistics editor matching the
 * value's runtime type: text, numeric, date-time or check box. Each template binds the editor's
 * Value to a "Value" path and removes the editor border. Values of any other type, including null,
 * produce Binding.DoNothing, so the binding keeps its current target value.
 */
using Infragistics.Windows.Editors;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Aml.Editor.Xaml
{

    public class AttributeValueEditorConverter : IValueConverter
    {
        /// <summary>
        /// True only for the built-in numeric types listed, so a char, an enum or null yields
        /// false.
        /// </summary>
        public static bool IsNumber(object value)
        {
            return value is sbyte
                       || value is byte
                       || value is short
                       || value is ushort
                       || value is int
                       || value is uint
                       || value is long
                       || value is ulong
                       || value is float
                       || value is double
                       || value is decimal;
        }

        /// <summary>
        /// The template is built in code with a FrameworkElementFactory, so every call returns a
        /// new template instance. The type checks run in order, and the first match wins.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {


            var template = new DataTemplate();
            if (value is string)
            {
                template.DataType = typeof(XamTextEditor);
                var factory = new FrameworkElementFactory(typeof(XamTextEditor));
                // The "Value" path resolves against the generated editor's data context, not
                // against the converted value itself.
                factory.SetBinding(ValueEditor.ValueProperty, new Binding("Value"));
                factory.SetValue(XamTextEditor.BorderThicknessProperty, new Thickness(0));
                template.VisualTree = factory;
                return template;

            }
            else if (IsNumber(value))
            {
                // Covers every type IsNumber accepts, so an int 5 and a double 2.5 both get a
                // XamNumericEditor.
                template.DataType = typeof(XamNumericEditor);
                var factory = new FrameworkElementFactory(typeof(XamNumericEditor));
                factory.SetBinding(ValueEditor.ValueProperty, new Binding("Value"));
                factory.SetValue(XamNumericEditor.BorderThicknessProperty, new Thickness(0));
                template.VisualTree = factory;
                return template;
            }
            else if (value is DateTime)
            {
                template.DataType = typeof(XamDateTimeEditor);
                var factory = new FrameworkElementFactory(typeof(XamDateTimeEditor));
                factory.SetBinding(ValueEditor.ValueProperty, new Binding("Value"));
                factory.SetValue(XamDateTimeEditor.BorderThicknessProperty, new Thickness(0));
                template.VisualTree = factory;
                return template;
            }
            else if (value is bool)
            {
                template.DataType = typeof(XamCheckEditor);
                var factory = new FrameworkElementFactory(typeof(XamCheckEditor));
                factory.SetBinding(ValueEditor.ValueProperty, new Binding("Value"));
                factory.SetValue(XamCheckEditor.BorderThicknessProperty, new Thickness(0));
                template.VisualTree = factory;
                return template;
            }

            return Binding.DoNothing;

        }

        /// <summary>
        /// Only one-way conversion is supported; calling this throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
