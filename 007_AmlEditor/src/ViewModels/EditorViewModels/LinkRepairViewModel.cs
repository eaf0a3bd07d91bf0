/*
 * Presents InternalLink relations for the given system unit classes by wrapping a
 * CAEXInternalLinkRepairEditor, which starts with an empty set of element and string pairs.
 */
using System.Collections.Generic;
using Aml.Editor.MVVMBase;
using System.Windows.Controls;
using System.Windows.Documents;
using Aml.Editor.Plugin.Contracts;
using Aml.Engine.CAEX;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.CAEX.Extensions;
using System.Xml.Linq;

namespace Aml.Editor.ViewModels.EditorViewModels;

public class LinkRepairViewModel : PropertyEditorViewModel
{
    public LinkRepairViewModel(List<SystemUnitClassType> systemUnitClasses, MainViewModel instance) : base(instance)
    {
        Name = "InternalLink relations";
        PropertyEditor = new CAEXInternalLinkRepairEditor(systemUnitClasses, new HashSet<(XElement, string)>());
    }

    public override void ReInit()
    {
        // Drops the editor instead of rebuilding it, so CAEXRelationEditor yields null until
        // PropertyEditor is assigned again.
        PropertyEditor = null;
    }

    public CAEXInternalLinkRepairEditor CAEXRelationEditor => PropertyEditor as CAEXInternalLinkRepairEditor;

    public override bool HasFieldChooser => false;
}
