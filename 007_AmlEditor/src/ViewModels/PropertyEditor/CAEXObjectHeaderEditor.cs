/*
 * Header property editor for a CAEX object whose name and ID may be locked by the library view.
 * The constructor records the current ID and name. The setters keep updating these records while
 * _check is true. The validation indexer asks AMLLibraryViewModel whether the name or ID may be
 * edited. If not, it writes the recorded value back, with _check off so the record survives, or it
 * returns a message about needing a new major version. Editable values go through name validation
 * or the IValidator ID check.
 */
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Services;
using Aml.Engine.Services.Interfaces;
using Aml.Engine.Xml.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    [Infragistics.Controls.Editors.CategorySortOrder("Information", 10)]
    [Infragistics.Controls.Editors.CategorySortOrder("Source", 20)]
    [Infragistics.Controls.Editors.CategorySortOrder("Versioning", 30)]
    [Infragistics.Controls.Editors.CategorySortOrder("Identification", 40)]
    [Infragistics.Controls.Editors.CategorySortOrder("Relations", 50)]
    public class CAEXObjectHeaderEditor : CAEXHeaderEditor
    {
        public CAEXObjectHeaderEditor(ICAEXWrapper basicObject, HashSet<(XElement, string)> expansions, Func<bool> isEnabled) : base(basicObject, expansions, isEnabled) 
        {
            // Both records start from the object's current values. The null-conditional operator
            // leaves them null when the wrapper holds no CAEXObject.
            _lastId = CaexObject?.ID;
            _lastName = CaexObject?.Name;
        }

        private CAEXObject CaexObject => Caex as CAEXObject;

        private string _lastId;
        private string _lastName;
        /// <summary>
        /// While false, the indexer reports no errors and the setters do not overwrite the recorded
        /// previous values. It is switched off only during a revert.
        /// </summary>
        private bool _check = true;

        public override string this[string columnName]
        {
            get
            {                
                // A disabled editor shows no validation errors. A null IsEnabled callback counts
                // as enabled.
                if (!_check || IsEnabled?.Invoke() == false)
                    return "";
                switch (columnName)
                {
                    case "Name":
                        //AMLLibraryViewModel can not edit names therefore ignore them there
                        if (!Aml.Editor.ViewModels.TreeViewModels.AMLLibraryViewModel.CanEditName(CaexObject))
                        {
                            // Example: the name is "Pump" and the user enters "Pump2". The setter
                            // records "Pump" and writes "Pump2". Here the records differ, so the
                            // name is set back to "Pump" and no error is shown.
                            if (!string.IsNullOrEmpty(_lastName) && _lastName != Name)
                            {
                                // Turning _check off keeps the setter from replacing _lastName
                                // with the name being reverted.
                                _check = false;
                                Name = _lastName;
                                _check = true;
                                return "";
                            }
                            else
                            {
                                // Reached when nothing differing is recorded, for example right
                                // after a revert when _lastName equals Name.
                                return $"The name can only be changed if a new major version of the object is created.";
                            }
                        }
                        return CAEXPropertyEditor.ValidateName(CaexObject, Name);
                    case "ID":
                        // A missing ID on an internal element or external interface is reported
                        // before the edit-permission check.
                        if (string.IsNullOrEmpty(ID) && (CaexObject is InternalElementType or ExternalInterfaceType))
                        {
                            return 
                                $"An {CaexObject.Node.Name.LocalName} shall have an ID ";
                        }
                        if (!Aml.Editor.ViewModels.TreeViewModels.AMLLibraryViewModel.CanEditID(CaexObject))
                        {
                            // Same revert pattern as for Name, using the ID recorded by the
                            // setter.
                            if (!string.IsNullOrEmpty(_lastId) && ID != _lastId)
                            {
                                _check = false;
                                ID = _lastId;
                                _check = true;
                                return "";
                            }
                            else
                            {
                                return $"The ID can only be changed if a new major version of the object is created";
                            }
                        }
                        // Beyond the check above, an empty ID is accepted and is not passed to the
                        // validator.
                        if (string.IsNullOrEmpty(ID))
                            return "";
                        return ServiceLocator.GetService<IValidator>()?.IDValidation(CaexObject, ID) is var (_, message) ?
                            message :
                            "";
                    default:
                        return base[columnName];
                }
                
            }
        }

        [Category("Identification")]
        [DefaultValue("NewGuid")]
        [Browsable(true)]
        [Description("Optional attribute that describes a unique identifier of the CAEX object. " +
            "For InternalElement, SystemUnitClass and ExternalInterface objects, the Editor always assigns an ID. " +
            "The present standard recommends the identification of InternalElements and External-Interfaces by means of GUIDs. " +
            "The AutomationML Editor and the AMLEngine follow this recommendation. " +
            "Every reference to an object instance (either InternalElement or ExternalInterface) shall use the 'ID' value of the object instance. ")]
        public string ID
        {
            get => CaexObject.ID;
            set
            {
                // The old ID is recorded before overwriting, so the indexer can restore it; the
                // indexer's own restore keeps the recorded ID.
                if (_check) _lastId = CaexObject.ID;
                // The "NewGuid" sentinel from DefaultValue is replaced with CAEXObject.NewGUID.
                CaexObject.ID = value == "NewGuid" ? Aml.Engine.CAEX.CAEXObject.NewGUID : value;
                RaisePropertyChanged("ID");
            }
        }

        [Category("Identification")]
        [Browsable(true)]
        [Description("Required: Describes the name of the CAEX object. The Name of CAEX classes or types (RoleClasses, InterfaceClasses, SystemUnitClasses and AttributeTypes), attributes, libraries and CAEX InstanceHierarchies shall be unique across its siblings or across all child elements of the same CAEX parent element over its life time. This shall assure that referencing a library, a class, a type or an attribute by its path delivers a unique result.")]
        public string Name
        {
            get => CaexObject.Name;
            set
            {
                // Null or empty names are ignored, so a name can never be cleared through this
                // property.
                if (string.IsNullOrEmpty(value))
                    return;
                // The previous name is recorded even when the facet check below skips the write.
                if (_check) _lastName = Name;
                // Facet elements do not take a new name here. For them, only _lastName changes.
                if (!CaexObject.Node.IsFacetElement())
                    CaexObject.Name = value;
            }
        }
    }
}
