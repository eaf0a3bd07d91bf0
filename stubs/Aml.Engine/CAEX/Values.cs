// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// One typed value of a CAEX element (an attribute's Value or DefaultValue, a constraint's
    /// required values): the element holding it, and the attribute whose AttributeDataType gives
    /// its XML schema type.
    /// </summary>
    public class CaexValue
    {
        public CaexValue(XElement parent, XElement valueElement, XElement definingAttribute)
        {
            Parent = parent;
            ValueElement = valueElement;
            ValueAttributeName = valueElement?.Name.LocalName;
            DefiningAttribute = definingAttribute;
        }

        /// <summary>
        /// The value named valueName of the parent (made when a value is set).
        /// </summary>
        public CaexValue(XElement parent, string valueName, XElement definingAttribute)
            : this(parent, string.IsNullOrEmpty(valueName) ? null : parent?.Element(parent.Name.Namespace + valueName), definingAttribute)
        {
            ValueAttributeName = valueName;
        }

        public XElement Parent { get; }

        public XElement ValueElement { get; private set; }

        public string ValueAttributeName { get; }

        public XElement DefiningAttribute { get; }

        /// <summary>
        /// The schema type of an AttributeDataType such as "xs:double"; None when there is none.
        /// </summary>
        public static XmlTypeCode TypeCode(string attributeDataType) => Datatype(attributeDataType)?.TypeCode ?? XmlTypeCode.None;

        internal static XmlSchemaDatatype Datatype(string attributeDataType)
        {
            if (string.IsNullOrWhiteSpace(attributeDataType)) return null;
            var local = attributeDataType.Substring(attributeDataType.IndexOf(':') + 1).Trim();
            return XmlSchemaType.GetBuiltInSimpleType(new XmlQualifiedName(local, XmlSchema.Namespace))?.Datatype;
        }

        private string DataType => DefiningAttribute?.Attribute("AttributeDataType")?.Value;

        public XmlTypeCode TypeCodeOfAttribute => TypeCode(DataType);

        /// <summary>
        /// The value as written, or null.
        /// </summary>
        public string Value
        {
            get => ValueElement?.Value;
            set => SetEncodedValue(value);
        }

        /// <summary>
        /// The decoded default value of the defining attribute, or null.
        /// </summary>
        public object DefaultValue
        {
            get
            {
                var text = DefiningAttribute?.Element(DefiningAttribute.Name.Namespace + "DefaultValue")?.Value;
                return text == null ? null : GetDecodedValue(text, true);
            }
        }

        /// <summary>
        /// Whether the value is text (a string type, or no type).
        /// </summary>
        public bool IsStringValue() => TypeCodeOfAttribute is XmlTypeCode.None or XmlTypeCode.String or XmlTypeCode.NormalizedString or XmlTypeCode.Token or XmlTypeCode.Text;

        /// <summary>
        /// The value decoded to its schema type (a string when it has none or does not parse).
        /// </summary>
        public object GetDecodedValue() => ValueElement == null ? null : GetDecodedValue(ValueElement.Value);

        /// <summary>
        /// The text decoded to the value's schema type. Text that does not parse gives null with
        /// parseOnly and the text itself otherwise.
        /// </summary>
        public object GetDecodedValue(string value, bool parseOnly = false)
        {
            if (value == null) return null;
            var datatype = Datatype(DataType);
            if (datatype == null) return value;
            try
            {
                return datatype.ParseValue(value, new NameTable(), null);
            }
            catch (Exception e) when (e is XmlSchemaException or FormatException or OverflowException)
            {
                return parseOnly ? null : value;
            }
        }

        /// <summary>
        /// Writes the value in the lexical form of its schema type; null removes it.
        /// </summary>
        public void SetEncodedValue(object value)
        {
            if (value == null)
            {
                ValueElement?.Remove();
                ValueElement = null;
                return;
            }
            if (ValueElement == null)
            {
                ValueElement = new XElement(Parent.Name.Namespace + ValueAttributeName);
                Schema.AMLSchemaManager.AddChild(Parent, ValueElement);
            }
            var text = Encoded(value);
            if (ValueElement.Value != text) ValueElement.Value = text;
        }

        /// <summary>
        /// The lexical form of a value; a date or time in that of its schema type (an xs:date as a date).
        /// </summary>
        private string Encoded(object value) => value is DateTime && Datatype(DataType) is { } datatype && datatype.ValueType == typeof(DateTime)
            ? (string)datatype.ChangeType(value, typeof(string))
            : XmlTypeCodeExtensions.Encode(value);

        /// <summary>
        /// Null when the text is a valid value of the schema type, in its lexical form or as the .NET text (current
        /// culture) of a value of the type, as the editor hands values over; else the reason it is not.
        /// </summary>
        public string IsValidStringValue(string value)
        {
            var datatype = Datatype(DataType);
            if (datatype == null || value == null) return null;
            try
            {
                datatype.ParseValue(value, new NameTable(), null);
                return null;
            }
            catch (Exception e) when (e is XmlSchemaException or FormatException or OverflowException)
            {
                return IsValueText(datatype, value) ? null : $"'{value}' is no valid value of type {DataType}: {e.Message}";
            }
        }

        /// <summary>
        /// Whether the text is the .NET text (current culture) of a value of the schema type's CLR type whose lexical
        /// form is valid.
        /// </summary>
        private bool IsValueText(XmlSchemaDatatype datatype, string value)
        {
            try
            {
                var typed = TypeDescriptor.GetConverter(datatype.ValueType).ConvertFromString(null, CultureInfo.CurrentCulture, value);
                datatype.ParseValue(Encoded(typed), new NameTable(), null);
                // Empty text is no value's text, though the date converter reads it as the least date.
                return value.Trim().Length > 0;
            }
            catch (Exception e) when (e is XmlSchemaException or FormatException or OverflowException or ArgumentException or NotSupportedException)
            {
                return false;
            }
        }

        public override bool Equals(object obj) => obj is CaexValue other && other.Parent == Parent && other.ValueAttributeName == ValueAttributeName && other.ValueElement == ValueElement;

        public override int GetHashCode() => HashCode.Combine(Parent, ValueAttributeName, ValueElement);

        public override string ToString() => Value ?? string.Empty;
    }

    /// <summary>
    /// Conversions between XML schema types, CLR types and lexical forms.
    /// </summary>
    public static class XmlTypeCodeExtensions
    {
        /// <summary>
        /// The CLR type that values of the schema type decode to.
        /// </summary>
        public static XmlTypeCode XmlTypeCodeFromSchemaType(this string attributeDataType) => CaexValue.TypeCode(attributeDataType);

        public static Type AttributeType(this XmlTypeCode code)
            => XmlSchemaType.GetBuiltInSimpleType(code)?.Datatype?.ValueType ?? typeof(string);

        /// <summary>
        /// The lexical form of the default (zero, false, empty) value of the schema type.
        /// </summary>
        public static object DefaultEncodedValue(XmlTypeCode code) => code switch
        {
            XmlTypeCode.Boolean => "false",
            XmlTypeCode.Decimal or XmlTypeCode.Double or XmlTypeCode.Float or XmlTypeCode.Integer or XmlTypeCode.Int or XmlTypeCode.Long or XmlTypeCode.Short
                or XmlTypeCode.Byte or XmlTypeCode.UnsignedByte or XmlTypeCode.UnsignedInt or XmlTypeCode.UnsignedLong or XmlTypeCode.UnsignedShort
                or XmlTypeCode.NonNegativeInteger or XmlTypeCode.NonPositiveInteger => "0",
            XmlTypeCode.PositiveInteger => "1",
            XmlTypeCode.NegativeInteger => "-1",
            XmlTypeCode.DateTime => XmlConvert.ToString(DateTime.MinValue, XmlDateTimeSerializationMode.Unspecified),
            XmlTypeCode.Date => "0001-01-01",
            XmlTypeCode.Time => "00:00:00",
            XmlTypeCode.Duration => "PT0S",
            _ => string.Empty,
        };

        /// <summary>
        /// The lexical form of a value.
        /// </summary>
        public static string Encode(object value) => value switch
        {
            null => null,
            string text => text,
            bool b => XmlConvert.ToString(b),
            DateTime date => XmlConvert.ToString(date, XmlDateTimeSerializationMode.RoundtripKind),
            DateTimeOffset date => XmlConvert.ToString(date),
            TimeSpan span => XmlConvert.ToString(span),
            double d => XmlConvert.ToString(d),
            float f => XmlConvert.ToString(f),
            decimal m => XmlConvert.ToString(m),
            IFormattable formattable => formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };
    }

    /// <summary>
    /// The child elements with one tag of an element (those the filter accepts), seen as values of
    /// type T through a converter.
    /// </summary>
    public class ValueSequence<T> : IEnumerable<T>
    {
        /// <summary>
        /// Reads and writes the value of an element.
        /// </summary>
        public class ElementValueConverter<TValue>
        {
            private Func<XElement, TValue> _read;
            private Func<TValue, object> _write;
            private Action<XElement, TValue> _writeElement;

            internal ElementValueConverter(Func<XElement, TValue> read, Action<XElement, TValue> write)
            {
                _read = read;
                _writeElement = write;
            }

            /// <summary>
            /// Reads values with read and writes the object that write gives as the element's text.
            /// </summary>
            public void SetConverters(Func<XElement, TValue> read, Func<TValue, object> write)
            {
                _read = read;
                _write = write;
                _writeElement = null;
            }

            public TValue GetElementValue(XElement element) => element == null ? default : _read(element);

            public void SetElementValue(XElement element, TValue value)
            {
                if (element == null) return;
                if (_writeElement != null)
                {
                    _writeElement(element, value);
                    return;
                }
                var text = XmlTypeCodeExtensions.Encode(_write(value)) ?? string.Empty;
                if (element.Value != text) element.Value = text;
            }
        }

        private readonly Func<XElement, bool> _filter;

        public ValueSequence(XElement owner, string tagName, Func<XElement, bool> filter = null)
        {
            Owner = owner;
            ElementName = owner == null ? tagName : owner.Name.Namespace + tagName;
            _filter = filter ?? (_ => true);
            ValueConverter = new ElementValueConverter<T>(DefaultRead, DefaultWrite);
        }

        internal ValueSequence(XElement owner, string tagName, Func<XElement, bool> filter, Func<XElement, T> read, Action<XElement, T> write) : this(owner, tagName, filter)
        {
            ValueConverter = new ElementValueConverter<T>(read, write);
        }

        private static T DefaultRead(XElement element) => typeof(T) == typeof(string) ? (T)(object)element.Value : default;

        private static void DefaultWrite(XElement element, T value)
        {
            var text = XmlTypeCodeExtensions.Encode(value) ?? string.Empty;
            if (element.Value != text) element.Value = text;
        }

        public XElement Owner { get; }

        public bool IsOwnerDefined => Owner != null;

        public XName ElementName { get; }

        public ElementValueConverter<T> ValueConverter { get; }

        private IEnumerable<XElement> Elements => Owner?.Elements(ElementName).Where(_filter) ?? Enumerable.Empty<XElement>();

        /// <summary>
        /// Each element with its value.
        /// </summary>
        public IEnumerable<(XElement Node, T Value)> ElementAndValues => Elements.ToList().Select(e => (e, ValueConverter.GetElementValue(e)));

        public int IndexOf(XElement element) => Elements.ToList().IndexOf(element);

        /// <summary>
        /// Adds an element with the value after the last element of the sequence (at its schema
        /// place when there is none) and returns it.
        /// </summary>
        public XElement Append(T value)
        {
            var element = new XElement(ElementName);
            var last = Owner.Elements(ElementName).LastOrDefault();
            if (last != null) last.AddAfterSelf(element);
            else Schema.AMLSchemaManager.AddChild(Owner, element);
            ValueConverter.SetElementValue(element, value);
            return element;
        }

        public void RemoveAt(int index) => Elements.ElementAtOrDefault(index)?.Remove();

        /// <summary>
        /// Removes every element of the sequence.
        /// </summary>
        public void Remove() => Elements.ToList().ForEach(e => e.Remove());

        public IEnumerator<T> GetEnumerator() => ElementAndValues.Select(e => e.Value).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A CAEX element with typed values: an attribute (Value, DefaultValue) or a constraint
    /// (its required values), with the attribute whose data type they have.
    /// </summary>
    public interface IAttributeValueType : ICAEXWrapper
    {
        AttributeTypeType AttributeTypeDefiningAttribute { get; }

        string AttributeDataType { get; }

        IList<CaexValue> ValueAttributes { get; }
    }

    public partial class AttributeTypeType : IAttributeValueType
    {
        public AttributeTypeType AttributeTypeDefiningAttribute => this;

        public IList<CaexValue> ValueAttributes => new[] { "Value", "DefaultValue" }.Select(n => new CaexValue(Node, n, Node)).ToList();

        public CaexValue GetCaexValue(string valueName) => ValueAttributes.FirstOrDefault(v => v.ValueAttributeName == valueName);

        /// <summary>
        /// All values of the attribute: its Value (or DefaultValue) elements, one per element.
        /// </summary>
        public IEnumerable<string> Values => Node.Elements(XName("Value")).Select(e => e.Value);

        public bool IsNumericDataType() => CaexValue.TypeCode(AttributeDataType) is XmlTypeCode.Decimal or XmlTypeCode.Double or XmlTypeCode.Float or XmlTypeCode.Integer
            or XmlTypeCode.Int or XmlTypeCode.Long or XmlTypeCode.Short or XmlTypeCode.Byte or XmlTypeCode.UnsignedByte or XmlTypeCode.UnsignedInt or XmlTypeCode.UnsignedLong
            or XmlTypeCode.UnsignedShort or XmlTypeCode.NonNegativeInteger or XmlTypeCode.NonPositiveInteger or XmlTypeCode.PositiveInteger or XmlTypeCode.NegativeInteger;

        public bool IsStringDataType() => CaexValue.TypeCode(AttributeDataType) is XmlTypeCode.String or XmlTypeCode.NormalizedString or XmlTypeCode.Token;

        /// <summary>
        /// Adds a semantic reference to the attribute that the path names.
        /// </summary>
        public RefSemanticType New_RefSemantic(string correspondingAttributePath)
        {
            var reference = RefSemantic.Append();
            reference.CorrespondingAttributePath = correspondingAttributePath;
            return reference;
        }

        /// <summary>
        /// The class at the path (an alias path is followed into the referenced document).
        /// </summary>
        public T FindReferencedClass<T>(string path) where T : CAEXObject => ClassInheritance.Resolve<T>(this, path);
    }

    public partial class AttributeValueRequirementType
    {
        private T NewConstraint<T>(string tag) where T : CAEXWrapper
        {
            Node.Elements().Where(e => e.Name.LocalName is "OrdinalScaledType" or "NominalScaledType" or "UnknownType").Remove();
            return Child(tag, true).CreateCAEXWrapper() as T;
        }

        public NominalScaledTypeType New_NominalType() => NewConstraint<NominalScaledTypeType>("NominalScaledType");

        public OrdinalScaledTypeType New_OrdinalType() => NewConstraint<OrdinalScaledTypeType>("OrdinalScaledType");

        public UnknownTypeType New_UnknownType() => NewConstraint<UnknownTypeType>("UnknownType");
    }

    public partial class ConstraintType
    {
        public abstract IList<CaexValue> ValueAttributes { get; }

        public CaexValue GetCaexValue(string valueName) => ValueAttributes.FirstOrDefault(v => v.ValueAttributeName == valueName);

        /// <summary>
        /// The decoded value with the name (such as "RequiredMinValue"), or null.
        /// </summary>
        public object this[string valueName] => GetCaexValue(valueName)?.GetDecodedValue();
    }

    public partial class OrdinalScaledTypeType
    {
        public override IList<CaexValue> ValueAttributes
            => new[] { "RequiredMaxValue", "RequiredValue", "RequiredMinValue" }.Select(n => new CaexValue(Node, n, AttributeTypeDefiningAttribute?.Node)).ToList();
    }

    public partial class NominalScaledTypeType
    {
        public override IList<CaexValue> ValueAttributes
            => Node.Elements(XName("RequiredValue")).Select(e => new CaexValue(Node, e, AttributeTypeDefiningAttribute?.Node)).ToList();
    }

    public partial class UnknownTypeType
    {
        public override IList<CaexValue> ValueAttributes => new List<CaexValue> { new(Node, "Requirements", null) };
    }
}
