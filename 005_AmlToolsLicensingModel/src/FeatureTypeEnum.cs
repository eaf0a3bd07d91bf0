/*
 * Lists the licensable features, each with a Description text; members have no explicit values, so
 * they are numbered from 0 in declaration order.
 */
namespace Aml.Tools.Licensing.Model;

using Aml.Engine.Resources;
using System.ComponentModel;

/// <summary>
/// TypeDescriptor-based conversion of this enum uses EnumDescriptionTypeConverter instead of the
/// default enum converter.
/// </summary>
[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum FeatureTypeEnum
{
    [Description("The main license model, summarizing the features")]
    LicenseModel,
    [Description("Allow publication on AML server")]
    AllowAMLServerPublication,
    [Description("Allow publication on local server")]
    AllowLocalServerPublication,
    [Description("Maximal number of file service profiles with write access rights")]
    WriteServiceProfilesCount,
    [Description("Maximal number of internal elements in a document")]
    MaxInternalElementCount,
    [Description("Maximal number of classes and types in a document")]
    MaxClassesCount,
    [Description("Maximal number of libraries per library type in a document")]
    MaxEditLibTypesCount,
    [Description("Unidentified feature")]
    Unknown,
    /// <summary>
    /// Unknown is 7, and AMLEditor (8) and AMLValidator (9) follow it; inserting a member earlier
    /// would shift these values.
    /// </summary>
    [Description("Allow use of the AML editor")]
    AMLEditor,
    [Description("Allow use of the AML validator")]
    AMLValidator,
}
