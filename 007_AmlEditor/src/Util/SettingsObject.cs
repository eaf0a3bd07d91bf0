/*
 * Holds one named setting value of type T, grouped by section for a property grid, along with its
 * default. The typed PropertyValue raises PropertyChanged only while AMLConfig.Notify is true. The
 * untyped IProperty view converts incoming values through their string form with the
 * TypeDescriptor converter for T. When conversion throws, the error is logged and the default is
 * used.
 */
using Aml.Editor.Logger;
using Infragistics.Windows.Controls;
using Infragistics.Windows.PropertyGrid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace Aml.Editor.Util
{
    public class SettingsObject<T> : ISettingsObject, System.ICloneable
    {
        /// <summary>
        /// The current value starts as the default, and DisplayName starts as the property name.
        /// </summary>
        public SettingsObject(string sectionName, string propertyName, T defaultValue)
        {
            PropertyName = propertyName;
            SectionName = sectionName;
            PropertyValue = defaultValue;
            DefaultValue = defaultValue;
            DisplayName = PropertyName;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private T _propertyValue = default(T); //Value of the property

        /// <summary>
        /// For T = int, "42" yields 42, while "abc" throws inside the converter, is logged and
        /// yields DefaultValue.
        /// </summary>
        private T Convert(string value)
        {
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(value);
            } catch (Exception exc)
            {
                LoggerService.GetTextLogger()?.WriteLog(LogLevel.Error, $"Error message: {exc.Message}, Stack: {exc.StackTrace} ");
            }
            return DefaultValue;
        }

        //Default value of the property
        public T DefaultValue { get; set; }

        public string DisplayName { get; set; }

        public string PropertyName { get; set; }

        //Property used to set/get the value
        public T PropertyValue
        {
            get
            {
                return this._propertyValue;
            }
            set
            {
                this._propertyValue = value;

                // When Notify is false the value still changes, but no listener is told.
                if (AMLConfig.Notify)
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(this.PropertyName));
            }
        }

        object IProperty.PropertyValue
        {
            get 
            {   
                return PropertyValue; 
            }
            set {
                // Any object is round-tripped through ToString, so a null value throws here before
                // conversion.
                this.PropertyValue = Convert(value.ToString());
            }
        }

        //Section under wich the property will be shown in the PropertyGrid
        public string SectionName { get; set; }

        public object Clone()
        {
            return this;
        }
    }
}
