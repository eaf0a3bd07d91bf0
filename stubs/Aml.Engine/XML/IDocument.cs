// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.XML
{
    /// <summary>
    /// A document the editor holds: a CAEX document or the content of an external data reference.
    /// </summary>
    public interface IDocument
    {
    }
}
