// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves.
namespace Aml.Engine.CAEX
{
    /// <summary>
    /// A CAEX document.
    /// </summary>
    public class CAEXDocument
    {
    }
}
