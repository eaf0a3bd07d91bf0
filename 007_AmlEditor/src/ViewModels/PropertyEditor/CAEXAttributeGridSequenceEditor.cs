/*
 * Provides a row editor for each attribute in a grid view, adding editability, inheritance and
 * deletion flags to the custom-type attribute editor. CAEXAttributeGridSequenceEditor creates one
 * row editor for each attribute in a CAEX sequence. Each row creates its own sequence editor for
 * nested attributes on first access, so rows can form a tree. Parent must be set for IsDerived to
 * judge inheritance against it. ReArrange is invoked when an overridden attribute receives an
 * added element.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.Services;
using Aml.Engine.Services.Interfaces;
using Infragistics.Controls.Editors;

namespace Aml.Editor.ViewModels.PropertyEditor;

public class CAEXAttributeGridEditor : CAEXCustomTypeAttributeEditor
{
    private CAEXAttributeGridSequenceEditor _attributes;
    private bool                             _isEditable = true;
    private readonly bool _isDerived;

    /// <summary>
    /// A disabled editor reports no errors; Name is checked by the registered IValidator service
    /// and only its message text is returned.
    /// </summary>
    public override string this[string columnName]
    {
        get
        {
            if(IsEnabled?.Invoke() == false)
                return "";

            if(columnName == "Name")
                return ServiceLocator.GetService<IValidator>().NameValidation(Caex, Name).Item2;
            return base[columnName];
        }
    }

    protected override void CaexCommand_CAEXElementChangingEvent(object      sender,
                                                                 Aml.Engine.CAEX.Commands.CAEXElementChangeEventArgs e)
    {
        base.CaexCommand_CAEXElementChangingEvent(sender, e);

        // After the base handling, an Add change on an overridden attribute asks the owner to
        // reposition this row; the row flags are refreshed for every change mode.
        if(e.ChangeMode.HasFlag(Aml.Engine.CAEX.Commands.CAEXElementChangeMode.Add) && IsOverridden)
            ReArrange?.Invoke(this);
        RaisePropertyChanged("IsDeleted");
        RaisePropertyChanged("IsDerived");
        RaisePropertyChanged("IsOverridden");
        RaisePropertyChanged("IsEditable");
    }

    public override void RaisePropertyChanged([CallerMemberName] string propertyName = null)
    {
        // A RefSemantic notification first refreshes the semantic collection, so listeners see
        // current items.
        if(propertyName == "RefSemantic")
        {
            RefSemantic?.UpdateCollection();
        }
        base.RaisePropertyChanged(propertyName);
    }

    public CAEXAttributeGridEditor()
    {
    }

    /// <summary>
    /// Both shorter constructors pass false for isDerived; this one also passes null for isEnabled.
    /// </summary>
    public CAEXAttributeGridEditor(PropertyEditorUpdater updater, AttributeTypeType caex)
        : this(updater, caex, null, false)
    {
    }

    public CAEXAttributeGridEditor(PropertyEditorUpdater updater, AttributeTypeType caex,
                                   Func<bool>     isEnabled) : this(updater, caex, isEnabled, false)
    {
    }

    public CAEXAttributeGridEditor(PropertyEditorUpdater updater, AttributeTypeType caex,
                                   Func<bool>     isEnabled,
                                   bool           isDerived = false) : base(updater, caex, isEnabled, isDerived)
    {
        // Kept here as well because Attributes passes it on to every nested row.
        _isDerived = isDerived;
    }

    /// <summary>
    /// Owner against which IsDerived decides inheritance; assigned from outside this class.
    /// </summary>
    internal IObjectWithAttributes Parent { get; set; }

    public CAEXAttributeGridSequenceEditor Attributes
    {
        get
        {
            // Built on first access; the constant predicate gives every nested row this row's
            // derived flag, so all children of a derived row are derived too.
            return _attributes ?? (_attributes =
                                      new CAEXAttributeGridSequenceEditor(this, Updater, Caex.Attribute,
                                                                          c => _isDerived, IsEnabled));
        }
    }

    public object DefaultValue
    {
        // DefaultValueProperty and ValueProperty come from the base type; when either is null,
        // reads give null and writes are dropped.
        get => DefaultValueProperty?.GetValue(this);
        set => DefaultValueProperty?.SetValue(this, value);
    }

    public bool IsEditable
    {
        // A derived row is never editable, whatever the stored flag says.
        get => _isEditable && !IsDerived;
        set
        {
            Set(ref _isEditable, value);
            RaisePropertyChanged("IsEditable");
        }
    }

    public bool IsOverridden => Attribute.IsOverridden;
    /// <summary>
    /// Judged against Parent, so the result depends on Parent having been assigned.
    /// </summary>
    public bool IsDerived    => Attribute.IsInherited(Parent);

    public bool IsDeleted => Attribute.ChangeMode == ChangeMode.Delete;

    public object Value
    {
        get => ValueProperty?.GetValue(this);
        set => ValueProperty?.SetValue(this, value);
    }

    public Action<CAEXAttributeGridEditor> ReArrange { get; internal set; }
}

/// <summary>
/// Wraps a CAEX attribute sequence so each attribute gets a grid row sharing one updater and enable
/// check; isDerived is evaluated once per attribute when the rows are built.
/// </summary>
public class CAEXAttributeGridSequenceEditor : CAEXElementSequenceEditor<CAEXAttributeGridEditor, AttributeType>
{
    public CAEXAttributeGridSequenceEditor(CAEXPropertyEditor editor,
                                           PropertyEditorUpdater updater,
                                           CAEXSequence<AttributeType>   CaexValues,
                                           Predicate<AttributeType>      isDerived,
                                           Func<bool>            isEnabled)
                                           : base(editor, updater, CaexValues,
                                                  CaexValues.Select(c => new
                                                                             CAEXAttributeGridEditor(updater,
                                                                              c, isEnabled, isDerived.Invoke(c))))
    {
    }
}
