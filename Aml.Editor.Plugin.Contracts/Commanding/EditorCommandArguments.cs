using System.IO;
using Aml.Engine.CAEX;

namespace Aml.Editor.Plugin.Contracts.Commanding
{
    /// <summary>
    /// The arguments of a command a plug-in has the editor carry out, and what the editor reports
    /// back: whether it was cancelled, its result, and the error it failed with.
    /// </summary>
    public class EditorCommandArguments
    {
        public bool Cancelled { get; set; }

        public Exception Error { get; set; }

        public object Result { get; set; }
    }

    /// <summary>
    /// GetCAEXFile: the editor sets CaexFile to the CAEXFile of its document.
    /// </summary>
    public class GetCAEXFileCommandArguments : EditorCommandArguments
    {
        public CAEXFileType CaexFile { get; set; }
    }

    /// <summary>
    /// OpenFile: the file at FilePath or, without a path, the document in FileContent.
    /// </summary>
    public class OpenFileCommandArguments : EditorCommandArguments
    {
        public Stream FileContent { get; set; }

        public string FilePath { get; set; }
    }

    /// <summary>
    /// ImportFromFile: the libraries of the file at FilePath; a silent import takes the libraries
    /// named in LibraryNames and asks nothing.
    /// </summary>
    public class ImportLibrariesCommandArguments : EditorCommandArguments
    {
        public string FilePath { get; set; }

        public bool IsSilent { get; set; }

        public List<string> LibraryNames { get; set; }
    }
}
