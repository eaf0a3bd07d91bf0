/*
 * Edits one SourceObjectInformation element's origin and source object identifiers under the
 * Source category. Both properties forward through Caex, which is re-cast from CAEXObject on every
 * access, so changes go straight to the element.
 */
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.CAEX;
using Infragistics.Controls.Editors;
using System.ComponentModel;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXSourceObjectEditor : CAEXPropertyEditor
    {

        /// <summary>
        /// Null when the wrapped object is not a SourceObjectInformationType.
        /// </summary>
        private SourceObjectInformationType Caex
        {
            get
            {
                return CAEXObject as SourceObjectInformationType;
            }
        }


        /// <summary>
        /// No extra setup here; values are fetched on demand.
        /// </summary>
        protected override void Init() { }

        public override string ToString()
        {
            return "SourceObjectInformation";
        }

        /// <summary>
        /// Wraps the given element and hands the updater to the base editor.
        /// </summary>
        public CAEXSourceObjectEditor(PropertyEditorUpdater updater, SourceObjectInformationType caex) : base(updater, caex) { }

        public CAEXSourceObjectEditor() : base() { }

        /// <summary>
        /// Per its description, this value is meant to match an OriginID in the document's source
        /// information; this editor does not enforce that.
        /// </summary>
        [CategoryAttribute("Source")]
        [DisplayName("Original ID")]
        [Description("This attribute describes the ID of the origin of the belonging object, e.g. a source engineering tool. The value is according to the vendor specific OriginID. This ID should be equal to an OriginID in the attached documents source information.")]
        public string OriginID
        {
            get
            {
                return Caex.OriginID;
            }
            set
            {
                Caex.OriginID = value;
            }
        }


        [CategoryAttribute("Source")]
        [DisplayName("Source ID")]
        [Description("Optional attribute representing the ID of the source object in the source data model.")]
        public string SourceObjID
        {
            get
            {
                return Caex.SourceObjID;
            }
            set
            {
                Caex.SourceObjID = value;
            }
        }

    }
}
