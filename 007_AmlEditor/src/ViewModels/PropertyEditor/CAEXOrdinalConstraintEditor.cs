/*
 * Presents an ordinal-scaled attribute value requirement in a property grid. The grid sees the
 * type's own browsable properties plus one generated value property per entry in the constraint's
 * value list, built once and cached in _pd. The indexer checks that the required minimum does not
 * exceed the required maximum. When the wrapped node is merged, every exposed property is
 * re-announced so the grid reloads all of them.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Commands;
using Aml.Engine.XML;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXOrdinalConstraintEditor : CAEXConstraintEditor, ICustomTypeDescriptor
    {
        public override string ToString()
        {
            return "Ordinal scaled constraint";
        }

        /// <summary>
        /// The base handler runs first. This handler then re-announces everything, but only for a
        /// Merged change whose element is the same node instance this editor wraps.
        /// </summary>
        protected override void CaexCommand_CAEXElementChangingEvent(object sender, CAEXElementChangeEventArgs e)
        {
            base.CaexCommand_CAEXElementChangingEvent(sender, e);
            if (e.ChangeMode != CAEXElementChangeMode.Merged ||
                !ReferenceEquals(e.CAEXElement, ((IXMLWrapper)CAEXObject).Node)) return;

            // Names come from the cached descriptor collection, so the generated value properties
            // are announced as well as the ordinary ones.
            foreach (var property in GetProperties().OfType<PropertyDescriptor>())
            {
                RaisePropertyChanged(property.Name);
            }
        }

        #region Construktors
        public CAEXOrdinalConstraintEditor()
        {
        }

        public CAEXOrdinalConstraintEditor(PropertyEditorUpdater updater, AttributeValueRequirementType caex, bool isDerived) : base(updater, caex, isDerived)
        {
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Hidden from the grid; the constraint's values reach the grid through the generated
        /// descriptors instead.
        /// </summary>
        [Browsable(false)] public OrdinalScaledTypeType OrdinalConstraint => Caex.OrdinalScaledType;
        #endregion

        #region Privat Mamber
        /// <summary>
        /// Null until the first GetProperties call, which fills it; later calls return it
        /// unchanged.
        /// </summary>
        private PropertyDescriptorCollection _pd;
        #endregion

        #region ICustomTypeDescriptor
        /// <summary>
        /// Passing true makes TypeDescriptor use plain reflection, so these lookups do not call
        /// back into this ICustomTypeDescriptor implementation.
        /// </summary>
        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(System.Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        /// <summary>
        /// Collects the browsable reflected properties of this class, then appends one value
        /// descriptor per value attribute in category "Value". For example, three value attributes
        /// get sort orders 10, 11 and 12, in list order.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            if (_pd != null) return _pd;

            _pd = new PropertyDescriptorCollection(null);
            foreach (var p in TypeDescriptor.GetProperties(typeof(CAEXOrdinalConstraintEditor))
                         .Cast<PropertyDescriptor>()
                         .Where(p => p.IsBrowsable))
            {
                _pd.Add(p);
            }

            for (var i = 0; i < OrdinalConstraint.ValueAttributes.Count; i++)
            {
                _pd.Add(new CAEXElementValueProperty(OrdinalConstraint, OrdinalConstraint.ValueAttributes[i], 
                    IsDerived, 
                    new CategoryAttribute("Value"),
                    new Infragistics.Controls.Editors.PropertySortOrderAttribute(i + 10)));
            }


            return _pd;
        }

        /// <summary>
        /// Validation message lookup. If RequiredMaxValue is 5 and RequiredMinValue is 8, then
        /// 5.CompareTo(8) is below zero and an error text is returned. Equal values pass, and a
        /// missing or non-comparable maximum or a null minimum falls back to the base result.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "RequiredMinValue":
                    {
                            if (OrdinalConstraint["RequiredMaxValue"] is not IComparable maxValue)
                            {
                                return base[columnName];
                            }

                            var minValue = OrdinalConstraint["RequiredMinValue"] as IComparable;
                            return minValue == null || maxValue.CompareTo(minValue) >= 0 
                                ? base[columnName] : "the minimum value must be less than the maximum value.";
                        }
                    case "RequiredMaxValue":
                    {
                        if (OrdinalConstraint["RequiredMaxValue"] is not IComparable maxValue)
                        {
                            return base[columnName];
                        }

                        var minValue = OrdinalConstraint["RequiredMinValue"] as IComparable;
                        return minValue == null || maxValue.CompareTo(minValue) >= 0 
                            ? base[columnName] : "the maximum value must be greater than the minimum value.";
                    }
                    default:
                        return base[columnName];
                }
            }
        }

        /// <summary>
        /// The attribute filter is not applied; the same cached collection is returned.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetProperties();

        }

        /// <summary>
        /// Every descriptor resolves against this editor instance.
        /// </summary>
        public object? GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
        #endregion
    }
}
