using System.Collections.Generic;
using System.ComponentModel;

namespace Aml.Editor.Util
{
    /// <summary>
    /// A set of properties, each found by its property name, that tells its listeners which value
    /// was set.
    /// </summary>
    public class PropertyBag : INotifyPropertyChanged
    {
        public PropertyBag(List<IProperty> properties)
        {
            foreach (var property in properties)
            {
                AddProperty(property);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The properties by their property names.
        /// </summary>
        protected Dictionary<string, IProperty> DynamicSettings { get; } = new Dictionary<string, IProperty>();

        /// <summary>
        /// A property with the same name as one already held replaces it.
        /// </summary>
        public void AddProperty(IProperty property)
        {
            DynamicSettings[property.PropertyName] = property;
        }

        /// <summary>
        /// Gives null for a name that no property has.
        /// </summary>
        public IProperty GetProperty(string name)
        {
            return DynamicSettings.TryGetValue(name, out var property) ? property : null;
        }

        public object GetPropertyValue(string name)
        {
            return GetProperty(name)?.PropertyValue;
        }

        /// <summary>
        /// Sets the value of the named property and raises PropertyChanged with its name and "Item[]";
        /// a name that no property has is ignored.
        /// </summary>
        public void SetPropertyValue(string name, object value)
        {
            var property = GetProperty(name);
            if (property == null)
            {
                return;
            }

            property.PropertyValue = value;
            OnPropertyChanged(name);
            // "Item[]" refreshes the bindings through the derived settings' indexer.
            OnPropertyChanged("Item[]");
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
