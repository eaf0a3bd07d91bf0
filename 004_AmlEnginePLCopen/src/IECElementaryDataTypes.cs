/*
 * Enumerates IEC 61131-3 data type names for ST, IL and LD, each prefixed IEC_; the concrete types
 * come first, followed by the generic ANY categories.
 */
namespace Aml.Engine.PLCopen
{

    /// <summary>
    /// Acceptable types for data used with ST, IL, LD
    /// </summary>
    public enum IECElementaryDataTypes
    {
        IEC_BOOL,
        IEC_BYTE,
        IEC_WORD,
        IEC_DWORD,
        IEC_LWORD,
        IEC_SINT,
        IEC_INT,
        IEC_DINT,
        IEC_LINT,
        IEC_USINT,
        IEC_UINT,
        IEC_UDINT,
        IEC_ULINT,
        IEC_REAL,
        IEC_LREAL,
        IEC_TIME,
        IEC_DATE,
        IEC_DT,
        IEC_TOD,
        IEC_string,
        IEC_wstring,
        /// <summary>
        /// From here on the members name generic type categories rather than concrete types.
        /// </summary>
        IEC_ANY,
        IEC_ANY_DERIVED,
        IEC_ANY_ELEMENTARY,
        IEC_ANY_MAGNITUDE,
        IEC_ANY_NUM,
        IEC_ANY_REAL,
        IEC_ANY_INT,
        IEC_ANY_BIT,
        IEC_ANY_STRING,
        IEC_ANY_DATE
    }
}
