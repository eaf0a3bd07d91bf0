/*
 * Lists nominal CaexValue entries, wrapping each element node in a CAEXCaexValueEditor that uses
 * the sequence's value converter, under the expansion key "Nominal Values".
 */
using Aml.Editor.Util;
using Aml.Editor.ViewModels;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using System.Linq;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXSequenceOfNominalValuesEditor : CAEXValueSequenceEditor<CAEXCaexValueEditor, CaexValue>
    {
        public CAEXSequenceOfNominalValuesEditor(PropertyEditorUpdater updater, ValueSequence<CaexValue> CaexValues)
            : base(updater, CaexValues, CaexValues.ElementAndValues.Select(e=>new CAEXCaexValueEditor(e.Node,CaexValues.ValueConverter)))
        {
            ExpandName = "Nominal Values";
        }
    }
}
