/*
 * Exposes one value of a CAEX attribute-like owner to a property grid as a PropertyDescriptor, so
 * that the grid reads and writes that value through GetValue and SetValue on the wrapped
 * CaexValue. The display name and description come from the DisplayName and Description attributes
 * on the owner's property with the same name. They are cached per name in a static dictionary
 * filled by the constructor, and the description is extended with a paragraph chosen by the
 * value's XML type code. GetValue decodes the stored value, reshapes Base64 and URI values for
 * display, switches the multi-line editor flag and records a validation message in Error. SetValue
 * validates before it encodes. ResetValue is used as an action: for string types it toggles the
 * multi-line editor, and for URI values it opens a reference editor dialog and writes back the
 * chosen result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Schema;
using Aml.Editor.ViewModels.ExternalDataEditors;
using AnyReference = Aml.Editor.ViewModels.ExternalDataEditors.AnyReference;
using ColladaReference = Aml.Editor.ViewModels.ExternalDataEditors.ColladaReference;
using PlcOpenReferences = Aml.Editor.ViewModels.ExternalDataEditors.PlcOpenReferences;

using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Schema;

using Convert = System.Convert;
using Uri = System.Uri;
using XsdDataTypes = Aml.Engine.Resources.XsdDataTypes;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    /// <summary>
    /// The component argument passed to GetValue, SetValue and ResetValue is never used to find the
    /// value; all reads and writes go through CaexValue. PropertyChanged is raised only from the
    /// MultiLineEditor setter.
    /// </summary>
    public class CAEXElementValueProperty : PropertyDescriptor, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances and keyed only by the descriptor Name. The first owner type seen
        /// for a name therefore decides the display name and description for every later owner with
        /// the same value name.
        /// </summary>
        private static readonly Dictionary<string, (string description, string displayName)> _metaData = [];
        /// <summary>
        /// Set once in the constructor. It makes the value read-only unless the owner is a list
        /// attribute or has an unsupported data type, because those two cases are read-only anyway.
        /// </summary>
        private readonly bool _isDerived;
        /// <summary>
        /// Holds the requested multi-line state only; the public getter also requires a String or
        /// NormalizedString type code.
        /// </summary>
        private bool _multiLineEditor;

        /// <summary>
        /// The descriptor name is the value's ValueAttributeName, and SetMetaData uses it to look
        /// up a property of that name on owner. Owner must be assigned before SetMetaData runs,
        /// because SetMetaData reads Owner.GetType().
        /// </summary>
        public CAEXElementValueProperty(IAttributeValueType owner, CaexValue caexValue, bool isDerived, params Attribute[] attributes) : base(
            caexValue.ValueAttributeName, attributes)
        {
            Owner = owner;
            CaexValue = caexValue;
            SetMetaData();
            _isDerived = isDerived;
        }

        public override Type ComponentType => typeof(CAEXCustomTypeAttributeEditor);

        /// <summary>
        /// Builds the tooltip from the cached description, then a blank line, then one explanatory
        /// paragraph for the value's XmlTypeCode. A type code without a case adds nothing after the
        /// blank line. For example, a Boolean value yields the cached description, an empty line
        /// and the sentence about true and false. The dictionary lookup cannot miss, because the
        /// constructor always caches Name.
        /// </summary>
        public override string Description
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(_metaData[Name].description);
                XmlTypeCode code = CaexValue.TypeCodeOfAttribute;
                sb.AppendLine();
                switch (code)
                {
                    // None means the owner declares no data type, so the value is edited as free
                    // text.
                    case XmlTypeCode.None:
                        sb.AppendLine("Any string is accepted, because no datatype is defined.");
                        break;
                    case XmlTypeCode.Byte:
                        sb.AppendLine("The value space of 'xs:byte' includes the integers between -128 and 127 —the signed values that can fit in a word of 8 bits.");
                        break;
                    case XmlTypeCode.UnsignedByte:
                        sb.AppendLine("The value space of 'xs:unsignedByte' is the range of integers between 0 and 255 —the unsigned values that can fit in a word of 8 bits.");
                        break;
                    case XmlTypeCode.AnyUri:
                        sb.AppendLine("Its value space includes the URIs defined by RFCs 2396 and 2732.");
                        break;
                    case XmlTypeCode.Base64Binary:
                        sb.AppendLine("The value space of 'xs:base64Binary' is the set of arbitrary binary contents. Its lexical space is the same set after base64 coding. This coding is described in Section 6.8 of RFC 2045.");
                        sb.AppendLine("HINT:It is possible to enter the encoded value as a string representation.");
                        break;
                    case XmlTypeCode.Boolean:
                        sb.AppendLine("The value space of 'xs:boolean' is true and false.");
                        break;
                    case XmlTypeCode.Date:
                        sb.AppendLine("This datatype is modelled after the calendar dates defined in Chapter 5.2.1 of ISO (International Organization for Standardization) 8601. Its value space is the set of Gregorian calendar dates as defined by this standard; i.e., a one-day-long period of time. ");
                        break;
                    case XmlTypeCode.DateTime:
                        sb.AppendLine("This datatype describes instances identified by the combination of a date and a time. Its value space is described as a combination of date and time of day in Chapter 5.4 of ISO 8601.");
                        break;
                    case XmlTypeCode.Decimal:
                        sb.AppendLine("'xs:decimal' is the datatype that represents the set of all decimal numbers with arbitrary lengths. Valid values include: 123.456, +1234.456, -1234.456, -.456, or -456.");
                        break;
                    case XmlTypeCode.Double:
                        sb.AppendLine("The value space of 'xs:double' is double (64 bits) floating-point numbers as defined by the IEEE (Institute of Electrical and Electronic Engineers). This datatype differentiates positive (0) and negative (-0) zeros, and includes the special values -INF (negative infinity), INF (positive infinity) and NaN (Not a Number). Note that the lexical spaces of 'xs:float' and 'xs:double' are exactly the same; the only difference is the precision used to convert the values in the value space. Valid values include: 123.456, +1234.456, -1.2344e56, -.45E-6, INF, -INF, or NaN.");
                        break;
                    case XmlTypeCode.Duration:
                        sb.AppendLine("Duration may be expressed using all the parts of a date-time (from year to fractions of second) and are, therefore, defined as a six-dimensional space. The lexical space of 'xs:duration' is the format defined by ISO 8601 under the form: 'PnYnMnDTnHnMnS', but here no lexical input is accepted. Here however no lexical input is accepted but a formatted numerical input. The lexical form is encoded during the transfer into the xml document. ");
                        break;
                    case XmlTypeCode.Float:
                        sb.AppendLine("The value space of 'xs:float' is 'float', 32-bit floating-point numbers as defined by the IEEE. The lexical space uses a decimal format with optional scientific notation. This datatype differentiates positive (0) and negative (-0) zeros, and includes the special values -INF (negative infinity), INF (positive infinity), and NaN (Not a Number). Note that the lexical spaces of 'xs:float' and 'xs:double' are exactly the same; the only difference is the precision used to convert the values in the value space. Valid values include: 123.456, +1234.456, -1.2344e56, -.45E-6, INF, -INF, and NaN.");
                        break;
                    case XmlTypeCode.GDay:
                        sb.AppendLine("The value space of 'xs:gDay' is the period of one calendar day recurring each calendar month (such as the third day of the month). The period (one month) and the duration (one day) are fixed.");
                        break;
                    case XmlTypeCode.GMonth:
                        sb.AppendLine("The value space of 'xs:gMonth' is the period of one calendar month recurring each calendar year (such as the month of April). The period (one year) and the duration (one month) are fixed.");
                        break;
                    case XmlTypeCode.GMonthDay:
                        sb.AppendLine("The value space of 'xs:gMonthDay' is the period of one calendar day recurring each calendar year (such as the third of April). The period (one year) and the duration (one day) are fixed.");
                        break;
                    case XmlTypeCode.GYear:
                        sb.AppendLine("The value space of 'xs:gYear' is the period of one calendar year (such as the year 2003). The duration (one year) is fixed.");
                        break;
                    case XmlTypeCode.GYearMonth:
                        sb.AppendLine("The value space of 'xs:gYearMonth' is the period of one calendar month in a specific year (such as the month of February 2002). The duration (one month) is fixed.");
                        break;
                    case XmlTypeCode.HexBinary:
                        sb.AppendLine("The value space of 'xs:hexBinary' defines a way to code binary content as a character string by translating the value of each binary octet into two hexadecimal digits.");
                        sb.AppendLine("HINT:It is possible to enter the encoded value as a string representation.");
                        break;
                    case XmlTypeCode.Id:
                        sb.AppendLine("The purpose of the 'xs:ID' datatype is to define unique identifiers that are global to a document.");
                        break;
                    case XmlTypeCode.Idref:
                        sb.AppendLine("The 'xs:IDREF' datatype defines references to the identifiers defined by the ID datatype.");
                        break;
                    case XmlTypeCode.Int:
                        sb.AppendLine("The value space of 'xs:int' is the set of common single-size integers (32 bits), the integers between -2147483648 and 2147483647.");
                        break;
                    case XmlTypeCode.Integer:
                        sb.AppendLine("The value space of 'xs:integer' includes the set of all the signed integers, with no restriction on range. HINT:As the AutomaitonML editor uses the numeric datatype 'decimal' for this type only values between -79,228,162,514,264,337,593,543,950,335 and 79,228,162,514,264,337,593,543,950,335 are possible.");
                        break;
                    case XmlTypeCode.Language:
                        sb.AppendLine("The lexical and value spaces of 'xs:language' are the set of language codes defined by RFC 1766. Some valid values for this datatype are: en, en-US, fr, or fr-FR.");
                        break;
                    case XmlTypeCode.Long:
                        sb.AppendLine("The value space of 'xs:long' is the set of common double-size integers (64 bits)—the integers between -9223372036854775808 and 9223372036854775807.");
                        break;
                    case XmlTypeCode.Name:
                        sb.AppendLine("The lexical and value spaces of 'xs:Name' are the tokens (NMTOKEN) that conform to the definition of a name in XML 1.0. Following XML 1.0, those names may contain colons, but no special meaning is attached to them. Another datatype (xs:QName) should be used for qualified names when they use namespace prefixes. Valid values include 'AutomationML', 'Snoopy', and '_1950-10-04_10:00'. Invalid values include '0836217462' (a xs:Name can't start with a number) and 'bold,brash' (commas are forbidden).");
                        break;
                    case XmlTypeCode.NCName:
                        sb.AppendLine("The lexical and value spaces of 'xs:NCName' are the names (Name) that conform to the definition of a NCName in the Recommendation 'Namespaces in XML 1.0.' These are all the XML 1.0 names that don't contain colons.");
                        break;
                    case XmlTypeCode.NegativeInteger:
                        sb.AppendLine("The value space of 'xs:negativeInteger' includes the set of all the strictly negative integers (excluding zero), with no restriction of range. HINT:As the AutomaitonML editor uses the numeric datatype 'decimal' for this type only values between -79,228,162,514,264,337,593,543,950,335 and -1 are possible.");
                        break;
                    case XmlTypeCode.NmToken:
                        sb.AppendLine("The lexical and value spaces of 'xs:NMTOKEN' are the set of XML 1.0 name tokens, tokens composed of characters, digits, period, colons, hyphens, and the characters defined by Unicode. Spaces and commas are forbidden.");
                        break;
                    case XmlTypeCode.NonNegativeInteger:
                        sb.AppendLine("The value space of 'xs:nonNegativeInteger' includes the set of all the integers greater than or equal to zero, with no restriction of range. HINT:As the AutomaitonML editor uses the numeric datatype 'decimal' for this type only values between 0 and 79,228,162,514,264,337,593,543,950,335 are possible.");
                        break;
                    case XmlTypeCode.NonPositiveInteger:
                        sb.AppendLine("The value space of 'xs:nonPositiveInteger' includes the set of all the integers less than or equal to zero, with no restriction of range. HINT:As the AutomaitonML editor uses the numeric datatype 'decimal' for this type only values between -79,228,162,514,264,337,593,543,950,335 and 0 are possible.");
                        break;
                    case XmlTypeCode.NormalizedString:
                        sb.AppendLine("The lexical space of 'xs:normalizedString' is unconstrained (any valid XML character may be used). Its value space is the set of strings after whitespace replacement—i.e., after any occurrence of #x9 (tab), #xA (linefeed), and #xD (carriage return) have been replaced by an occurrence of #x20 (space) without any whitespace collapsing.");
                        break;
                    case XmlTypeCode.PositiveInteger:
                        sb.AppendLine("The value space of 'xs:positiveInteger' includes the set of the strictly positive integers (excluding zero), with no restriction of range. ");
                        break;
                    case XmlTypeCode.QName:
                        sb.AppendLine("The lexical space of 'xs:QName' is a qualified name according to Namespaces in XML. It is a local name (which is an xs:NCName) with an optional prefix (itself an xs:NCName), separated by a colon. The prefix is declared a namespace prefix in the scope of the element carrying the value. Its value space comprises the pairs (namespace URI, local name) in which the namespace URI is the URI associated to the prefix in the namespace declaration.");
                        break;
                    case XmlTypeCode.Short:
                        sb.AppendLine("The value space of 'xs:short' is the set of common short integers (16 bits)—the integers between -32768 and 32767.");
                        break;
                    case XmlTypeCode.String:
                        sb.AppendLine("The lexical and value spaces of 'xs:string' are the set of all possible strings composed of any character allowed in a XML 1.0 document without any treatment done on whitespace. When whitespace isn't significant, 'xs:token' is preferred.");
                        break;
                    case XmlTypeCode.Text:
                        sb.AppendLine("The lexical and value spaces of 'xs:string' are the set of all possible strings composed of any character allowed in a XML 1.0 document without any treatment done on whitespace. When whitespace isn't significant, 'xs:token' is preferred.");
                        break;
                    case XmlTypeCode.Time:
                        sb.AppendLine("The lexical space of 'xs:time' is identical to the time part of 'xs:dateTime' (hh:mm:ss[Z|(+|-)hh:mm]), and its value space is the set of points in time recurring daily.");
                        break;
                    case XmlTypeCode.Token:
                        sb.AppendLine("The lexical and value spaces of 'xs:token' are the sets of all strings after whitespace replacement; i.e., after any occurrence of #x9 (tab), #xA (linefeed), or #xD (carriage return).These are replaced by an occurrence of #x20 (space) and collapsing. Collapsing is when contiguous occurrences of spaces are replaced by a single space, and leading and trailing spaces are removed. More simply, 'xs:token' is the most appropriate datatype to use for strings that don't care about whitespace.");
                        break;
                    case XmlTypeCode.UnsignedInt:
                        sb.AppendLine("The value space of 'xs:unsignedInt' is the range of integers between 0 and 4294967295—the unsigned values that can fit in a word of 32 bits.");
                        break;
                    case XmlTypeCode.UnsignedLong:
                        sb.AppendLine("The value space of 'xs:unsignedLong' is the range of integers between 0 and 18446744073709551615—the unsigned values that can fit in a word of 64 bits. ");
                        break;
                    case XmlTypeCode.UnsignedShort:
                        sb.AppendLine("The value space of 'xs:unsignedShort' is the range of integers between 0 and 65535—the unsigned values that can fit in a word of 16 bits. ");
                        break;
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Taken from the DisplayNameAttribute on the owner's same-named property. It is an empty
        /// string when that property or attribute is absent.
        /// </summary>
        public override string DisplayName => _metaData[Name].displayName;
        /// <summary>
        /// True only when the owner's CAEX parent is an ExternalInterface that the interface class
        /// library classifies as COLLADA. Any other parent, including null, gives false.
        /// </summary>
        public bool IsColladaReference
        {
            get
            {
                InterfaceClassType icType = Owner.CAEXParent as ExternalInterfaceType;
                if (icType != null)
                {
                    return AutomationMLInterfaceClassLib.IsCOLLADAInterface(icType);
                }
                return false;
            }
        }

        /// <summary>
        /// The same test as IsColladaReference, but for PLCopen XML interfaces. ResetValue checks
        /// this one first, so an interface matching both is edited as a PLCopen reference.
        /// </summary>
        public bool IsPLCOpenReference
        {
            get
            {
                InterfaceClassType icType = Owner.CAEXParent as ExternalInterfaceType;
                if (icType != null)
                {
                    return AutomationMLInterfaceClassLib.IsPLCopenXMLInterface(icType);
                }
                return false;
            }
        }

        /// <summary>
        /// List attributes are always read-only. Otherwise the ENTITIES, ENTITY and NMTOKENS data
        /// types are read-only, and any other type is read-only exactly when the value is derived.
        /// For example, a non-list owner with an xs:string type and isDerived false is editable.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                if (Owner is AttributeType at && at.IsListAttribute())
                {
                    return true;
                }
                if (!HasUnsupportedDataType)
                    return _isDerived;
                return true;
            }
        }

        public IAttributeValueType Owner { get; }
        public CaexValue CaexValue { get; }

        /// <summary>
        /// Maps the type code to a CLR type through the AttributeType extension, and falls back to
        /// string when no data type is declared. ResetValue opens its dialog only when this returns
        /// typeof(Uri). GetValue re-encodes Base64 only when this returns string.
        /// </summary>
        public override Type PropertyType
        {
            get
            {
                XmlTypeCode code = CaexValue.TypeCodeOfAttribute;
                if (code != XmlTypeCode.None)
                    return code.AttributeType();
                return typeof(string);
            }
        }

        [Browsable(false)]
        public string XSDDate => Owner.AttributeDataType;

        /// <summary>
        /// Data types that have no editor support; any of them makes IsReadOnly true.
        /// </summary>
        public bool HasUnsupportedDataType => XSDDate == XsdDataTypes.ENTITIESType ||
                                              XSDDate == XsdDataTypes.ENTITYType ||
                                              XSDDate == XsdDataTypes.NMTOKENSType;

        public bool MultiLineEditor
        {
            // Reports true only for String and NormalizedString values, even if the flag was set
            // while another type applied.
            get => _multiLineEditor && CaexValue.TypeCodeOfAttribute is XmlTypeCode.String or XmlTypeCode.NormalizedString;
            set
            {
                if (_multiLineEditor == value)
                    return;
                // Switching off is refused while the decoded String or NormalizedString value
                // contains a carriage return. The flag then stays true and no event is raised, so
                // multi-line text keeps its multi-line editor.
                if (!value && IsMultiLineStringType && HasWhiteSpace(CaexValue.GetDecodedValue()?.ToString()))
                    return;
                _multiLineEditor = value;
                // Raised only after the stored flag has actually changed, because the early
                // returns above filter out repeated or refused assignments.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MultiLineEditor)));
            }
        }

        /// <summary>
        /// String and NormalizedString are the only type codes that can use the multi-line editor.
        /// </summary>
        private bool IsMultiLineStringType => 
            CaexValue.TypeCodeOfAttribute is XmlTypeCode.String or XmlTypeCode.NormalizedString;

        /// <summary>
        /// Goes through GetValue, which can switch MultiLineEditor and overwrite Error. Reading
        /// this property therefore has the same side effects as a grid read.
        /// </summary>
        public bool HasMultilines => IsMultiLineStringType && HasWhiteSpace(GetValue(null)?.ToString());
        /// <summary>
        /// The validation message from the last GetValue or SetValue that ran validation. It is
        /// null after SetValue(null). It is left unchanged by the Boolean-null and AnyUri paths in
        /// GetValue.
        /// </summary>
        public string Error { get; private set; }
        /// <summary>
        /// Invoked by GetValue each time an AnyUri value is non-null, before the value is returned.
        /// </summary>
        public Action LoadImageAction { get; internal set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reads the attributes of the public property on Owner's runtime type whose name equals
        /// the descriptor name. A missing property or attribute is stored as an empty string. For
        /// example, a property carrying only [DisplayName("Value")] caches ("", "Value").
        /// </summary>
        private void SetMetaData()
        {
            // Returns early when the name is already cached, because the Add call at the end would
            // throw on a duplicate key.
            if (_metaData.TryGetValue(Name, out _))
                return;
            var info = Owner.GetType().GetProperty(Name);
            // Item1 holds the description and Item2 the display name, matching the dictionary's
            // tuple order.
            var item = ("", "");
            if (info != null)
            {
                // Only attributes declared directly on the property are read, because inherit is
                // false. Attribute kinds other than DisplayName and Description are ignored.
                foreach (var attr in info.GetCustomAttributes(false))
                {
                    switch (attr)
                    {
                        case DisplayNameAttribute displayAttr:
                            item.Item2 = displayAttr.DisplayName;
                            break;
                        case DescriptionAttribute descriptionAttr:
                            item.Item1 = descriptionAttr.Description;
                            break;
                    }
                }
            }

            _metaData.Add(Name, item);
        }

        /// <summary>
        /// Always true so that the grid offers its reset command, which ResetValue turns into a
        /// toggle or a dialog.
        /// </summary>
        public override bool CanResetValue(object component) => true;

        /// <summary>
        /// True only for a non-empty string that contains a carriage return. Spaces, tabs and a
        /// lone line feed do not count. For example, "a\r\nb" gives true and "a\nb" gives false.
        /// </summary>
        private static bool HasWhiteSpace(string s)
        {
            return !string.IsNullOrEmpty(s) && s.Contains('\r');
        }

        public override object GetValue(object component)
        {
            var code = CaexValue.TypeCodeOfAttribute;
            object oValue = CaexValue.GetDecodedValue();
            // A missing Boolean value reads as false. It is returned before validation, so Error
            // is left unchanged.
            if (oValue == null && code == XmlTypeCode.Boolean)
            {
                return false;
            }
            // When Base64Binary maps to string, the decoded text is UTF-8 encoded and converted to
            // Base64 for display. For example, "abc" becomes "YWJj".
            if (oValue != null && code == XmlTypeCode.Base64Binary && PropertyType == typeof(string))
            {
                oValue = Convert.ToBase64String(Encoding.UTF8.GetBytes(oValue.ToString()));
            }
            // Reading switches the editor as a side effect. MIME-type attributes are set to
            // single-line. NormalizedString values, and String values containing a carriage
            // return, are set to multi-line. A null or empty value leaves the flag alone. The
            // MultiLineEditor setter may ignore the single-line request when the text holds a
            // carriage return.
            if (IsMultiLineStringType)
            {
                if (oValue is string stringTxt && !string.IsNullOrEmpty(stringTxt))
                {
                    if (Owner is AttributeType at && at.IsMIMEType())
                    {
                        MultiLineEditor = false;
                    }
                    else if (code is XmlTypeCode.NormalizedString ||
                             (code is XmlTypeCode.String && HasWhiteSpace(stringTxt)))
                    {
                        MultiLineEditor = true;
                    }
                }
            }

            // AnyUri values trigger the image loader and are shown unescaped; for example,
            // "a%20b.png" is shown as "a b.png". This return skips the validation below, so Error
            // keeps its previous text.
            if (code == XmlTypeCode.AnyUri && oValue != null)
            {
                LoadImageAction?.Invoke();
                return Uri.UnescapeDataString(oValue.ToString());
            }
            if (oValue != null)
            {
                // Validates the string form of the value for display only. The value is still
                // returned when Error is set.
                Error = CaexValue.IsValidStringValue(oValue.ToString());
            }
            return oValue;
        }

        /// <summary>
        /// Decodes an arbitrary string with the CaexValue, forwarding parseOnly unchanged; the
        /// descriptor's own state is not touched.
        /// </summary>
        public object GetDecodedValue(string value, bool parseOnly = false) => CaexValue.GetDecodedValue(value, parseOnly);

        /// <summary>
        /// Repurposes the grid's reset command. For String and NormalizedString values it toggles
        /// the multi-line editor, which the setter may refuse. For Uri-typed values it opens a
        /// reference editor. For any other type it does nothing.
        /// </summary>
        public override void ResetValue(object component)
        {
            var code = CaexValue.TypeCodeOfAttribute;
            if (code is XmlTypeCode.String or XmlTypeCode.NormalizedString)
            {
                MultiLineEditor = !MultiLineEditor;
                return;
            }

            if (PropertyType != typeof(Uri))
                return;
            // Chooses the editor in this order: a PLCopen interface, then a COLLADA interface,
            // otherwise a generic reference editor. The generic editor is given the value of the
            // parent's first MIME-type attribute when one exists. A parent that holds no
            // attributes leaves the editor null, which ends the reset.
            ExternalDataWithMimeTypeEditorViewModel compositeExternalDataEditorViewModel = null;
            if (IsPLCOpenReference)
            {
                compositeExternalDataEditorViewModel = new PlcOpenReferences(new RefURIAttributeType(Owner.Node));
            }
            else if (IsColladaReference)
            {
                compositeExternalDataEditorViewModel = new ColladaReference(new RefURIAttributeType(Owner.Node));
            }
            else
            {
                if (Owner.CAEXParent is IObjectWithAttributes withAttributesType)
                {
                    AttributeType mimeTypeAttribute = withAttributesType.Attribute
                        .FirstOrDefault(at => at.IsMIMEType()); 
                    compositeExternalDataEditorViewModel = mimeTypeAttribute != null
                        ? new AnyReference(new RefURIAttributeType(Owner.Node), mimeTypeAttribute.Value)
                        : new AnyReference(new RefURIAttributeType(Owner.Node));
                }
            }
            if (compositeExternalDataEditorViewModel == null)
                return;
            // The dialog starts from the value as GetValue shows it, which is unescaped for
            // AnyUri. Null becomes an empty string so that the Equals check below cannot fail on
            // null.
            var val = GetValue(component)?.ToString() ?? "";
            var result = compositeExternalDataEditorViewModel.EditReference(val, Owner.CAEXParent as IObjectWithAttributes, true);
            // An unchanged result, an empty result or a dialog not closed with OK leaves the
            // stored value untouched. Any other result goes through SetValue, which validates it
            // before storing.
            if (val.Equals(result))
                return;
            if (!string.IsNullOrEmpty(result) && compositeExternalDataEditorViewModel.Result == DialogResult.OK)
                SetValue(component, result);
        }

        /// <summary>
        /// Null clears both the stored value and Error without validation. Any other value is first
        /// validated through its string form. On failure only Error is updated and the previous
        /// stored value is kept.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            if (value == null)
            {
                CaexValue.SetEncodedValue(null);
                Error = null;
                return;
            }
            Error = CaexValue.IsValidStringValue(value.ToString());
            if (!string.IsNullOrEmpty(Error))
                return;
            CaexValue.SetEncodedValue(value);
        }

        public override bool ShouldSerializeValue(object component) => true;
    }
}
