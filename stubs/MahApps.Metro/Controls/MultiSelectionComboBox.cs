// Stand-in for the MahApps.Metro WPF control library (plain stand-in): a combo box for several choices.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A combo box whose picks gather in SelectedItems: picking an item adds it there, picking it again removes it.
    /// The box shows the items in SelectedItems, as they are now, beside the arrow that drops down the items.
    /// </summary>
    public class MultiSelectionComboBox : ComboBox
    {
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register(nameof(SelectedItems), typeof(IList), typeof(MultiSelectionComboBox));

        public MultiSelectionComboBox()
        {
            var chosen = new FrameworkElementFactory(typeof(ItemsControl));
            chosen.SetValue(MinWidthProperty, 16.0);
            chosen.SetValue(ItemsPanelProperty, new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel))));
            chosen.SetValue(ItemContainerStyleProperty, new Style(typeof(ContentPresenter)) { Setters = { new Setter(MarginProperty, new Thickness(2, 0, 4, 0)) } });
            chosen.SetBinding(ItemsSourceProperty, new Binding(nameof(SelectedItems)) { RelativeSource = RelativeSource.TemplatedParent });
            Template = SplitButton.DropDownTemplate(typeof(MultiSelectionComboBox), chosen);
        }

        public IList SelectedItems
        {
            get => (IList)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem is not { } item || SelectedItems is null)
                return;
            if (SelectedItems.Contains(item))
                SelectedItems.Remove(item);
            else
                SelectedItems.Add(item);
            // The single selection is cleared again, so the same item can be picked once more.
            SelectedItem = null;
        }
    }
}
