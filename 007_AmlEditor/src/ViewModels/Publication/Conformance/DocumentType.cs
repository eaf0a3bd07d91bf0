using System;

namespace Aml.Editor.ViewModels.Publication.Conformance;

/// <summary>
/// Enumeration of document types.
/// </summary>
[Flags]
public enum DocumentTypeEnum
{
    /// <summary>
    /// Flag values are powers of two so several document types can be combined; None, being zero,
    /// is never set as a flag within a combination.
    /// </summary>
    None = 0,
    Library = 1,
    LibraryCollection = 2,
    Example = 4
}   // public enum DocumentTypeEnum

/// <summary>
/// Enumeration of comparision review results.
/// </summary>
[Flags]
public enum ReviewResultEnum
{
    /// <summary>
    /// Bit value 2 is unused.
    /// </summary>
    Verified = 0b00000001,      // 1
    Hint = 0b00000100,          // 4
    Warning = Hint,
    Recommendation = Hint,
    Error = 0b00001000,         // 8
    Unverified = 0b00010000,    // 16
    /// <summary>
    /// Invalid is the bit union of Error and Unverified (8 | 16 = 24), so a test for Invalid with
    /// HasFlag is true only when both bits are set.
    /// </summary>
    Invalid = 0b00011000,       // 24
}   // public enum ReviewResultEnum
