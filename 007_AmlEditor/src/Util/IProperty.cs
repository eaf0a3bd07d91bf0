/*
 * Contract for a named value with a display caption that reports changes, can act as an
 * Infragistics condition, and can be cloned.
 */
using System;
using System.ComponentModel;

namespace Aml.Editor.Util
{
    public interface IProperty : INotifyPropertyChanged, Infragistics.Windows.Controls.ICondition, ICloneable
    {
        string DisplayName
        {
            get;
            set;
        }

        string PropertyName
        {
            get;
            set;
        }

        /// <summary>
        /// Untyped, so callers must cast.
        /// </summary>
        object PropertyValue
        {
            get;
            set;
        }
    }
}
