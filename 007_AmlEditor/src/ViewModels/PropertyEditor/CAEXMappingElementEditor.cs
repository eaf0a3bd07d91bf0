/*
 * Builds the pick lists that a property grid shows for the interface and attribute fields of a
 * mapping element, such as a system unit to role mapping. SelectableMappingReferences picks the
 * element type from the property name and calls AddValueRestrictionsToElement. That method reads
 * the mapped pairs from the wrapped MappingElementType and turns them into AmlObjectViewModel
 * entries. For role name fields outside CAEX 3 mode, it also appends the interfaces or attributes
 * that the first role requirement leaves unassigned, and stores them in UnassignedElements.
 */
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Engine.CAEX;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    /// <summary>
    /// Type  MappingElementType
    /// used in Element  SystemUnitRoleMapping
    /// </summary>
    [Infragistics.Controls.Editors.CategorySortOrderAttribute("Information", 10)]
    [Infragistics.Controls.Editors.CategorySortOrderAttribute("Source", 20)]
    [Infragistics.Controls.Editors.CategorySortOrderAttribute("Versioning", 30)]
    [Infragistics.Controls.Editors.CategorySortOrderAttribute("Identification", 40)]
    [Infragistics.Controls.Editors.CategorySortOrderAttribute("Relations", 50)]
    public class CAEXMappingElementEditor : CAEXHeaderEditor
    {
        /// <summary>
        /// Creates a List of Elements for a given attribute
        /// used for the interface and attribute references of a mapping element
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public ObservableCollection<AmlObjectViewModel> SelectableMappingReferences(string propertyName)
        {
            // The property name picks the generic type argument: the four interface fields use
            // ExternalInterfaceType and the two attribute fields use AttributeType. For example,
            // "RoleAttributeName" runs AddValueRestrictionsToElement<AttributeType>, which only
            // yields entries if the wrapped object is a MappingElementType<AttributeType>. Any
            // other name gives an empty collection.
            return propertyName switch
            {
                "RoleInterfaceID" or "RoleInterfaceName" or "SystemUnitInterfaceID" or "SystemUnitInterfaceName" => new ObservableCollection<AmlObjectViewModel>(AddValueRestrictionsToElement<ExternalInterfaceType>(propertyName)),
                "RoleAttributeName" or "SystemUnitAttributeName" => new ObservableCollection<AmlObjectViewModel>(AddValueRestrictionsToElement<AttributeType>(propertyName)),
                _ => new ObservableCollection<AmlObjectViewModel>(),
            };
        }
        /// <summary>
        /// Each entry wraps the element in Item1 of a mapping pair and uses Item2 as its displayed
        /// or selected value. Pairs whose element is null are dropped.
        /// </summary>
        protected List<AmlObjectViewModel> AddValueRestrictionsToElement<T>(string attributeName) where T : CAEXObject
        {
            var ret = new List<AmlObjectViewModel>();
            // If the wrapped object is not a mapping element of type T, the result is an empty
            // list. This is what separates interface lists from attribute lists.
            if (CAEXObject is not MappingElementType<T> objectMappingElement)
                return ret;

            // The ID cases show the element's own name and put the mapped string into
            // AttributeValue. The name cases use the mapped string for both Name and
            // SelectedValue.
            switch (attributeName)
            {
                case "RoleInterfaceID":
                    // Mapped entries are created with "a" as the second constructor argument. The
                    // unassigned entries added below use "b".
                    return objectMappingElement.RoleClassMappingElements(false).Where(r => r.Item1 is not null).Select(m => new AmlObjectViewModel(m.Item1, "a") { Name = m.Item1.Name, AttributeValue = (m.Item2) }).ToList();

                case "RoleInterfaceName":
                case "RoleAttributeName":
                    var roleElements = objectMappingElement.RoleClassMappingElements(false).Where(r => r.Item1 is not null).Select(m => new AmlObjectViewModel(m.Item1, "a") { Name = m.Item2, SelectedValue = m.Item2 }).ToList();
                    // In CAEX 3 mode, only the mapped role entries are offered, and
                    // UnassignedElements is left as it was.
                    if (MainViewModel.CAEX3Enabled)
                        return roleElements;

                    // The unassigned list needs an internal element with at least one role
                    // requirement. Only the first requirement, at index 0, is consulted.
                    if (objectMappingElement.MappingSystemUnitClass is not InternalElementType internalElement || internalElement.RoleRequirements.Count <= 0)
                        return roleElements;

                    // UnassignedElements is overwritten only on this path. Other property names
                    // and early returns keep its previous contents.
                    if (attributeName == "RoleInterfaceName")
                        UnassignedElements = internalElement.RoleRequirements[0].UnAssignedQualifiedRoleClassInterfacesOfMultipleRoles.Select(m => new AmlObjectViewModel(m, "b") { SelectedValue = m.Name, Name = m.Name }).ToList();
                    else
                        UnassignedElements = internalElement.RoleRequirements[0].UnAssignedQualifiedRoleClassAttributesOfMultipleRoles.Select(m => new AmlObjectViewModel(m, "b") { SelectedValue = m.Name, Name = m.Name }).ToList();
                    // The unassigned candidates follow the mapped entries in the list, so mapped
                    // ones appear first.
                    roleElements.AddRange(UnassignedElements);
                    return roleElements;

                case "SystemUnitAttributeName":
                case "SystemUnitInterfaceName":
                    // The system unit side has no unassigned extension. It lists only the existing
                    // mapping pairs.
                    return objectMappingElement.SystemUnitClassMappingElements.Where(r => r.Item1 is not null).Select(m => new AmlObjectViewModel(m.Item1, "a") { Name = m.Item2, SelectedValue = m.Item2 }).ToList();

                case "SystemUnitInterfaceID":
                    return objectMappingElement.SystemUnitClassMappingElements.Where(r => r.Item1 is not null).Select(m => new AmlObjectViewModel(m.Item1, "a") { Name = (m.Item1).Name, AttributeValue = (m.Item2) }).ToList();

                // "RoleInterfaceName" and the other known names are all handled above, so this
                // branch returns the empty list for names that SelectableMappingReferences does
                // not pass.
                default:
                    return ret;
            }
        }

        /// <summary>
        /// List of unassigned Elements for the RoleRequirements section
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        protected List<AmlObjectViewModel> UnassignedElements { get; private set; }

        #region Constructors
        /// <summary>
        /// Chains to the full constructor with a null enable callback.
        /// </summary>
        public CAEXMappingElementEditor(ICAEXWrapper caex, HashSet<(System.Xml.Linq.XElement, string)> expansions) : this(caex, expansions, null)
        {
        }

        public CAEXMappingElementEditor(ICAEXWrapper caex, HashSet<(System.Xml.Linq.XElement, string)> expansions, Func<bool> isEnabled) : base(caex, expansions, isEnabled)
        {
        }
        #endregion
    }
}
