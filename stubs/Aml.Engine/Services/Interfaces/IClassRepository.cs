// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.Services.Interfaces
{
    /// <summary>
    /// An index of the classes of one kind (system unit, role, interface classes or attribute
    /// types) that a library server publishes. The callers cast it to the implementing class.
    /// </summary>
    public interface IClassRepository
    {
    }
}
