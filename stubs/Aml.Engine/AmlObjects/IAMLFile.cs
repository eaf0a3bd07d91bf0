// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.AmlObjects
{
    /// <summary>
    /// An AML file: a CAEX document (.aml) or an AutomationML container (.amlx).
    /// </summary>
    public interface IAMLFile : IDisposable
    {
    }
}
