/*
 * Holds one boolean visibility switch per attribute field and answers lookups by field name, with
 * any name that has no entry counting as selected. AddField ties each field except separators to a
 * persisted AMLConfig property whose key is the name plus "Selected". The indexer, IsMatch and the
 * static PropertyValue therefore all read the same stored value.
 */
using Aml.Editor.Util;
using Infragistics.Windows.Controls;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Aml.Editor.ViewModels.EditorViewModels
{

    public class AttributeFieldSelectionViewModel : ObservableCollection<SettingsObject<bool>>, ICondition, ICloneable
    {

        public static string DisplayName => "";

        public bool this[string name]
        {
            get
            {
                SettingsObject<bool> field = this.FirstOrDefault(f => f.DisplayName == name);
                // A name that was never added yields true, so unknown fields stay visible.
                return field == null || field.PropertyValue;
            }
        }

        public static bool PropertyValue(string name)
        {
            string propertyNmae = name + "Selected";
            var val = AMLConfig.Instance.GetPropertyValue(propertyNmae);

            // A missing config entry also counts as selected.
            return val == null || (bool)val;
        }

        /// <summary>
        /// Adds a new field to <see cref="AttributeFieldSelectionViewModel"/>
        /// </summary>
        /// <param name="name">
        /// Name of the filed.
        /// </param>
        public void AddField(string name)
        {
            if (name == "Separator")
            {
                // Separator entries get a new settings object that is not registered in AMLConfig,
                // so their state is not stored.
                Add(new SettingsObject<bool>("VisualSettings", name, true));
                return;
            }

            string propertyNmae = name + "Selected";
            var config = AMLConfig.Instance;
            var field = config.GetProperty(propertyNmae) as SettingsObject<bool>;
            if (field == null)
            {
                // An existing config property is reused so that a stored choice survives;
                // otherwise one is created with true and registered.
                config.AddProperty(field = new SettingsObject<bool>("VisualSettings", propertyNmae, true));
            }
            Add(field);
            // The display name is the plain name while the config key keeps the suffix, and the
            // indexer and IsMatch compare against the display name.
            field.DisplayName = name;
        }

        /// <summary>
        /// Returns this instance, as required in conditional built in objects.
        /// </summary>
        public object Clone()
        {
            return this;
        }

        public bool IsMatch(object value, ConditionEvaluationContext context)
        {
            // The value is cast to string, and the lookup and default match the indexer.
            SettingsObject<bool> field = this.FirstOrDefault(c => c.DisplayName == (string)value);
            return field == null || field.PropertyValue;
        }
    }
}
