using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Aml.Editor.API
{
    /// <summary>
    /// Represents the settings of the AutomationML Editor
    /// </summary>
    public class AMLEditorSettings
    {
        private readonly Dictionary<string, AMLEditorSettingsSection> _sections;

        internal AMLEditorSettings()
        {
            _sections = new Dictionary<string, AMLEditorSettingsSection>();
        }

        /// <summary>
        /// Gets a dictionary of all setting sections
        /// </summary>
        public ReadOnlyDictionary<string, AMLEditorSettingsSection> Sections => new ReadOnlyDictionary<string, AMLEditorSettingsSection>(_sections);


        /// <summary>
        /// Gets the settings for the <see cref="AMLEditorSettingsSection"/> with the specified key.
        /// </summary>
        /// <param name="key">the key of the section</param>
        /// <returns>The settings section <see cref="AMLEditorSettingsSection"/> with the specified key.</returns>
        public AMLEditorSettingsSection this[string key]
        {
            get
            {
                // A missing key gives null instead of throwing KeyNotFoundException; a null key
                // still throws ArgumentNullException from the dictionary.
                _sections.TryGetValue(key, out AMLEditorSettingsSection settings);
                return settings;
            }
        }
        /// <summary>
        /// Adding a name that already exists replaces the old section and all its settings with an
        /// empty one, and the caller gets the new one.
        /// </summary>
        internal AMLEditorSettingsSection AddSection(string name)
        {
            AMLEditorSettingsSection section = new AMLEditorSettingsSection(name);

            _sections[name] = section;
            return section;
        }
    }

    /// <summary>
    /// Represents a Section in the <see cref="AMLEditorSettings"/> class with all available settings.
    /// </summary>
    public class AMLEditorSettingsSection
    {
        private readonly Dictionary<string, object> _settings;

        internal AMLEditorSettingsSection(string key)
        {
            Key = key;
            _settings = new Dictionary<string, object>();
        }

        /// <summary>
        /// Gets the section key
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Gets the setting specified by given index.
        /// </summary>
        /// <param name="key">the key of the setting</param>
        /// <returns>The setting with the given key.</returns>
        public object this[string key]
        {
            get
            {
                // A missing setting and one stored as null both come back as null, so callers
                // cannot tell them apart through this indexer.
                _settings.TryGetValue(key, out object value);
                return value;
            }
        }

        /// <summary>
        /// Gets a dictionary with all settings.
        /// </summary>
        public ReadOnlyDictionary<string, object> Settings => new ReadOnlyDictionary<string, object>(_settings);

        /// <summary>
        /// A repeated key overwrites the earlier value rather than throwing.
        /// </summary>
        internal void AddSetting(string key, object value)
        {
            _settings[key] = value;
        }
    }
}
