/*
 * Lists writer header metadata entries, giving each element node its own CAEXWriterHeaderEditor
 * that shares the sequence's value converter; the expansion key is "WriterHeader".
 */
using Aml.Editor.Util;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using System.Linq;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXSequenceOfMetaDataEditor : CAEXValueSequenceEditor<CAEXWriterHeaderEditor, MetaInformation>
    {
        public CAEXSequenceOfMetaDataEditor(PropertyEditorUpdater updater, ValueSequence<MetaInformation> CaexValues)
            : base(updater, CaexValues, CaexValues.ElementAndValues.Select(e => new CAEXWriterHeaderEditor(e.Node, CaexValues.ValueConverter)))
        {
            ExpandName = "WriterHeader";
        }
    }
}
