/*
 * Shows a RoleRequirements element in the property grid, with its role class reference editable
 * under Relations. RefBaseRoleClassPath reads and writes directly on Caex, a cast of the wrapped
 * CAEXObject to RoleRequirementsType, so edits land on the element itself.
 */
using Aml.Engine.CAEX;
using Infragistics.Controls.Editors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    [CategorySortOrderAttribute("Information", 10)]
    [CategorySortOrderAttribute("Source", 20)]
    [CategorySortOrderAttribute("Versioning", 30)]
    [CategorySortOrderAttribute("Identification", 40)]
    [CategorySortOrderAttribute("Relations", 50)]
    public class CAEXRoleReqEditor : CAEXHeaderEditor
    {
        /// <summary>
        /// Chains to the full constructor with no IsEnabled delegate.
        /// </summary>
        public CAEXRoleReqEditor(ICAEXWrapper caex, HashSet<(XElement, string)> expansions) : this(caex, expansions, null) { }

        public CAEXRoleReqEditor(ICAEXWrapper caex, HashSet<(XElement, string)> expansions, Func<bool>? isEnabled) : base(caex, expansions, isEnabled) { }

        [Category("Relations")]
        [DisplayName("Role reference")]
        [Description("Stores the reference of a RoleRequirement to a class or instance definition. References contain the full path information.")]
        public string RefBaseRoleClassPath
        {
            get
            {
                return Caex.RefBaseRoleClassPath;
            }
            set
            {
                Caex.RefBaseRoleClassPath = value;
            }
        }

        /// <summary>
        /// Evaluated on each access; it is null if the wrapped object is not a
        /// RoleRequirementsType.
        /// </summary>
        protected RoleRequirementsType Caex
        {
            get
            {
                return CAEXObject as RoleRequirementsType;
            }
        }

        /// <summary>
        /// Fixed label that does not depend on the wrapped element's content.
        /// </summary>
        public override string ToString()
        {
            return "RoleRequirements";
        }
    }
}
