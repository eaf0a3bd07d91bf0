/*
 * Shows one CAEX attribute or attribute type in a property grid, grouped into Information,
 * Identification, Value and Relations categories. Most reads go through Attribute, which follows a
 * resolved mirror to its master. Most writes go to Caex itself. As a result, a mirror shows its
 * master's data type, unit, semantics and constraints, but it ignores data-type and unit edits.
 * Init rebuilds the semantic and constraint sub-editors; it runs in the main constructor and
 * whenever CAEXObject is replaced. The indexer returns validation text per column, and the static
 * events AttributeDataTypeChanged and EditorChanged let other views react to changes from any
 * instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using Aml.Editor.Logger;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Editor.ViewModels.Publication.Conformance.Repair;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Services;
using Aml.Engine.Xml.Extensions;
using Infragistics.Controls.Editors;

namespace Aml.Editor.ViewModels.PropertyEditor;

[CategorySortOrder("Information", 10)]
[CategorySortOrder("Identification", 20)]
[CategorySortOrder("Value", 30)]
[CategorySortOrder("Relations", 40)]
public class CAEXAttributeEditor : CAEXPropertyEditor
{
    /// <summary>
    /// Data type last reported by the getter or setter; changing it through
    /// InternalAttributeDataType raises AttributeDataTypeChanged.
    /// </summary>
    private AttributeDataTypeEnum    _attributeDataType;
    /// <summary>
    /// Fixed at construction; blocks data-type edits and is passed on to the semantic and
    /// constraint sub-editors.
    /// </summary>
    private readonly bool            _isDerived;
    /// <summary>
    /// Shared by all instances and created on first access of ShowSementicDefinitionCommand.
    /// </summary>
    private static  RelayCommand<object> _showSementicDefinitionCommand;

    /// <summary>
    /// Returns the error text for a column, or an empty string while the editor is disabled; a
    /// missing document is reported before any reference check.
    /// </summary>
    public override string this[string columnName]
    {
        get
        {
            if(IsEnabled?.Invoke() == false)
                return "";
            if(Caex.CAEXDocument() == null)
                return "Document not found";

            // Only plain references are resolved here; an empty value, or one using an alias of
            // the document's schema, skips these checks and falls through to the base validation.
            if(columnName == "RefAttributeType" &&
               !string.IsNullOrEmpty(RefAttributeType) &&
               !RefAttributeType.IsReferenceWithAlias(Caex.CAEXDocument().Schema))
            {
                // A mirror is valid as long as its master resolves; any other attribute must find
                // the referenced attribute family class.
                if(Caex is AttributeType { IsMirror: true } attr)
                {
                    if(attr.Master == null)
                        return "Master not found";
                }
                else
                {
                    if(Caex.FindReferencedClass<AttributeFamilyType>(RefAttributeType) == null)
                        return "Attribute type not found";
                }
            }

            return base[columnName];
        }
    }

    public CAEXAttributeEditor()
    {
    }

    /// <summary>
    /// Both convenience constructors wrap the expansion set in a new PropertyEditorUpdater; this
    /// one leaves isEnabled null, so the indexer never treats the editor as disabled.
    /// </summary>
    public CAEXAttributeEditor(AttributeTypeType caex, HashSet<(XElement, string)> expansions)
        : this(new PropertyEditorUpdater(expansions), caex, null)
    {
    }

    public CAEXAttributeEditor(AttributeTypeType caex, HashSet<(XElement, string)> expansions, Func<bool> isEnabled)
        : this(new PropertyEditorUpdater(expansions), caex, isEnabled)
    {
    }

    public CAEXAttributeEditor(AttributeTypeType caex, HashSet<(XElement, string)> expansions, Func<bool> isEnabled,
                               bool isDerived = false) : this(new PropertyEditorUpdater(expansions), caex, isEnabled, isDerived)
    {
    }

    /// <summary>
    /// _isDerived must be assigned before Init, because Init hands it to the sub-editors it builds.
    /// </summary>
    public CAEXAttributeEditor(PropertyEditorUpdater updater, AttributeTypeType caex, Func<bool> isEnabled,
                               bool isDerived = false) : base(updater, caex, isEnabled)
    {
        _isDerived = isDerived;
        Init();
    }

    /// <summary>
    /// Static, so subscribers hear changes from every attribute editor instance.
    /// </summary>
    internal static event EventHandler AttributeDataTypeChanged;
    internal static event EventHandler EditorChanged;

    [Browsable(false)]
    protected AttributeTypeType Attribute => Caex is AttributeType { IsMirror: true } attr ? attr.Master ?? Caex : Caex;

    [Browsable(false)]
    protected bool IsMirror => Caex is AttributeType { Master: not null };

    [CategoryAttribute("Value")]
    [DisplayName("Data Type")]
    [PropertySortOrder(3)]
    [ReadOnly(false)]
    [Description("The AttributeDataType describes the data type of the attribute using XML notation.")]
    public AttributeDataTypeEnum AttributeDataType
    {
        // Reads from Attribute, so a mirror reports its master's type, and corrections below are
        // written back into that same object.
        get
        {
            var attr = Attribute;

            if(!string.IsNullOrEmpty(attr.AttributeDataType))
                try
                {
                    // A child of a frame attribute is forced to the xsDouble description whenever
                    // its stored type differs.
                    if((IsReadOnlyFrameElementAttribute &&
                        attr.AttributeDataType != AttributeReader.DescriptionAttr(AttributeDataTypeEnum.xsDouble)))
                        attr.AttributeDataType =
                            AttributeReader.DescriptionAttr(AttributeDataTypeEnum.xsDouble);
                    else if(attr.Attribute.Count <= 0 && string.IsNullOrEmpty(attr.AttributeDataType))
                        attr.AttributeDataType =
                            AttributeReader.DescriptionAttr(AttributeDataTypeEnum.xsString);


                    // Parses the stored description text back into the enum; any exception is
                    // logged and reported as xsString.
                    InternalAttributeDataType =
                        attr.AttributeDataType.GetEnumValueFromDescription<AttributeDataTypeEnum>(out var _);
                    return InternalAttributeDataType;
                }
                catch(Exception e)
                {
                    LoggerService.GetTextLogger()?.WriteLog(LogLevel.Error,
                                                            $"Error message: {e.Message}, Stack: {e.StackTrace} ");
                    InternalAttributeDataType = AttributeDataTypeEnum.xsString;
                    return AttributeDataTypeEnum.xsString;
                }

            // With no stored type, an empty value maps to xsString and a non-empty value to Empty;
            // e.g. Value "5" without a data type yields Empty.
            InternalAttributeDataType = string.IsNullOrEmpty(attr.Value) ? AttributeDataTypeEnum.xsString
                                            : AttributeDataTypeEnum.Empty;
            return InternalAttributeDataType;
        }
        set
        {
            // List and frame attributes, derived editors and resolved mirrors ignore data-type
            // edits.
            if(IsReadOnlyListAttribute || _isDerived || IsMirror)
                return;

            // Empty clears the stored type by writing null; other values are stored as their
            // description text.
            var attributeDataType = value == AttributeDataTypeEnum.Empty ? null :
                                        AttributeReader.DescriptionAttr(value);

            // An unchanged value returns early, so nothing is written and no change event fires.
            if(attributeDataType == Caex.AttributeDataType)
                return;
            Caex.AttributeDataType = attributeDataType;
            InternalAttributeDataType = value;
        }
    }

    [Browsable(false)]
    public string CaexName
    {
        get => Caex.Name;
        set => Caex.Name = value;
    }

    public override ICAEXWrapper CAEXObject
    {
        get => base.CAEXObject;
        // Init runs before the base setter assigns the new object, so the sub-editors it builds
        // take Attribute from the object still held at that moment.
        set
        {
            if(CAEXObject == value)
                return;

            Init();
            base.CAEXObject = value;
        }
    }

    [Browsable(false)]
    public static bool CanReref => MainViewModel.Instance.CopiedNode?.CAEXObject is AttributeFamilyType;

    [CategoryAttribute("Value")]
    [PropertySortOrder(5)]
    [ReadOnly(false)]
    [TypeConverter(typeof(ConstraintTypeConverter))]
    [Description("Constraint: Element to restrict the range of validity of a defined attribute.")]
    public CAEXConstraintSequenceEditor Constraint { get; set; }

    [CategoryAttribute("Information")]
    [PropertySortOrder(0)]
    [ReadOnly(false)]
    [Description("Textual description for CAEX objects.")]
    public string Description
    {
        get => ((CAEXBasicObject)Caex).Description;
        set => Caex.Description = value;
    }

    [CategoryAttribute("Identification")]
    [Browsable(true)]
    [ReadOnly(false)]
    [Description("Required: Describes the name of the Attribute.")]
    public string Name
    {
        get => ((CAEXObject)Caex).Name;
        set
        {
            // Edits to the name of a facet element are dropped without notice.
            if(!Caex.Node.IsFacetElement())
                Caex.Name = value;
        }
    }

    [CategoryAttribute("Relations")]
    [DisplayName("Attribute Type")]
    [Browsable(true)]
    [ReadOnly(false)]
    [Description("RefAttributeType: References an attribute type in the attribute library.")]
    [DefaultValue("##REREF##")]
    public string RefAttributeType
    {
        // Uses Caex rather than Attribute, so a mirror shows and edits its own reference.
        get => Caex.RefAttributeType;
        set
        {
            // The ##REREF## marker is replaced with the CAEX path of the copied attribute family
            // when one is available; otherwise the text, marker included, is stored as given.
            if(value == "##REREF##" && CanReref)
                Caex.RefAttributeType = ((CAEXObject)MainViewModel.Instance.CopiedNode?.CAEXObject)?.CAEXPath();
            else
                Caex.RefAttributeType = value;
        }
    }

    public static ICommand ShowSementicDefinitionCommand
    {
        get
        {
            // Built once and then reused by every instance.
            return _showSementicDefinitionCommand ?? (_showSementicDefinitionCommand =
                                                          new RelayCommand<object>(
                                                              ShowSementicDefinitionCommandExecute,
                                                              ShowSementicDefinitionCommandCanExecute));
        }
    }

    [CategoryAttribute("Relations")]
    [PropertySortOrder(6)]
    [DisplayName("Semantic")]
    [ReadOnly(false)]
    [TypeConverter(typeof(SemanticTypeConverter))]
    [Description(
        "RefSemantic: A reference to a definition of a defined attribute, e. g. to an attribute in a standardized library, this allows the semantic definition of the attribute.")]
    public CAEXSequenceOfStringAttributesEditor<RefSemanticType> RefSemantic { get; set; }

    [CategoryAttribute("Value")]
    [PropertySortOrder(4)]
    [ReadOnly(false)]
    [Browsable(true)]
    [DefaultValue("ShowCatalog")]
    [Description(
        "Unit: Describes the unit of the attribute. Units should be expressed " +
        "in the metric system (SI). As a reference for the definition of SI units " +
        "and symbols, the https://www.nist.gov/pml/owm/metric-si/si-units should be used. You can also use the UNECE Recommendation N°20 'Units of Measure Used in International Trade'")]
    public string Unit
    {
        // Read from Attribute, so a mirror shows its master's unit.
        get => Attribute.Unit;
        set
        {
            if(IsMirror)
                return;
            // The ShowCatalog marker opens the SI unit dialog instead of being stored.
            if(value == "ShowCatalog")
            {
                var sIUnitsViewModel = new SIUnitsViewModel(Attribute);
                // Both flags are taken before the dialog opens: they record whether the quantity
                // preselected by the view model matched the current description and name.
                var description      = sIUnitsViewModel.SelectedQuantity?.Name == Description;
                var name             = sIUnitsViewModel.SelectedQuantity?.Name == Name;
                new SIUnitsDialog(sIUnitsViewModel).ShowDialog();

                if(sIUnitsViewModel.Result == System.Windows.Forms.DialogResult.OK &&
                   sIUnitsViewModel.SelectedUnit != null)
                {
                    // Symbol mode prefers the unit symbol and code mode the unit code, each
                    // falling back to the unit name when empty; the assignment re-enters this
                    // setter with the chosen text.
                    if(sIUnitsViewModel.IsSymbol)
                        Unit = string.IsNullOrEmpty(sIUnitsViewModel.SelectedUnit.Symbol)
                                   ? sIUnitsViewModel.SelectedUnit.Name
                                   : sIUnitsViewModel.SelectedUnit.Symbol;
                    else
                        Unit = string.IsNullOrEmpty(sIUnitsViewModel.SelectedUnit.Code)
                                   ? sIUnitsViewModel.SelectedUnit.Name
                                   : sIUnitsViewModel.SelectedUnit.Code;

                    // Picking a unit switches a non-numeric attribute to xsDouble, though the
                    // data-type setter still ignores this for list, frame or derived editors.
                    if(!Attribute.IsNumericDataType())
                    {
                        AttributeDataType = AttributeDataTypeEnum.xsDouble;
                        RaisePropertyChanged("AttributeDataType");
                    }

                    // A name that matched the preselected quantity, or that still starts with
                    // AttributeType, is replaced by a camel-case name built from the chosen
                    // quantity.
                    if(name || Attribute.Name.StartsWith("AttributeType"))
                    {
                        Name = RepairNameIssue.ConformantCamelCaseName(sIUnitsViewModel.SelectedQuantity.Name);
                        RaisePropertyChanged("Name");
                    }

                    // The description is overwritten only if it matched the preselected quantity
                    // or is blank.
                    if(description || string.IsNullOrWhiteSpace(Attribute.Description))
                    {
                        Description = sIUnitsViewModel.SelectedQuantity.Name;
                        RaisePropertyChanged("Description");
                    }
                }

                // The marker value itself is never stored.
                return;
            }

            // List and frame attributes keep their unit; other plain values are written to Caex.
            if(IsReadOnlyListAttribute)
                return;
            Caex.Unit = value;
        }
    }

    [Browsable(false)]
    public string XSDDate => Caex.AttributeDataType;
    /// <summary>
    /// Null when the wrapped object is not an AttributeTypeType.
    /// </summary>
    protected AttributeTypeType Caex => CAEXObject as AttributeTypeType;

    /// <summary>
    /// Switching to Empty also clears the unit through the Unit setter before
    /// AttributeDataTypeChanged fires; an unchanged value raises nothing.
    /// </summary>
    private AttributeDataTypeEnum InternalAttributeDataType
    {
        get => _attributeDataType;
        set
        {
            if(_attributeDataType == value) return;
            _attributeDataType = value;
            if(InternalAttributeDataType == AttributeDataTypeEnum.Empty)
                Unit = null;
            AttributeDataTypeChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// True when the parent is a frame attribute; the getter holds such children at xsDouble.
    /// </summary>
    private bool IsReadOnlyFrameElementAttribute =>
        Caex.CAEXParent is AttributeType attr && FrameAttributeType.IsFrameAttribute(attr);

    [Browsable(false)]
    private bool IsReadOnlyListAttribute => Caex is AttributeType attr &&
                                            (ListAttribute.IsListAttribute(attr) ||
                                             FrameAttributeType.IsFrameAttribute(attr));

    /// <summary>
    /// Reacts only to the deletion of this editor's own node while a document is open, refreshing
    /// each value-related property and both sub-editor collections.
    /// </summary>
    protected override void CaexCommand_CAEXElementChangingEvent(object      sender,
                                                                 Aml.Engine.CAEX.Commands.CAEXElementChangeEventArgs e)
    {
        if(MainViewModel.Instance.CAEXDocument == null) return;

        if(e.ChangeMode != Aml.Engine.CAEX.Commands.CAEXElementChangeMode.Delete || e.CAEXElement != CAEXObject.Node) return;

        RaisePropertyChanged("AttributeDataType");
        RaisePropertyChanged("Constraint");
        RaisePropertyChanged("RefSemantic");
        RaisePropertyChanged("RefAttributeType");
        RaisePropertyChanged("Unit");
        RefSemantic?.UpdateCollection();
        Constraint?.UpdateCollection();
    }

    protected override void Init()
    {
        // Does nothing until an attribute is available.
        if(Attribute == null) return;
        // The old semantic editor is unsubscribed before it is replaced. Both new sub-editors read
        // from Attribute, so a mirror works on its master's semantics and constraints.
        RefSemantic?.Updater.Unsubscribe(RefSemantic);
        RefSemantic = new CAEXSequenceOfStringAttributesEditor<RefSemanticType>(Updater, Attribute.RefSemantic,
                                                                                "CorrespondingAttributePath", _isDerived);
        // The old constraint editor is unsubscribed before it is replaced.
        Constraint?.Updater.Unsubscribe(Constraint);
        Constraint = new CAEXConstraintSequenceEditor(this, Attribute.Constraint, _isDerived);
    }

    /// <summary>
    /// Acts only on a grid item whose value is a string editor with text starting with AMLID; the
    /// first six characters are removed before the lookup, the online search is awaited, and then
    /// the dialog is shown modally.
    /// </summary>
    private static async void ShowSementicDefinitionCommandExecute(object parameter)
    {
        if(parameter is PropertyGridPropertyItem property)
            if(property.Value is CAEXStringAttributeEditor editor)
                if(!string.IsNullOrEmpty(editor.Value))
                    if(editor.Value.StartsWith("AMLID"))
                    {
                        var viewmodel = new IDLookupViewModel(editor.Value.Remove(0, 6));
                        var dialog    = new IDLookupDialog(viewmodel);
                        await viewmodel.FindOnlineAsync();
                        dialog.ShowDialog();
                    }
    }

    /// <summary>
    /// Always allows execution; all filtering happens in the execute method.
    /// </summary>
    private static bool ShowSementicDefinitionCommandCanExecute(object parameter)
    {
        return true;
    }

    /// <summary>
    /// RefAttributeType is hidden in CAEX 2.15 documents; every other property follows the base
    /// rules.
    /// </summary>
    internal override bool IsVisible(string propertyName)
    {
        bool isVisible;
        switch(propertyName)
        {
            case "RefAttributeType":
                isVisible = Caex.CAEXSchema() != CAEXDocument.CAEXSchema.CAEX2_15;
                break;
            default:
                isVisible = base.IsVisible(propertyName);
                break;
        }

        return isVisible;
    }

    /// <summary>
    /// Lets derived editors raise the shared static EditorChanged event for this instance.
    /// </summary>
    protected void RaiseEditorChangedEvent()
    {
        EditorChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Gives the property grid a fixed caption for the constraint collection, whatever the value or
    /// target type.
    /// </summary>
    public class ConstraintTypeConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture,
                                         object                 value,
                                         Type                   destinationType)
        {
            return "Constraint collection";
        }
    }

    /// <summary>
    /// Gives the property grid a fixed caption for the semantic collection, whatever the value or
    /// target type.
    /// </summary>
    public class SemanticTypeConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture,
                                         object                 value,
                                         Type                   destinationType)
        {
            return "Semantic collection";
        }
    }
}
