/*
 * View model for an attribute type that raises PropertyChanged whenever a CAEX element change is
 * reported, either by the static CaexCommand event or by the updater for changes made without
 * commands. The property name raised is the local name of the changed element. To the type
 * descriptor it reports no properties, and it displays as an empty string, so a property grid
 * shows it only as an empty entry.
 */
using Aml.Editor.MVVMBase;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Commands;
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class AttributeValueType : ViewModelBase, ICustomTypeDescriptor
    {
        public AttributeValueType( AttributeTypeType owner, PropertyEditorUpdater updater)
        {
            Owner = owner;
            CaexCommand.CAEXElementChangedEvent += CaexCommand_CAEXElementChangingEvent;
            // when an "external" change takes place and commands not used 
            updater.Subscribe(this, CaexCommand_CAEXElementChangingEvent);
        }

        public AttributeTypeType Owner { get; }


        /// <summary>
        /// Nothing is raised while no document is loaded; otherwise each change raises one
        /// notification named after the element, e.g. an element with local name "Value" raises
        /// "Value", whether or not it belongs to Owner.
        /// </summary>
        private void CaexCommand_CAEXElementChangingEvent(object sender, CAEXElementChangeEventArgs e)
        {
            if (MainViewModel.Instance.CAEXDocument == null)
                return;
            
            RaisePropertyChanged(e.CAEXElement.Name.LocalName);
        }

        #region ICustomTypeDescriptor impl.

        public AttributeCollection GetAttributes() =>
            TypeDescriptor.GetAttributes(this, true);

        public string GetClassName() => TypeDescriptor.GetClassName(this, true);

        public string GetComponentName() => TypeDescriptor.GetComponentName(this, true);

        public TypeConverter GetConverter() => TypeDescriptor.GetConverter(this, true);

        public EventDescriptor GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);

        public PropertyDescriptor GetDefaultProperty() =>
            TypeDescriptor.GetDefaultProperty(this, true);

        public object GetEditor(Type editorBaseType) =>
            TypeDescriptor.GetEditor(this, editorBaseType, true);

        public EventDescriptorCollection GetEvents() => TypeDescriptor.GetEvents(this, true);

        public EventDescriptorCollection GetEvents(Attribute[] attributes) =>
            TypeDescriptor.GetEvents(this, attributes, true);

        /// <summary>
        /// An empty collection, so no rows are generated for this object.
        /// </summary>
        public PropertyDescriptorCollection GetProperties() =>
            new PropertyDescriptorCollection(null);

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes) =>
            GetProperties();

        public object GetPropertyOwner(PropertyDescriptor pd) => this;
        #endregion


        /// <summary>
        /// Returns an empty string, so this object shows no text where its string form is
        /// displayed.
        /// </summary>
        public override string ToString() => "";
    }
}
