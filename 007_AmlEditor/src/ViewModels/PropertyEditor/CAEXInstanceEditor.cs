/*
 * Property-grid editor for a CAEX instance object; it adds no properties of its own and is
 * displayed by name.
 */
using System.ComponentModel;
using Aml.Engine.CAEX;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXInstanceEditor : CAEXPropertyEditor
    {        
	    private CAEXBasicObject Caex
        {
            get { return CAEXObject as CAEXBasicObject; }
        }

        protected override void Init()
        {
 
        }
        
        public override string ToString()
        {
            var o = Caex as CAEXObject;
            // An object that is not a named CAEXObject is shown under its parent's name.
            return (o ?? (CAEXObject) Caex.CAEXParent).Name;
        }

        public CAEXInstanceEditor(PropertyEditorUpdater updater, CAEXBasicObject caex)
            : base(updater, caex)
        {
        }

        public CAEXInstanceEditor()
        { }        
    }
}
