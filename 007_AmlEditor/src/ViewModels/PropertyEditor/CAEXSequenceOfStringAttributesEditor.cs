/*
 * Lists one string attribute, named by attributeName, across a sequence of CAEX wrappers, creating
 * one CAEXStringAttributeEditor per wrapper. The derived flag goes to the base class and is also
 * kept here to turn editing off.
 */
using Aml.Editor.Util;
using Aml.Engine.AmlObjects;
using Aml.Engine;
using Aml.Engine.CAEX;
using Aml.Editor.ViewModels;
using Infragistics.Controls.Editors;
using Infragistics.Controls.Menus;
using Microsoft.Win32;
using System.Data;
using System.Linq;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXSequenceOfStringAttributesEditor<T> : CAEXElementAttributeSequenceEditor<CAEXStringAttributeEditor,T>
        where T: CAEXWrapper
    {
        private readonly bool _isDerived;

        public CAEXSequenceOfStringAttributesEditor(PropertyEditorUpdater updater, CAEXSequence<T> CaexValues, string attributeName, bool isDerived = false)
            : base(updater, CaexValues,attributeName, CaexValues.Select(c=> new CAEXStringAttributeEditor(c, attributeName)), isDerived)
        {
           
            // Starts expanded when the AutoExpand setting is on.
            if (AMLConfig.AutoExpand) { IsExpanded = true; }
            _isDerived = isDerived;
        }

        public override bool IsEnabled => !_isDerived;
    }
}
