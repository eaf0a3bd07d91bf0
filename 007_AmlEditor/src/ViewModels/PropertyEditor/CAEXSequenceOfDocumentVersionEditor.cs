/*
 * Lists document version entries, building one CAEXDocumentVersionEditor per element node with the
 * sequence's own value converter. It sets the expansion key to "DocumentVersions" after the base
 * constructor runs.
 */
using Aml.Editor.Util;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using System.Linq;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXSequenceOfDocumentVersionEditor : CAEXValueSequenceEditor<CAEXDocumentVersionEditor, DocumentVersionInformation>
    {
        public CAEXSequenceOfDocumentVersionEditor(PropertyEditorUpdater updater, ValueSequence<DocumentVersionInformation> CaexValues)
            : base(updater, CaexValues, CaexValues.ElementAndValues.Select(e => new CAEXDocumentVersionEditor(e.Node, CaexValues.ValueConverter)))
        {
            ExpandName = "DocumentVersions";
        }
    }
}
