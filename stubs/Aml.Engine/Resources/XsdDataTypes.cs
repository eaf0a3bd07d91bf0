// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.Resources
{
    /// <summary>
    /// XML schema data types as attributes name them in AttributeDataType.
    /// </summary>
    public static class XsdDataTypes
    {
        public const string ENTITIESType = "xs:ENTITIES";
        public const string ENTITYType = "xs:ENTITY";
        public const string NMTOKENSType = "xs:NMTOKENS";
    }
}
