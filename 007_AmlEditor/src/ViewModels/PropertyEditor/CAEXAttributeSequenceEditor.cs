/*
 * Presents a sequence of CAEX attributes as a collection of attribute editors. It creates one
 * editor per attribute and marks each one as derived when the supplied predicate says so.
 */
using System.Linq;
using Aml.Engine.CAEX;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXAttributeSequenceEditor : CAEXElementSequenceEditor<CAEXCustomTypeAttributeEditor, AttributeType>
    {               
		public CAEXAttributeSequenceEditor(CAEXPropertyEditor editor, PropertyEditorUpdater updater, CAEXSequence<AttributeType> CaexValues, System.Predicate<AttributeType> isDerived, System.Func<bool> isEnabled)
            : base(editor, updater, CaexValues, CaexValues.Select(c => new CAEXCustomTypeAttributeEditor(updater, c, isEnabled, isDerived(c))))
        { }
    }
}
