// Stand-in for the Infragistics WPF editors library (plain stand-in): the value editors that grid cells edit with.
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.Editors
{
    /// <summary>An editor of one value; ValueChanged reports each change of it.</summary>
    public class ValueEditor : Control
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(object), typeof(ValueEditor),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(ValueChanged), RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<object>), typeof(ValueEditor));

        public ValueEditor()
        {
            TemplateEditor.SetEditor(this, this);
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

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((ValueEditor)d).RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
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
