/*
 * Wraps a CAEX class object for the property grid. It shows the object by name and exposes its
 * CAEX path without listing that path as an editable property.
 */
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Infragistics.Controls.Editors;
using System.ComponentModel;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXClassReferenceEditor : CAEXPropertyEditor
    {
        [Browsable(false)]
        public string Path
        {
            get { return Caex.CAEXPath(); }
        }

        private CAEXObject Caex
        {
            get { return CAEXObject as CAEXObject; }
        }

        public override string ToString()
        {
            return Caex.Name;
        }

        /// <summary>
        /// Nothing to prepare here; the editor only reads the wrapped object's name and path.
        /// </summary>
        protected override void Init()
        {
            
        }

        public CAEXClassReferenceEditor(PropertyEditorUpdater updater, CAEXObject caex)
            : base(updater, caex)
        {
        }

        public CAEXClassReferenceEditor()
        { }
    }
}
