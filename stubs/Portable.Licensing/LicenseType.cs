// Stand-in for the licence library (Portable.Licensing), which no registry here serves.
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
