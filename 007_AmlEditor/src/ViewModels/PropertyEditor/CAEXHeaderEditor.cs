#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Aml.Editor.Plugin.Contracts;
using Aml.Engine.AmlObjects.Extensions;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Infragistics.Controls.Editors;

namespace Aml.Editor.ViewModels.PropertyEditor;

[CategorySortOrder("Information", 10)]
[CategorySortOrder("Source", 20)]
[CategorySortOrder("Versioning", 30)]
[CategorySortOrder("Identification", 40)]
[CategorySortOrder("Relations", 50)]
public class CAEXHeaderEditor : CAEXPropertyEditor
{
    /// <summary>
    /// The base receives a new PropertyEditorUpdater over the expansion set, and each sequence
    /// editor built here uses that same Updater.
    /// </summary>
    public CAEXHeaderEditor(ICAEXWrapper caex, HashSet<(XElement, string)> expansions, Func<bool> isEnabled) : base(new PropertyEditorUpdater(expansions), caex, isEnabled)
    {
        AdditionalInformation = new CAEXSequenceOfStringValuesEditor(Updater, GenericAdditionalInformationEditable);
        Revision = new CAEXRevisionSequenceEditor(this, Updater, Caex.Revision);
        // SourceObjectInformation stays null unless the schema is CAEX 3.0.
        if(caex.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX3_0) SourceObjectInformation = new CAEXSourceObjectSequenceEditor(this, Updater, Caex.SourceObjectInformation);
    }
    /// <summary>
    /// Hidden from the grid. Each read builds a new ValueSequence over the AdditionalInformation
    /// children of the node, keeping only entries that the owning AML file counts as generic
    /// additional information.
    /// </summary>
    [Browsable(false)]
    public ValueSequence<string> GenericAdditionalInformationEditable => new(Caex.Node, "AdditionalInformation",
        e => Caex.CAEXFile().AMLFile().IsGenericAdditionalInformation(e));

    internal override bool IsVisible(string propertyName)
    {
        // SourceObjectInformation is the only name handled here. It is hidden when the object's
        // schema is CAEX 2.15 and visible otherwise; every other name follows the base rule.
        return propertyName == "SourceObjectInformation" ? CAEXObject.CAEXSchema() != CAEXDocument.CAEXSchema.CAEX2_15 : base.IsVisible(propertyName);
    }

    /// <summary>
    /// Each of the three converters returns fixed text, whatever the value or destination type, so
    /// the grid row shows a caption instead of the collection.
    /// </summary>
    public class InfoTypeConverter : TypeConverter
    {
#pragma warning disable CS8765
        public override object ConvertTo(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, object? value, Type destinationType)
#pragma warning restore CS8765
        {
            return "Additional information collection";
        }
    }

    public class RevisionTypeConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, object? value, Type destinationType)
        {
            return "Revision collection";
        }
    }

    public class SourceTypeConverter : TypeConverter
    {
#pragma warning disable CS8765
        public override object ConvertTo(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, object? value, Type destinationType)
#pragma warning restore CS8765
        {
            return "Source object information collection";
        }
    }

    [Category("Information")]
    [PropertySortOrder(2)]
    [TypeConverter(typeof(InfoTypeConverter))]
    [DisplayName("Additional information")]
    [Description("Optional auxiliary field that may contain any additional information about a CAEX object.")]
    public CAEXSequenceOfStringValuesEditor AdditionalInformation { get; set; }

    [Category("Versioning")]
    [PropertySortOrder(0)]
    [DisplayName("Change mode")]
    [Description("Optionally describes the change state of a CAEX object. If used, the ChangeMode shall have the following value range: state, create, delete and change. This information should be used for further change management applications.")]
    public ChangeMode ChangeMode
    {
        get => Caex.ChangeMode;
        set => Caex.ChangeMode = value;
    }

    [Category("Information")]
    [PropertySortOrder(1)]
    [Description("Organizational information about copyright.")]
    public string Copyright
    {
        get => Caex.Copyright;
        set => Caex.Copyright = value;
    }

    [Category("Information")]
    [PropertySortOrder(0)]
    [Description("Textual description for CAEX objects.")]
    public string Description
    {
        get => Caex.Description;
        set => Caex.Description = value;
    }
    [Category("Versioning")]
    [PropertySortOrder(2)]
    [TypeConverter(typeof(RevisionTypeConverter))]
    [Description("Organizational information about the state of the revision.")]
    public CAEXRevisionSequenceEditor Revision { get; set; }

    [Category("Source")]
    [TypeConverter(typeof(SourceTypeConverter))]
    [DisplayName("Object source")]
    [Browsable(true)]
    [Description("Organizational information about the source of the corresponding CAEX object.")]
    public CAEXSourceObjectSequenceEditor SourceObjectInformation { get; set; }

    [Category("Versioning")]
    [PropertySortOrder(1)]
    [Description("Organizational information about the state of the version.")]
    public string Version
    {
        get => Caex.Version;
        set
        {
            // The new value is written first, and only then compared with the earlier versions.
            Caex.Version = value;
            var oldVersions = Caex.OldVersions().ToList();
            // A match is an old version with the same value, or an old version with an empty
            // Version when the value is "1.0.0". For example, with old versions "1.0.0" and
            // "1.1.0", setting "1.1.0" matches, and the first revision flagged IsNewVersion is
            // removed.
            if((oldVersions.FirstOrDefault(c => c.Version == value) ??
                oldVersions.FirstOrDefault(c => String.IsNullOrEmpty(c.Version) && value == "1.0.0")) != null)
            {
                Caex.Revision.FirstOrDefault(r => r.IsNewVersion)?.Remove(false);
            }

        }
    }

    /// <summary>
    /// Nothing to initialise, because the sub-editors are created in the constructor.
    /// </summary>
    protected override void Init(){}

    /// <summary>
    /// Null when the wrapped object is not a CAEXBasicObject.
    /// </summary>
    protected CAEXBasicObject? Caex => CAEXObject as CAEXBasicObject;

}
