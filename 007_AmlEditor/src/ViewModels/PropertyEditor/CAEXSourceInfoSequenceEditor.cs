/*
 * Lists source document information entries, creating one CAEXSourceInfoEditor per element with
 * the shared updater and passing the owning editor on to the base sequence editor.
 */
using Aml.Editor.Util;
using Aml.Editor.ViewModels;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using System.Linq;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXSourceInfoSequenceEditor : CAEXElementSequenceEditor<CAEXSourceInfoEditor, SourceDocumentInformationType>
    {
        public CAEXSourceInfoSequenceEditor(CAEXPropertyEditor editor, PropertyEditorUpdater updater, CAEXSequence<SourceDocumentInformationType> CaexValues)
            : base(editor, updater, CaexValues, CaexValues.Select(c => new CAEXSourceInfoEditor(updater, c)))
        { }
    }
}
