using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Aml.Editor.MVVMBase;
using Aml.Engine.CAEX;
using Aml.Engine.Xml;
using Infragistics.Controls.Editors;

namespace Aml.Editor.ViewModels.PropertyEditor;

public abstract class ExpandableViewModel : ViewModelBase, IExpandable
{
    private bool _isExpanded;

    /// <summary>
    /// Track state of links in properties. This is an abstraction from <see cref="PropertyItem"/>.<see cref="PropertyGridMemberItem.IsExpanded"/>, because
    /// when this is entirely in model, it does not need any information about WPF, so it could be testet.
    /// </summary>
    [Browsable(false)]
    public virtual bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            // The model value is stored even when no grid item exists, so the state can be applied
            // once the item is shown.
            if (Set(ref _isExpanded, value) && PropertyItem is not null)
            {
                PropertyItem.IsExpanded = value;
            }
        }
    }

    /// <summary>
    /// Reference to the corresponding property grid property item. This reference ist set when the user wants to see
    /// and expands the item in the UI. Such item only exists in this moment. The references is needed when the underlying
    /// content changed and gets obsolete, in order to update the UI.
    /// </summary>
    [Browsable(false)]
    public virtual PropertyGridItem? PropertyItem { get; set; }

    /// <summary>
    /// If the underlying content model has changed and the editor
    /// is updated, then <see cref="IsOpen"/> is lost. Since <see cref="IsOpen"/> in general represents the MVVM
    /// counterpart to an open or closed drop down menu it is thereby possible to track the changes and
    /// also re-open the drop-down.
    /// </summary>
    [Browsable(false)]
    public bool IsOpen { get; set; }
}
