/*
 * WebDAV library service that registers itself under IAMLLibraryService and accepts only HTTPS
 * server profiles, keeping every file operation of WebDAVClient.
 */
using Aml.Engine.Services.Interfaces;
using Aml.Engine.Services.Model;
using System;
using System.Threading.Tasks;

namespace Aml.Engine.Services.LibraryService
{
    public class WebDAVHttpsClient : WebDAVClient
    {
        public static WebDAVHttpsClient Register()
        {
            var result = new WebDAVHttpsClient();
            ServiceLocator.Register<IAMLLibraryService>(result);
            return result;
        }

        public override async Task<bool> RegisterServerProfileAsync(AMLLibraryServerProfile server)
        {
            // Any other protocol returns false before SetServerAsync.
            var ok = (server.NetworkProtocol == NetworkProtocolEnum.HTTPS);
            if (ok)
                ok = await SetServerAsync(server);
            return ok;
        }

    }
}
