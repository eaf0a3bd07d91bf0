/*
 * Edits an attribute constraint of unknown type. Its free-text requirements are exposed as a Value
 * property that reads and writes the UnknownType part of the base editor's Caex.
 */
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Infragistics.Controls.Editors;
using System.ComponentModel;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXUnknowConstraintEditor : CAEXConstraintEditor
    {
        public CAEXUnknowConstraintEditor() : base() { }
        public CAEXUnknowConstraintEditor(PropertyEditorUpdater updater, AttributeValueRequirementType caex, bool isDerived) : base(updater, caex, isDerived) { }

        [CategoryAttribute("Value")]
        [Browsable(true)]
        [ReadOnly(false)]
        [PropertySortOrderAttribute(10)]
        [Description("Defines informative requirements as a constraint for an attribute value.")]
        public string Requirements
        {
            get
            {
                // Returns null, without reading the requirement text, when no UnknownType element
                // exists; the setter has no such check.
                if (!UnknowConstraint.Exists)
                {
                    return null;
                }
                return UnknowConstraint.Requirements;
            }
            set
            {
                UnknowConstraint.Requirements = value;
            }
        }

        /// <summary>
        /// Read from Caex on every access rather than cached.
        /// </summary>
        private UnknownTypeType UnknowConstraint
        {
            get
            {
                return Caex.UnknownType;
            }
        }

        public override string ToString()
        {
            return "Unknown constraint";
        }
    }
}
