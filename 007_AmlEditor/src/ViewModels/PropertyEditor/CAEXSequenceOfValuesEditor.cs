/*
 * Lists CaexValue entries by enumerating the value sequence itself rather than its
 * ElementAndValues pairs, and wraps each item's ValueElement in a CAEXValueEditor<CaexValue>.
 */
using Aml.Editor.Util;
using Aml.Editor.ViewModels;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using System.Linq;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXSequenceOfValuesEditor : CAEXValueSequenceEditor<CAEXValueEditor<CaexValue>, CaexValue>
    {
        public CAEXSequenceOfValuesEditor(PropertyEditorUpdater updater, ValueSequence<CaexValue> caexValues)
            : base(updater, caexValues, caexValues.Select(e=>new CAEXValueEditor<CaexValue>(e.ValueElement) ))
        {
        }
    }
}
