/*
 * Property-grid view model for an InternalElement. It adds the class reference path to the header
 * editor and checks that path. The indexer reports an error for RefBaseSystemUnitPath when the
 * path is non-empty and not an alias-form reference, and its target cannot be found. For a mirror
 * the target is the master element; otherwise it is the system unit class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Infragistics.Controls.Editors;

namespace Aml.Editor.ViewModels.PropertyEditor;

[CategorySortOrder("Information", 10)]
[CategorySortOrder("Source", 20)]
[CategorySortOrder("Versioning", 30)]
[CategorySortOrder("Identification", 40)]
[CategorySortOrder("Relations", 50)]
public class CAEXInternalElementEditor : CAEXObjectHeaderEditor
{
    /// <summary>
    /// Passes no enabled check.
    /// </summary>
    public CAEXInternalElementEditor(ICAEXWrapper basicObject, HashSet<(XElement, string)> expansions) : this(basicObject, expansions, null)
    {
    }

    public CAEXInternalElementEditor(ICAEXWrapper basicObject, HashSet<(XElement, string)> expansions, Func<bool>? isEnabled) : base(basicObject, expansions, isEnabled)
    {
    }

    [Category("Relations")]
    [DisplayName("Class reference")]
    [Description("Stores the reference of an InternalElement to a class or instance definition. References contain the full path information.")]
    [Browsable(true)]
    public string? RefBaseSystemUnitPath
    {
        get => IE.RefBaseSystemUnitPath;
        set => IE.RefBaseSystemUnitPath = value;
    }

    InternalElementType? IE => Caex as InternalElementType;

    public override string? this[string columnName]
    {
        get
        {
            // While the editor is disabled, every column shows no error. A null delegate does not
            // count as disabled, because null == false is false.
            if(IsEnabled?.Invoke() == false) return "";
            // Alias-form references skip the lookup entirely.
            if(columnName == "RefBaseSystemUnitPath" && !String.IsNullOrEmpty(RefBaseSystemUnitPath) && !CAEXPathBuilder.IsReferenceWithAlias(RefBaseSystemUnitPath, Caex.CAEXDocument().Schema))
            {
                if(IE!.IsMirror)
                {
                    if(IE.Master == null)
                    {
                        return "Master not found";
                    }
                }
                else if(IE.SystemUnitClass == null)
                {
                    return "SystemUnitClass not found";
                }
            }
            // Other columns, and paths that resolve, fall back to the base validation.
            return base[columnName];
        }
    }
}
