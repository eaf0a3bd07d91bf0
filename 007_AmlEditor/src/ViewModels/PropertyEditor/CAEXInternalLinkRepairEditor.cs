/*
 * Property-grid view model for repairing internal links across several system unit classes. Each
 * class's InternalLink sequence becomes its own sequence editor, and these are gathered in one
 * collection editor shown as a read-only, pre-expanded property. The first class in the list
 * serves as the wrapped object, so the list must not be empty, because First throws on an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Infragistics.Controls.Editors;

namespace Aml.Editor.ViewModels.PropertyEditor;

public class CAEXInternalLinkRepairEditor : CAEXPropertyEditor
{
    public CAEXInternalLinkRepairEditor(List<SystemUnitClassType> systemUnitClasses, HashSet<(XElement, string)> expansions) : base(new PropertyEditorUpdater(expansions), systemUnitClasses.First())
    {
        InternalLinkSequences = new(systemUnitClasses.Select(e => new CAEXInternalLinksSequenceEditor(this, Updater, e.InternalLink){IsExpanded = true})){IsExpanded = true};
        // Every link editor in every sequence is also expanded, so the grid opens all levels at
        // once.
        foreach(var internalLink in InternalLinkSequences.SelectMany(s => s))
        {
            internalLink.IsExpanded = true;
        }
    }

    protected override void Init(){}

    public class ListTypeConverter : TypeConverter
    {
#pragma warning disable CS8765
        public override object ConvertTo(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, object? value, Type destinationType)
#pragma warning restore CS8765
        {
            // The caption is built from the IList count of the value; for example, three sequences
            // give "Count (3)".
            return "Count (" + ((System.Collections.IList)value!).Count.ToString() + ")";
        }
    }

    [Category("Instance-Instance")]
    [DisplayName("Invalid internal link assignments")]
    [Description("All Internal Links which need to be redefined.")]
    [TypeConverter(typeof(ListTypeConverter))]
    [ReadOnly(true)]
    [Browsable(true)]
    public CAEXInternalLinkSequenceCollectionEditor InternalLinkSequences { get;}
}
