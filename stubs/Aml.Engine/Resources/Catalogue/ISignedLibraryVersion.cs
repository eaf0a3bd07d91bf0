// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves.
namespace Aml.Engine.Resources.Catalogue
{
    /// <summary>
    /// A published state of a library with the signature of its document.
    /// </summary>
    public interface ISignedLibraryVersion
    {
        string Signature { get; }
    }
}
