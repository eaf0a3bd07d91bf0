/*
 * Shows a SupportedRoleClass element in the property grid, with its role class reference editable
 * under Relations. The grid property is named RefBaseRoleClassPath but reads and writes the
 * element's RefRoleClassPath through Caex, a fresh cast of CAEXObject.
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
    public class CAEXSuppRoleEditor : CAEXHeaderEditor
    {
        /// <summary>
        /// Chains to the full constructor with no IsEnabled delegate.
        /// </summary>
        public CAEXSuppRoleEditor(ICAEXWrapper caex, HashSet<(XElement, string)> expansions) : this(caex, expansions, null) { }

        public CAEXSuppRoleEditor(ICAEXWrapper caex, HashSet<(XElement, string)> expansions,Func<bool>? isEnabled) : base(caex, expansions,isEnabled) { }

        [Category("Relations")]
        [DisplayName("Role reference")]
        [Description("Stores the reference of a SupportedRoleClass to a class or instance definition. References contain the full path information.")]
        public string RefBaseRoleClassPath
        {
            get
            {
                return Caex.RefRoleClassPath;
            }
            set
            {
                Caex.RefRoleClassPath = value;
            }
        }

        /// <summary>
        /// Null when the wrapped object is not a SupportedRoleClassType.
        /// </summary>
        protected SupportedRoleClassType Caex
        {
            get
            {
                return CAEXObject as SupportedRoleClassType;
            }
        }

        /// <summary>
        /// Fixed label that does not depend on the wrapped element.
        /// </summary>
        public override string ToString()
        {
            return "RoleRequirements";
        }
    }
}
