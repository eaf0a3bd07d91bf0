// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.AmlObjects
{
    /// <summary>
    /// MIME types of external data.
    /// </summary>
    public static class MimeType
    {
        /// <summary>
        /// MIME types of the file extensions that external data of AutomationML documents has.
        /// </summary>
        public static class MimeTypeMap
        {
            private static readonly (string Extension, string MimeType)[] Map =
            {
                (".aml", "model/vnd.automationml+xml"), (".amlx", "application/automationml-amlx+zip"), (".dae", "model/vnd.collada+xml"),
                (".xml", "text/xml"), (".xml", "application/xml"), (".xsd", "text/xml"), (".txt", "text/plain"), (".csv", "text/csv"), (".htm", "text/html"), (".html", "text/html"),
                (".json", "application/json"), (".pdf", "application/pdf"), (".zip", "application/zip"), (".png", "image/png"), (".jpg", "image/jpeg"), (".jpeg", "image/jpeg"),
                (".gif", "image/gif"), (".bmp", "image/bmp"), (".svg", "image/svg+xml"), (".tif", "image/tiff"), (".tiff", "image/tiff"), (".ico", "image/x-icon"),
                (".stp", "model/step"), (".step", "model/step"), (".stl", "model/stl"), (".igs", "model/iges"), (".iges", "model/iges"), (".wrl", "model/vrml"),
                (".mp4", "video/mp4"), (".doc", "application/msword"), (".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document"),
                (".xls", "application/vnd.ms-excel"), (".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"),
            };

            /// <summary>
            /// The MIME types of a file extension (with or without its dot); application/octet-stream
            /// for an unknown one.
            /// </summary>
            public static string[] GetMimeType(string extension)
            {
                var key = "." + (extension ?? string.Empty).TrimStart('.').ToLowerInvariant();
                var types = Map.Where(m => m.Extension == key).Select(m => m.MimeType).ToArray();
                return types.Length > 0 ? types : new[] { "application/octet-stream" };
            }

            /// <summary>
            /// The file extensions (with their dot) of a MIME type, or null for an unknown one.
            /// </summary>
            public static string[] GetExtension(string mimeType)
            {
                var extensions = Map.Where(m => string.Equals(m.MimeType, mimeType?.Trim(), StringComparison.OrdinalIgnoreCase)).Select(m => m.Extension).ToArray();
                return extensions.Length > 0 ? extensions : null;
            }
        }
    }
}
