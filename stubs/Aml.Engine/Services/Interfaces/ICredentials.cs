// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.Services.Interfaces
{
    /// <summary>
    /// A user name and password, as a library server profile and each of its data folders hold them.
    /// </summary>
    public interface ICredentials
    {
        string UserName { get; set; }

        string Password { get; set; }
    }
}
