// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.Services.Interfaces
{
    /// <summary>
    /// A service that the service locator registers and hands out.
    /// </summary>
    public interface IAMLService
    {
    }
}
