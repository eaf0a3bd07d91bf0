/*
 * Edits one CAEX attribute in the property grid through a custom type descriptor. The grid sees
 * one value property per value attribute of the wrapped attribute, followed by the browsable
 * properties of CAEXAttributeEditor. The descriptor collection is built once, in the constructor,
 * and then reused. Data-error lookups for Value and DefaultValue are checked against the
 * attribute's ordinal and nominal constraints before falling back to the base error, and Validate
 * runs the same checks on candidate text. CAEX change events for this attribute or its constraints
 * raise property changes so the grid and its error display refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Commands;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Xml.Extensions;
using Aml.Editor.Util;
using Infragistics.Controls.Editors;

namespace Aml.Editor.ViewModels.PropertyEditor
{
	[CategorySortOrder("Information", 10)]
	[CategorySortOrder("Identification", 20)]
	[CategorySortOrder("Value", 30)]
	[CategorySortOrder("Relations", 40)]
	public class CAEXCustomTypeAttributeEditor : CAEXAttributeEditor, ICustomTypeDescriptor
    {
        private PropertyDescriptorCollection _pd;
        private readonly bool _isDerived;
        private readonly Action _loadImageAction;

        /// <summary>
        /// Constraint errors take precedence over the base error. For any column other than Value
        /// or DefaultValue the constraint check returns null and the base answers.
        /// </summary>
        public override string this[string columnName] => VerifyConstraints(columnName, GetValue) ?? base[columnName];

        public CAEXCustomTypeAttributeEditor()
        { }

        /// <summary>
        /// Wraps the expansion set in a new updater and passes a null isEnabled.
        /// </summary>
        public CAEXCustomTypeAttributeEditor(AttributeTypeType caex, HashSet<(XElement, string)> expansions)
            : this(
                new PropertyEditorUpdater(expansions),caex, null)
        {
        }

        public CAEXCustomTypeAttributeEditor(AttributeTypeType caex, HashSet<(XElement, string)> expansions, Func<bool> isEnabled)
            : this(new PropertyEditorUpdater(expansions), caex, isEnabled)
        {
        }

        public CAEXCustomTypeAttributeEditor(AttributeTypeType caex, HashSet<(XElement, string)> expansions, Func<bool> isEnabled, bool isDerived = false, Action loadImageAction = null)
            : this(new PropertyEditorUpdater(expansions), caex, isEnabled, isDerived)
        {
             // The chained constructor already built the descriptors while this field was still
             // null, so the action is also set on the existing Value property here.
             _loadImageAction = loadImageAction;

            ValueProperty.LoadImageAction = loadImageAction;
        }
        
        public CAEXCustomTypeAttributeEditor(PropertyEditorUpdater updater, AttributeTypeType caex, Func<bool> isEnabled, bool isDerived = false)
            : base(updater, caex, isEnabled, isDerived)
        {
            _isDerived = isDerived;

            GetProperties();
        }

        public bool HasNominalConstraints => Attribute.Constraint.Any(c => c.NominalScaledType.Exists);

        public ObservableCollection<CaexValue> NominalValues => GetNominalValues();

        [Browsable(false)]
        public XmlTypeCode TypeCode => ValueProperty?.CaexValue.TypeCodeOfAttribute ?? XmlTypeCode.None;

        [Browsable(false)]
        public Type ValueType => ValueProperty?.PropertyType;

        /// <summary>
        /// Looks the descriptor up by name in the cached collection; gives null if none was built
        /// under that name.
        /// </summary>
        internal CAEXElementValueProperty DefaultValueProperty => _pd?["DefaultValue"] as CAEXElementValueProperty;

        internal CAEXElementValueProperty ValueProperty => _pd?["Value"] as CAEXElementValueProperty;

        #region Implementation of CustomTypeDescriptor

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

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public ObservableCollection<CaexValue> GetNominalValues()
        {
			// Collects the value entries of every nominal constraint and removes duplicates by
			// CaexValue equality.
			return new ObservableCollection<CaexValue>(Attribute.Constraint.Where(c => c.NominalScaledType.Exists).SelectMany(n => n.NominalScaledType.ValueAttributes).Distinct());
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetProperties();
        }

        public PropertyDescriptorCollection GetProperties()
        {
	        // Cached after the first call, so later changes to the attribute's value attributes do
	        // not add or remove descriptors.
	        if (_pd != null) return _pd;
	        _pd = new PropertyDescriptorCollection(null);
			
	        // Each value attribute becomes a Value-category descriptor with sort order i+1, e.g.
	        // the first at 1 and the second at 2. Each value edit is relayed as an editor change.
	        for (var i = 0; i < Attribute.ValueAttributes.Count; i++)
	        {
		        var p = new CAEXElementValueProperty(Attribute, Attribute.ValueAttributes[i], _isDerived,
			        new Attribute[]
			        {
				        new CategoryAttribute("Value"),
				        new PropertySortOrderAttribute(i+1) // sort order starts with 1
			        })
		        {
			        LoadImageAction = _loadImageAction
		        };

		        p.PropertyChanged += ElementValuePropertyChanged;
		        _pd.Add(p);
	        }

	        // Base properties come from CAEXAttributeEditor, not from this type, and only the
	        // browsable ones are appended after the value descriptors.
	        foreach (var p in TypeDescriptor.GetProperties(typeof(CAEXAttributeEditor)).Cast<PropertyDescriptor>().Where(p => p.IsBrowsable))
	        {
		        _pd.Add(p);
	        }

	        return _pd;
		}

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }        

		#endregion


		public CAEXElementValueProperty PropertyWithName(string name)
        {
            return name == "Value" ? ValueProperty : DefaultValueProperty;
        }


        public string Validate(string propertyName, string propertyValue = null, bool parseOnly = false)
        {
			// Checks constraints against the decoded candidate text rather than the stored value;
			// parseOnly is passed on to the decoding.
			var error = VerifyConstraints(propertyName, property => property.GetDecodedValue(propertyValue, parseOnly));
			if (!string.IsNullOrEmpty(error))
				return error;

			if (ValueProperty == null) 
				return error;

			// With no constraint error, a string-typed value is judged only by its string validity
			// check.
			if (ValueProperty.CaexValue.IsStringValue()) 
				return ValueProperty.CaexValue.IsValidStringValue(propertyValue);

            return error;
        }

        /// <summary>
        /// Combines all ordinal constraints into one range: the smallest RequiredMinValue and the
        /// largest RequiredMaxValue, e.g. ranges 0 to 10 and 5 to 20 give 0 to 20. Returns false
        /// when there are no ordinal constraints or the attribute lacks the named value. A bound
        /// stays null when no constraint provides a comparable value for it.
        /// </summary>
        internal bool GetRange(string propertyName, out IComparable minimum, out IComparable maximum)
		{
			minimum = null;
			maximum = null;
            var ordinalConstraints = Attribute.Constraint.Where(c => c.OrdinalScaledType.Exists).ToList();
            if (!ordinalConstraints.Any() || Attribute.GetCaexValue(propertyName) == null)
				return false;

			minimum = ordinalConstraints.Select(n => n.OrdinalScaledType["RequiredMinValue"]).OfType<IComparable>().Min();
			maximum = ordinalConstraints.Select(n => n.OrdinalScaledType["RequiredMaxValue"]).OfType<IComparable>().Max();

			return true;
		}

        internal string VerifyConstraints(string propertyName, Func<CAEXElementValueProperty, object> getValue)
        {
			// Nothing is checked when attribute verification is switched off in the config or
			// IsEnabled reports false; a null IsEnabled counts as enabled.
			if (!AMLConfig.IsAttributeVerification || IsEnabled?.Invoke() == false)
				return null;

			CAEXElementValueProperty property;
			switch (propertyName)
			{
				case "Value":
					property = ValueProperty;
					break;
				case "DefaultValue":
					property = DefaultValueProperty;
					break;
				default:
					return null;
			}

			if (property == null)
				return null;

			#region Check ordinal constraints

			// Ordinal check first: with a combined range of 0 to 10, a value of 12 returns the
			// greater-than message. Values that are not IComparable skip this check.
			if (GetRange(propertyName, out var minimum, out var maximum))
			{
				if (getValue(property) is IComparable value)
				{					
					if (minimum != null && value.CompareTo(minimum) < 0)
						return $"the value must not be less than  {minimum}";
					if (maximum != null && value.CompareTo(maximum) > 0)
						return $"the value must not be greater than  {maximum}";
				}
			}

			#endregion

			#region Check nominal constraints

			// Without nominal constraints, the descriptor's own error is the result.
			if (NominalValues.Count <= 0) 
				return property.Error;

			var value1 = getValue(property);
			// A null value passes; any other value must equal the Value of one of the nominal
			// entries.
			if (value1 != null && NominalValues.Any(v => v.Value.Equals(value1)) == false)
			{
				return "The value lies outside the discrete value range of the defined nominal constraints.";
			}
			#endregion


			return property.Error;
		}

		#region Implementation of DataErrorInfo

		[Browsable(false)]
		public override string Error => base.Error;

		#endregion

		protected override void CaexCommand_CAEXElementChangingEvent(object sender, CAEXElementChangeEventArgs e)
        {
            if ((e.ChangeMode & (CAEXElementChangeMode.Add | CAEXElementChangeMode.Change | CAEXElementChangeMode.Delete | CAEXElementChangeMode.Backup)) == 0)
            {
                return;
            }

            IEnumerable<PropertyDescriptor> all;
            // Names starting with Required belong to constraint requirement values. When their
            // parent's defining attribute is this one, Error, Value and DefaultValue are refreshed
            // so the constraint checks run again.
            if (e.CAEXElement.Name.LocalName.StartsWith("Required"))
            {
                if (XmlOperation.CreateCAEXWrapper(e.CAEXParent) is IAttributeValueType parent && parent.AttributeTypeDefiningAttribute.Equals(CAEXObject))
                {
                    RaisePropertyChanged("Error");
                    RaisePropertyChanged("Value");
                    RaisePropertyChanged("DefaultValue");
                }
            }

            all = GetProperties().OfType<PropertyDescriptor>().ToList();

            // A changed child element of this attribute raises the property of the same name.
            // Otherwise, a changed XML attribute on this node raises the property named after it.
            if (CAEXObject.Node.Equals(e.CAEXParent) && all.Any(prop => prop.Name == e.CAEXElement.Name.LocalName))
            {
                RaisePropertyChanged(e.CAEXElement.Name.LocalName);
            }
            else if (CAEXObject.Node.Equals(e.CAEXElement) && all.Any(prop => prop.Name == e.CAEXAttributeName))
            {
                RaisePropertyChanged(e.CAEXAttributeName);
            }
        }

		#region Implementation of property change handler

		/// <summary>
		/// A struct attribute, one with nested attributes, has its data type, value, default and
		/// unit cleared. A plain attribute with no data type is given the description of the
		/// xsString data type.
		/// </summary>
		private void SetStructProperties(XElement parent)
        {
            if (parent.IsAttribute())
            {
                if (!(parent.CreateCAEXWrapper() is AttributeTypeType caex)) return;

                if (caex.Attribute.Count > 0)
                {
                    caex.AttributeDataType = null;
                    caex.Value = null;
                    caex.DefaultValue = null;
                    caex.Unit = null;
                }
                else if (string.IsNullOrEmpty(caex.AttributeDataType))
                {
                    caex.AttributeDataType = AttributeReader.DescriptionAttr(AttributeDataTypeEnum.xsString);
                }

                RaisePropertyChanged(nameof(AttributeDataType));
                RaisePropertyChanged("Value");
                RaisePropertyChanged("DefaultValue");
                RaisePropertyChanged(nameof(Unit));
            }
        }
        #endregion

        private void ElementValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
			RaiseEditorChangedEvent();
        }

        private object GetValue(CAEXElementValueProperty property)
        {
	        return property?.GetValue(this);
        }
    }
}
