/*
 * Lists plain string values, building one CAEXStringValueEditor per element node with the
 * sequence's value converter. No expansion key is set here.
 */
using Aml.Editor.Util;
using Aml.Editor.ViewModels;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using System.Linq;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXSequenceOfStringValuesEditor : CAEXValueSequenceEditor<CAEXStringValueEditor,string>
    {
        public CAEXSequenceOfStringValuesEditor(PropertyEditorUpdater updater, ValueSequence<string> caexValues)
            : base(updater, caexValues, caexValues.ElementAndValues.Select(e => new CAEXStringValueEditor(e.Node, caexValues.ValueConverter) ))
        {
        }
    }
}
