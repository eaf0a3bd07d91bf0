/*
 * Property-grid view model for an InterfaceIDMapping element. It exposes the mapped role class
 * interface ID and the mapped system unit interface ID as two editable strings in the Relations
 * category, and reads and writes them directly on the wrapped mapping. Both constructors forward
 * to the mapping element base; the second one also passes an enabled check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Infragistics.Controls.Editors;

namespace Aml.Editor.ViewModels.PropertyEditor;

[CategorySortOrder("Information", 10)]
[CategorySortOrder("Source", 20)]
[CategorySortOrder("Versioning", 30)]
[CategorySortOrder("Identification", 40)]
[CategorySortOrder("Relations", 50)]
public class CAEXInterfaceIDMappingEditor : CAEXMappingElementEditor
{
    public CAEXInterfaceIDMappingEditor(ICAEXWrapper caex, HashSet<(XElement, string)> expansions) : base(caex, expansions)
    {
    }

    public CAEXInterfaceIDMappingEditor(ICAEXWrapper caex, HashSet<(XElement, string)> expansions, Func<bool> isEnabled) : base(caex, expansions, isEnabled)
    {
    }

    /// <summary>
    /// Null when the wrapped object is not an InterfaceIDMappingType.
    /// </summary>
    protected InterfaceIDMappingType? Caex => CAEXObject as InterfaceIDMappingType;

    /// <summary>
    /// The fixed label is used wherever the editor is shown as text.
    /// </summary>
    public override string ToString()
    {
        return "InterfaceIDMapping";
    }

    [Category("Relations")]
    [DisplayName("RoleClass Interface")]
    [Description("Allows the definition of the mapping between interfaces of a related role class and interfaces of the hosting system unit. This attribute specifies the mapped RoleClass interface.")]
    public string RoleInterfaceID
    {
        get => Caex.RoleInterfaceID;
        set => Caex.RoleInterfaceID = value;
    }

    [Category("Relations")]
    [DisplayName("SystemUnitClass Interface")]
    [Description("Allows the definition of the mapping between interfaces of a related role class and interfaces of the hosting system unit. This attribute specifies the mapped SystemUnitClass interface.")]
    public string SystemUnitInterfaceID
    {
        get => Caex.SystemUnitInterfaceID;
        set => Caex.SystemUnitInterfaceID = value;
    }
}
