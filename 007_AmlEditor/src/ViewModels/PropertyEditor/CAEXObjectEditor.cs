/*
 * Property grid view model for a general CAEX object that adds an editable ID to the base property
 * editor. Setting the ID to the sentinel "NewGuid" generates a fresh GUID. The validation indexer
 * reports a missing ID on internal elements and external interfaces. Otherwise it passes a
 * non-empty ID to the registered IValidator and returns that validator's message.
 */
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Services;
using Aml.Engine.Services.Interfaces;
using System;
using System.ComponentModel;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    [Infragistics.Controls.Editors.CategorySortOrder("Identification", 40)]
    public class CAEXObjectEditor : CAEXPropertyEditor
    {
        #region Constructors
        public CAEXObjectEditor()
        {
        }
        public CAEXObjectEditor(PropertyEditorUpdater updater, CAEXObject caex) : base(updater, caex)
        {
        }
        #endregion

        #region Properties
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
                // "NewGuid" matches the DefaultValue attribute above. It is replaced with a new
                // GUID in "D" format, 32 hex digits in hyphenated groups, and never stored
                // literally.
                CaexObject.ID = value == "NewGuid" ? Guid.NewGuid().ToString("D") : value;
                RaisePropertyChanged("ID");
            }
        }

        /// <summary>
        /// Null when the wrapped object is not a CAEXObject. ToString guards this case with the
        /// null-conditional operator.
        /// </summary>
        private CAEXObject CaexObject => CAEXObject as CAEXObject;        
        #endregion

        #region Interface Methods
        /// <summary>
        /// Columns other than "ID" go to the base class. An empty ID is an error only for internal
        /// elements and external interfaces and is accepted otherwise. A non-empty ID is checked by
        /// the IValidator service, and its message is returned when the result can be
        /// deconstructed. Otherwise the empty string is returned.
        /// </summary>
        public override string this[string columnName] =>
            columnName != "ID" ?
                base[columnName] :
            (string.IsNullOrEmpty(ID) &&
            (CaexObject is InternalElementType || CaexObject is ExternalInterfaceType)) ?
            $"An {CaexObject.Node.Name.LocalName} shall have an ID. " :
            string.IsNullOrEmpty(ID) ?
                "" :
            ServiceLocator.GetService<IValidator>()?.IDValidation(CaexObject, ID) is var (_, message) ?
                message :
                "";
        #endregion

        #region Protected methods
        /// <summary>
        /// Overrides the base Init with an empty body, so no initialisation runs for this editor.
        /// </summary>
        protected override void Init()
        {
           
        }
        #endregion

        public override string ToString()
        {
            return CaexObject?.Name ?? "";
        }
    }
}
