// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.Services.Model
{
    /// <summary>
    /// How a library server is reached. The editor picks the client by its names (WebDAV,
    /// WebDAVHttps, File) and each client accepts a profile by the library's names (HTTP, HTTPS,
    /// Cifs): both name the same three ways.
    /// </summary>
    public enum NetworkProtocolEnum
    {
        HTTP,
        HTTPS,
        Cifs,
        AMLFileServer,
        WebDAV = HTTP,
        WebDAVHttps = HTTPS,
        File = Cifs
    }
}
