// Stand-in for the licence library (Portable.Licensing), which no registry here serves: a plain stand-in whose validation always fails.
namespace Portable.Licensing.Validation
{
    /// <summary>
    /// Why a licence did not validate, and what the user can do about it.
    /// </summary>
    public class ValidationFailure
    {
        public string Message { get; init; }

        public string HowToResolve { get; init; }
    }
}
