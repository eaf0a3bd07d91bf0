/*
 * Ties each value type to an XML Schema built-in type name, stored as the member's
 * DescriptionAttribute text, so the name can be read back through System.ComponentModel. The xs:
 * names cover strings, booleans, numbers, dates and times, binary encodings and XML name and ID
 * types. The last member, Empty, carries "Null" instead of an xs: name.
 */
using System.ComponentModel;

namespace Aml.Editor.ViewModels.PropertyEditor;

/// <summary>
/// Enumeration of property editor value types.
/// </summary>
public enum AttributeDataTypeEnum
{
    /// <summary>
    /// No member sets a value, so each number follows declaration order from 0: xsString is 0,
    /// xsBoolean is 1. Adding or reordering a member shifts every later number, which matters if
    /// values are stored as integers.
    /// </summary>
    [Description("xs:string")] xsString,        
    [Description("xs:boolean")] xsBoolean,      
    [Description("xs:double")] xsDouble,        
    [Description("xs:float")] xsFloat,         
    [Description("xs:int")] xsInt,          
    [Description("xs:long")] xsLong,         
    [Description("xs:short")] xsShort,        
    [Description("xs:anyURI")] xsAnyURI,       
    [Description("xs:dateTime")] xsDateTime,    
    [Description("xs:date")] xsDate,        
    [Description("xs:time")] xsTime,        
    [Description("xs:duration")] xsDuration,    
    [Description("xs:decimal")] xsDecimal,     
    /// <summary>
    /// xs:integer is a separate member from xs:int and xs:long.
    /// </summary>
    [Description("xs:integer")] xsInteger,
    [Description("xs:nonNegativeInteger")] xsNonNegativeInteger, 
    [Description("xs:positiveInteger")] xsPositiveInteger,     
    [Description("xs:nonPositiveInteger")] xsNonPositiveInteger, 
    [Description("xs:negativeInteger")] xsNegativeInteger,    
    [Description("xs:unsignedInt")] xsUnsignedInt,   
    [Description("xs:unsignedLong")] xsUnsignedLong,   
    [Description("xs:unsignedShort")] xsUnsignedShort,   
    [Description("xs:byte")] xsByte,        
    [Description("xs:unsignedByte")] xsUnsignedByte,   
    [Description("xs:hexBinary")] xsHexBinary,    
    [Description("xs:base64Binary")] xsBase64Binary,  
    [Description("xs:gYearMonth")] xsGYearMonth,   
    [Description("xs:gYear")] xsGYear,       
    [Description("xs:gMonthDay")] xsGMonthDay,    
    [Description("xs:gDay")] xsGDay,         
    [Description("xs:gMonth")] xsGMonth,      
    [Description("xs:ID")] xsID,          
    [Description("xs:IDREF")] xsIDREF,       
    [Description("xs:normalizedString")] xsNormalizedString,
    [Description("xs:token")] xsToken,         
    [Description("xs:language")] xsLanguage,      
    [Description("xs:IDREFS")] xsIDREFS,       
    [Description("xs:NMTOKEN")] xsNMTOKEN,      
    [Description("xs:Name")] xsName,        
    [Description("xs:QName")] xsQName,       
    [Description("xs:NCName")] xsNCName,       
    /// <summary>
    /// With 41 members in all, Empty is 40.
    /// </summary>
    [Description("Null")] Empty,         
}
