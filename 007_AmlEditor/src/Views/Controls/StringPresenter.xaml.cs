using System.Windows;
using System.Windows.Controls;
using Aml.Editor.ViewModels;
using ICSharpCode.AvalonEdit.Document;

namespace Aml.Editor.Views.Controls;

/// <summary>
/// Line handling job descriptions.
/// </summary>
public enum LineHandlingEnum
{
    /// <summary>
    /// The lowercase member names are used as they stand; renaming them changes their ToString
    /// text.
    /// </summary>
    none,
    endOfLine,
    temporaryEOL
}   // public enum LineHandlingEnum

/// <summary>
/// XML code blocks identification.
/// </summary>
public enum StringStyleEnum
{
    /// <summary>
    /// none is the default value (0) for a style that was never assigned.
    /// </summary>
    none,
    normal,
    label,
    header1,
    errorHeader,
    errorText,
    stats
}
