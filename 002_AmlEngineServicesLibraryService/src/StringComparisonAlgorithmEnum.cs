namespace Aml.Engine.Services.LibraryService;

/// <summary>
/// Selects how names are compared when matching library entries.
/// </summary>
public enum StringComparisonAlgorithmEnum
{
    /// <summary>
    /// Edit-distance comparison of names.
    /// </summary>
    Levensthein,

    /// <summary>
    /// Fuzzy comparison by how names sound.
    /// </summary>
    PhoneticFuzzy,

    /// <summary>
    /// Names that start with the searched text.
    /// </summary>
    StringMatching
}
