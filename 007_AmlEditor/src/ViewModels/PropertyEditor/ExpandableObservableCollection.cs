/*
 * Adds expand and open state to an ObservableCollection so that a collection can act as an
 * expandable entry in a property grid. A change of IsExpanded is pushed to the attached
 * PropertyGridItem.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Infragistics.Controls.Editors;
using System.Diagnostics.CodeAnalysis;
using Aml.Engine.CAEX;
using Aml.Editor.MVVMBase;

namespace Aml.Editor.ViewModels.PropertyEditor;

public abstract class ExpandableObservableCollection<T> : ObservableCollection<T>, IExpandable
{
    private bool _isExpanded;
    protected ExpandableObservableCollection(IEnumerable<T> InitialList) : base(InitialList)
    {
    }

    protected ExpandableObservableCollection()
    {
    }

    [Browsable(false)]
    public virtual bool IsOpen { get; set; }

    
    [Browsable(false)]
    public virtual bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            // PropertyItem is updated only when the value really changed and an item is attached.
            if (Set(ref _isExpanded, value) && PropertyItem is not null)
            {
                PropertyItem.IsExpanded = value;
            }
        }
    }

    [Browsable(false)]
    public PropertyGridItem? PropertyItem { get; set; }

    protected bool Set<P>(ref P field, P newValue = default!, [CallerMemberName] string? propertyName = null)
    {
        // Equal values raise no notification and return false.
        if (EqualityComparer<P>.Default.Equals(field, newValue)) return false;

        field = newValue;
        OnPropertyChanged(new(propertyName));
        return true;
    }
}
