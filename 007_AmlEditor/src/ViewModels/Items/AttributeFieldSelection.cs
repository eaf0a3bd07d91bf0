using System.Collections.ObjectModel;
using System.ComponentModel;
using Aml.Editor.Util;

namespace Aml.Editor.ViewModels.Items;

/// <summary>
/// Class that describes a selection of columns that can be shown in the item browser. It provides load/save functionality.
/// </summary>
public class AttributeFieldSelection : ObservableCollection<IProperty>
{
    /// <summary>
    /// Access a <see cref="IProperty"/> by it's name. <see langword="true"/> is the default
    /// </summary>
    /// <param name="name">
    /// The name of the column from <see cref="MainViewModel.ItemBrowserHeaders"/>
    /// </param>
    /// <remarks>The indexer returns true as default, does not return null, when the value does not exist.</remarks>
    public bool this[string name]
    {
        get
        {
            // Columns are matched by DisplayName, which AddField sets to the plain column name
            // without the Selected suffix.
            var f = this.FirstOrDefault(f => f.DisplayName == name);
            // Unknown columns count as visible, so a missing setting never hides a column.
            return f == null || (bool)f.PropertyValue!;
        }
    }

    /// <summary>
    /// Handle the changed properties.
    /// </summary>
    /// <param name="sender"><see cref="IProperty"/> that changed.</param>
    /// <param name="e">Not used.</param>
    private void FieldPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Any change to a column setting is reported as a Reset so bound views rebuild their whole
        // column list.
        OnCollectionChanged(new(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
    }

    /// <summary>
    /// Get the value of a column with the <paramref name="name"/>.
    /// </summary>
    /// <param name="name">The column name from <see cref="MainViewModel.ItemBrowserHeaders"/>.</param>
    /// <returns>Returns the value of the column or true.</returns>
    public static bool PropertyValue(string name)
    {
        // Settings are stored under the column name plus "Selected", for example "Name" is looked
        // up as "NameSelected".
        var a = $"{name}Selected";
        var b = AMLConfig.Instance.GetPropertyValue(a);
        return b == null || (bool)b;
    }

    /// <summary>
    /// Add a new column to the collection.
    /// </summary>
    /// <param name="name">The name of the column.</param>
    public void AddField(string name)
    {
        // Separators get a fresh setting that is not registered in the configuration and not
        // observed for changes.
        if (name == "Separator")
        {
            Add(new SettingsObject<bool>("VisualSettings", name, true));
            return;
        }

        var n = $"{name}Selected";
        // An existing setting is reused so the saved visibility choice is kept; otherwise a new
        // one defaulting to visible is registered.
        var p = AMLConfig.Instance.GetProperty(n);
        if (p == null)
        {
            var setting = new SettingsObject<bool>("VisualSettings", n, true);
            p = setting;
            AMLConfig.Instance.AddProperty(setting);
        }
        Add(p);
        // The display name is set after adding, so the indexer can find the entry by the plain
        // column name.
        p.DisplayName = name;
        // A weak event handler is used so the shared configuration settings do not keep this
        // collection alive.
        PropertyChangedEventManager.AddHandler(p, FieldPropertyChanged, string.Empty);
    }
}
