/*
 * Lists source object information entries, building one CAEXSourceObjectEditor per element with
 * the shared updater. The owning editor is passed to the base sequence editor.
 */
using Aml.Editor.Util;
using Aml.Editor.ViewModels;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using System.Linq;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXSourceObjectSequenceEditor : CAEXElementSequenceEditor<CAEXSourceObjectEditor, SourceObjectInformationType>
    {
        public CAEXSourceObjectSequenceEditor(CAEXPropertyEditor editor, PropertyEditorUpdater updater, CAEXSequence<SourceObjectInformationType> CaexValues)
            : base(editor, updater, CaexValues, CaexValues.Select(c => new CAEXSourceObjectEditor(updater, c)))
        { }
    }
}
