// Stand-in for the Infragistics WPF editors library (plain stand-in): the value editors that grid cells edit with.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Infragistics.Windows.Editors
{
    /// <summary>
    /// An editor of one value; ValueChanged reports each change of it. It shows the value in a text box whose text
    /// becomes the value as the user types (a numeric editor's only where it parses as the type of its value, a decimal
    /// while it has none, and empty text no value); a check editor shows it in a check box.
    /// </summary>
    public class ValueEditor : Control
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(object), typeof(ValueEditor),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(ValueChanged), RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<object>), typeof(ValueEditor));

        private readonly TextBox _text;

        public ValueEditor()
        {
            TemplateEditor.SetEditor(this, this);
            Focusable = false;
            Control input;
            if (this is XamCheckEditor)
            {
                input = new CheckBox();
                input.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(Value)) { Source = this });
            }
            else
            {
                input = _text = new TextBox();
                _text.TextChanged += (_, _) =>
                {
                    if (TryParse(_text.Text, out object value) && Text(value) != Text(Value))
                    {
                        SetCurrentValue(ValueProperty, value);
                    }
                };
            }

            var host = new FrameworkElementFactory(typeof(ContentPresenter));
            host.SetBinding(ContentPresenter.ContentProperty, new Binding { Source = input });
            Template = new ControlTemplate(typeof(ValueEditor)) { VisualTree = host };
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        /// <summary>Shows the new value in the text box unless its text already reads as that value.</summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (ValueEditor)d;
            if (editor._text != null && !(editor.TryParse(editor._text.Text, out object shown) && Text(shown) == Text(e.NewValue)))
            {
                editor._text.Text = Text(e.NewValue);
            }

            editor.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private static string Text(object value) => Convert.ToString(value, CultureInfo.CurrentCulture);

        /// <summary>The value the text stands for: the text itself, or for a numeric editor the number it parses to.</summary>
        private bool TryParse(string text, out object value)
        {
            value = text;
            if (this is not XamNumericEditor)
            {
                return true;
            }

            try
            {
                value = text.Length == 0 ? null : Convert.ChangeType(text, Value is IConvertible and not string ? Value.GetType() : typeof(decimal), CultureInfo.CurrentCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException or OverflowException or InvalidCastException)
            {
                return false;
            }
        }
    }

    public class XamTextEditor : ValueEditor
    {
    }

    public class XamMaskedEditor : ValueEditor
    {
    }

    public class XamNumericEditor : ValueEditor
    {
    }

    public class XamDateTimeEditor : ValueEditor
    {
    }

    public class XamCheckEditor : ValueEditor
    {
    }

    public class XamComboEditor : ValueEditor
    {
    }

    /// <summary>An editor whose look comes from templates; <see cref="GetEditor"/> finds the editor an element of such a template belongs to.</summary>
    public class TemplateEditor : ValueEditor
    {
        public static readonly DependencyProperty EditorProperty =
            DependencyProperty.RegisterAttached("Editor", typeof(ValueEditor), typeof(TemplateEditor),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static ValueEditor GetEditor(DependencyObject element) => (ValueEditor)element.GetValue(EditorProperty);

        public static void SetEditor(DependencyObject element, ValueEditor value) => element.SetValue(EditorProperty, value);
    }
}
