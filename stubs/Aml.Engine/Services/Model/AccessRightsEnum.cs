// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.Services.Model
{
    /// <summary>
    /// What a library server profile may do on its server. The names read_write and WriteAccess
    /// mean the same as Write: each caller uses them to decide whether the profile may write.
    /// </summary>
    public enum AccessRightsEnum
    {
        None,
        Read,
        Write,
        read_write = Write,
        WriteAccess = Write
    }
}
