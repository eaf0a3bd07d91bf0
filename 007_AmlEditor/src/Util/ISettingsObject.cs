using System;
using System.ComponentModel;

namespace Aml.Editor.Util
{        
    /// <summary>
    /// An IProperty that also names the settings section it belongs to.
    /// </summary>
    public interface ISettingsObject : IProperty, INotifyPropertyChanged, Infragistics.Windows.Controls.ICondition, ICloneable
    {
        string SectionName
        {
            get;
            set;
        }
    }
}
