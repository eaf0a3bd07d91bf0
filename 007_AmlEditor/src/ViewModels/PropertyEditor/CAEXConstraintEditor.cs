/*
 * Property-grid editor for a single CAEX constraint; it exposes the constraint's name as an
 * editable property and opens expanded by default.
 */
using System.ComponentModel;
using Aml.Engine.CAEX;
using Infragistics.Controls.Editors;

namespace Aml.Editor.ViewModels.PropertyEditor
{
	public class CAEXConstraintEditor : CAEXPropertyEditor
    {
        /// <summary>
        /// Set only through the constructor and kept for subclasses; this class itself does not
        /// read it.
        /// </summary>
        protected bool IsDerived;

        /// <summary>
        /// Reads and writes the wrapped requirement's Name directly, so edits reach the CAEX model
        /// at once.
        /// </summary>
        [PropertySortOrder(0)]
        [Description("The name of the constraint.")]
        [ReadOnly(false)]
		public string Name
        {
            get
            {
				return Caex.Name;
            }
            set
            {
				Caex.Name = value;
            }
        }

        protected AttributeValueRequirementType Caex => CAEXObject as AttributeValueRequirementType;

        protected override void Init()
        { }

        public override string ToString()
        {
            return "Constraint";
        }

        public CAEXConstraintEditor()
        {
            IsExpanded = true;
        }

        public CAEXConstraintEditor(PropertyEditorUpdater updater, AttributeValueRequirementType caex, bool isDerived = false)
			: base(updater, caex)
        {
            IsDerived = isDerived;
            IsExpanded = true;
        }

        /// <summary>
        /// Two-argument overload that fixes isDerived to false.
        /// </summary>
        public CAEXConstraintEditor(PropertyEditorUpdater updater, AttributeValueRequirementType caex)
            : this(updater, caex, false)
        {
        }
    }
}
