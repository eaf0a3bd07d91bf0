// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves.
namespace Aml.Engine.AmlObjects
{
    /// <summary>
    /// An AML file: a CAEX document (.aml) or an AutomationML container (.amlx).
    /// </summary>
    public interface IAMLFile : IDisposable
    {
        /// <summary>
        /// Releases the file's content; it is not used afterwards.
        /// </summary>
        void Unload();
    }
}
