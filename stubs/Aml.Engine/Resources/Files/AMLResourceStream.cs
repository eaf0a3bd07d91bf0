// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.Resources.Files
{
    /// <summary>
    /// A downloaded AML file: its content, its kind and its name.
    /// </summary>
    public class AMLResourceStream
    {
        public AMLResourceStream(Stream stream, AMLFileType fileType, string fileName)
        {
            Stream = stream;
            FileType = fileType;
            FileName = fileName;
        }

        public Stream Stream { get; }

        public AMLFileType FileType { get; }

        public string FileName { get; }
    }
}
