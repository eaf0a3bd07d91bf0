// Stand-in for the licence library (Portable.Licensing), which no registry here serves: a plain stand-in whose validation always fails.
namespace Portable.Licensing
{
    /// <summary>
    /// The type a licence file states.
    /// </summary>
    public enum LicenseType
    {
        Standard,
    }
}
