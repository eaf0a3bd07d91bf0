// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using Aml.Engine.Resources.Files;
using Aml.Engine.Services.Interfaces;

namespace Aml.Engine.Services.Model
{
    /// <summary>
    /// One folder of a library server profile: what it holds, where it lies below the server's
    /// base address, the AutomationML edition it serves, and its own credentials, which stand
    /// before the server's when set.
    /// </summary>
    public class AMLLibraryServerDataProfile : ICredentials
    {
        public AMLLibraryServerDataProfile()
        {
        }

        public AMLLibraryServerDataProfile(AMLFileContentType contentType)
        {
            ContentType = contentType;
        }

        public AMLFileContentType ContentType { get; set; }

        public string Folder { get; set; }

        public AMLEditionEnum AutomationMLEdition { get; set; } = AMLEditionEnum.AMLCurrent;

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// A folder for the current edition serves every edition.
        /// </summary>
        public bool SupportsEdition(AMLEditionEnum edition)
            => AutomationMLEdition == AMLEditionEnum.AMLCurrent || AutomationMLEdition == edition;

        /// <summary>
        /// The name of the backup of a file from a folder of the given content type: the content
        /// type's number in two digits and '_' before the name, so that a backup folder can tell
        /// where each file came from.
        /// </summary>
        public static string BackupFileName(string fileName, AMLFileContentType contentType)
            => $"{(int)contentType:00}_{fileName}";

        /// <summary>
        /// The content type of a file in this folder: in a backup folder the one its backup name
        /// tells, elsewhere the folder's own.
        /// </summary>
        public AMLFileContentType ContentTypeFromFile(string file)
        {
            if (ContentType != AMLFileContentType.Backup)
                return ContentType;
            var name = Path.GetFileName(Uri.UnescapeDataString(file ?? ""));
            return name.Length > 3 && name[2] == '_' && int.TryParse(name[..2], out var type)
                ? (AMLFileContentType)type : AMLFileContentType.Unspecified;
        }
    }
}
