// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Catalogue;
using Aml.Engine.Resources.Files;
using Aml.Engine.Services.Model;

namespace Aml.Engine.Services.Interfaces
{
    /// <summary>
    /// A client of an AML library server: the folders of a server profile, their documents, the
    /// library catalogue and the class repositories.
    /// </summary>
    public interface IAMLLibraryService : IAMLService
    {
        /// <summary>
        /// The reason of the last failed request, or empty.
        /// </summary>
        string ResponseMessage { get; }

        Task<bool> RegisterServerProfileAsync(AMLLibraryServerProfile server);

        Task<(bool success, string message)> CheckDataConnection(AMLLibraryServerDataProfile data);

        Task<List<AMLFileMetaModel>> GetDocumentsAsync(AMLLibraryServerDataProfile data);

        Task<IAMLFile> LoadAMLFileAsync(AMLFileMetaModel fileModel);

        Task<PublicLibraryCatalog> LoadLibraryCatalogAsync(AMLLibraryServerDataProfile data);

        Task<IClassRepository> LoadClassRepositoryAsync(AMLLibraryServerDataProfile data, ClassRepositoryEnum repositoryType);

        string FileUri(AMLLibraryServerDataProfile data, string fileName);

        Task<Stream> GetStreamAsync(string url);

        Task<Stream> GetStreamAsync(AMLLibraryServerDataProfile data, string filename = "");

        Task<(bool success, string message)> PutStreamAsync(AMLLibraryServerDataProfile data, string fileName, Stream fileStream, bool exchange = false);

        Task<(bool success, string message)> UploadAMLDocumentAsync(AMLLibraryServerDataProfile data, CAEXDocument amlDocument, bool replace);

        Task<(bool success, string message)> DeleteAsync(AMLLibraryServerDataProfile data, string fileName, bool backup);

        Task<(bool success, string message)> RestoreAsync(AMLLibraryServerDataProfile data, string fileName);
    }
}
