/*
 * Exposes a read-only name, as the pou, step, transition and variable wrappers do.
 */
namespace Aml.Engine.PLCopen
{

    public interface INamed
    {
        string name { get; }
    }
}
