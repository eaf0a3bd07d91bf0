/*
 * Binds one CAEX XML element to a property grid row and reports errors on it through
 * IDataErrorInfo. The non-generic base holds the element and, whenever the element is replaced,
 * raises change notices for the value and for the indexer. The generic layer reads and writes the
 * value through an ElementValueConverter and falls back to DefaultValue when no element is set.
 * The CaexValue editor adds a required value for elements under a NominalScaledType and derives
 * their XML type code. It also flags a required value that repeats among the nominal values or
 * that IsValidStringValue reports on.
 */
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Xml.Extensions;
using Infragistics.Controls.Editors;
using Infragistics.Controls.Menus;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using WEF = Aml.Engine.Xml.Extensions;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXValueEditor : ExpandableViewModel, IDataErrorInfo
    {
        private XElement _element;

        /// <summary>
        /// IDataErrorInfo indexer: null means the named property has no error; subclasses override
        /// it to report one.
        /// </summary>
        public virtual string this[string columnName] => null;

        protected virtual void ValueChanged() => RaisePropertyChanged("Value");

        [Browsable(false)]
        public XElement Element
        {
            get => _element;
            // Replacing the element raises Value, through the overridable ValueChanged, and Item,
            // the indexer's name, so bound views re-read both the value and its error text.
            set
            {
                _element = value;
                ValueChanged();
                RaisePropertyChanged("Item");
            }
        }

        [Browsable(false)]
        public virtual string Error => null;
    }

    public class CAEXValueEditor<OBJECTYPE> : CAEXValueEditor
    {
        public CAEXValueEditor()
        {
        }

        /// <summary>
        /// Sets Element before any converter exists; the other constructors and subclasses assign
        /// ValueConverter right after this.
        /// </summary>
        public CAEXValueEditor(XElement element)
        {
            Element = element;
        }

        public CAEXValueEditor(XElement element, ValueSequence<OBJECTYPE>.ElementValueConverter<OBJECTYPE> valueConverter) : this(element)
        {
            ValueConverter = valueConverter;
        }
        [Browsable(false)]
        public virtual OBJECTYPE DefaultValue => default;

        [Browsable(false)]
        public virtual OBJECTYPE StandardValue => default;

        [Category("Value")]
        public virtual OBJECTYPE Value 
        { 
            get => GetValue();
            set => SetValue(value);
        }

        [Browsable(false)]
        public ValueSequence<OBJECTYPE>.ElementValueConverter<OBJECTYPE> ValueConverter { get; set; }

        /// <summary>
        /// With no element it returns DefaultValue without touching the converter; otherwise
        /// ValueConverter must already be assigned.
        /// </summary>
        protected virtual OBJECTYPE GetValue()
        {
            if (Element == null)
                return DefaultValue;
            return ValueConverter.GetElementValue(Element);
        }

        protected virtual void SetValue(OBJECTYPE value) => ValueConverter.SetElementValue(Element, value);
    }

    public class CAEXStringValueEditor : CAEXValueEditor<string>
    {
        public CAEXStringValueEditor(XElement element, ValueSequence<string>.ElementValueConverter<string> valueConverter) : base(element)
        {
            ValueConverter = valueConverter;
        }

        public CAEXStringValueEditor()
        {
        }
    }

    public class CAEXCaexValueEditor : CAEXValueEditor<CaexValue>
    {
        /// <summary>
        /// Only RequiredValue is checked. A duplicate among the nominal values wins; otherwise, for
        /// a string-typed value, the result of IsValidStringValue is returned. Other columns fall
        /// back to the base, which returns null.
        /// </summary>
        public override string this[string columnName] 
        { 
            get
            {
                string result = null;
                switch (columnName)
                {
                    case nameof(CAEXCaexValueEditor.RequiredValue):
                        if (RequiredValue != null)
                            result = CheckDistinct();
                        return string.IsNullOrEmpty(result) ?
                                (Value?.IsStringValue() == true && RequiredValue != null ? Value.IsValidStringValue(RequiredValue.ToString()) : null) :
                                result;
                    default:
                        return base[columnName];
                }
            }
        }

        public CAEXCaexValueEditor(XElement element, ValueSequence<CaexValue>.ElementValueConverter<CaexValue> valueConverter) : base(element)
        {
            ValueConverter = valueConverter;
        }

        public CAEXCaexValueEditor()
        {
        }

        /// <summary>
        /// Repeats the RequiredValue check, so the row reports the same message as that column.
        /// </summary>
        [Browsable(false)]
        public override string Error => this[nameof(CAEXCaexValueEditor.RequiredValue)] ?? base.Error;

        [Category("Value")]
        [DisplayName("Required value")]
        [PropertySortOrder(10)]
        [Browsable(false)]
        [Description("One value in the discrete value range of the attribute.")]
        public object RequiredValue 
        { 
            // Goes through the CaexValue's decoded and encoded forms; with no value, get gives
            // null and set changes nothing but still raises the notice.
            get => Value?.GetDecodedValue();
            set 
            {
                Value?.SetEncodedValue(value);
                RaisePropertyChanged(nameof(CAEXCaexValueEditor.RequiredValue));
            }
        }

        [Browsable(false)]
        [SuppressMessage("Style", "IDE0072:Update switch statement...", Justification = "<Ausstehend>")]
        public XmlTypeCode TypeCode => Value?.TypeCodeOfAttribute ?? (Element == null ? XmlTypeCode.None : TypeCodeFromElement);

        [Browsable(false)]
        public XmlTypeCode TypeCodeFromElement => Element.Parent?.Name != WEF.XmlCAEXSchema.XName(Element, nameof(ObjectType.NominalScaledType)) ? XmlTypeCode.None : 
                                                            CaexValue.TypeCode((Element.Parent.CreateCAEXWrapper() as NominalScaledTypeType)?.AttributeDataType);

        [Browsable(false)]
        public override CaexValue Value
        {
            // When the converter yields null and the element is under a NominalScaledType, a
            // CaexValue is built from the parent, the element and the node of the type-defining
            // attribute; each read builds a new one.
            get => base.Value ?? (
                Element == null || Element.Parent?.Name != WEF.XmlCAEXSchema.XName(Element, nameof(ObjectType.NominalScaledType)) ? 
                    null : 
                    new CaexValue(Element.Parent, Element, (Element.Parent.CreateCAEXWrapper() as NominalScaledTypeType)?.AttributeTypeDefiningAttribute.Node));
            set => base.Value = value;
        }

        /// <summary>
        /// Lets other classes in the assembly raise notifications on this editor.
        /// </summary>
        internal void RaisePropertyChange(string name) => RaisePropertyChanged(name);

        /// <summary>
        /// Adds RequiredValue to the notices because it is derived from Value.
        /// </summary>
        protected override void ValueChanged()
        {
            base.ValueChanged();
            RaisePropertyChanged(nameof(CAEXCaexValueEditor.RequiredValue));
        }

        [SuppressMessage("Style", "IDE0072:Update switch statement...", Justification = "<Ausstehend>")]
        private string CheckDistinct()
        {
            if (Element?.Parent == null || Element.Parent.Name != WEF.XmlCAEXSchema.XName(Element, nameof(ObjectType.NominalScaledType)))
                return null;
            var values = (Element.Parent.CreateCAEXWrapper() as NominalScaledTypeType)?.ValueAttributes
                .Select(v => (object)v.Value)
                .GroupBy(i => i)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key);
            // values is null when the parent does not wrap as NominalScaledTypeType, so an empty
            // array is searched instead.
            return (values ?? Array.Empty<object>()).Contains(RequiredValue) ? "all nominal values must be different" : null;

        }
    }
}
