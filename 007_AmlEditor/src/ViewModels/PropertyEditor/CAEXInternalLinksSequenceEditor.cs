/*
 * Sequence editor for the internal links of one CAEX object. Each link is wrapped in a
 * CAEXInternalLinkEditor sharing the updater, and the sequence's owner is recorded so that
 * ToString labels the sequence by the owner's name, or shows an empty string when there is none.
 */
using System.Linq;
using Aml.Engine.CAEX;

namespace Aml.Editor.ViewModels.PropertyEditor;

public class CAEXInternalLinksSequenceEditor : CAEXElementSequenceEditor<CAEXInternalLinkEditor, InternalLinkType>
{
    public CAEXInternalLinksSequenceEditor(CAEXPropertyEditor editor, PropertyEditorUpdater updater, CAEXSequence<InternalLinkType> CaexValues) : base(editor, updater, CaexValues, CaexValues.Select(c => new CAEXInternalLinkEditor(updater, c)))
    {
        // Null when the owner is not a CAEXObject.
        CaexObject = ((NamedElementSequence<InternalLinkType>)_sequence).CAEXOwner as CAEXObject;
    }

    public CAEXObject? CaexObject { get;  }

    public override string ToString()
    {
        return CaexObject?.Name ?? "";
    }
}
