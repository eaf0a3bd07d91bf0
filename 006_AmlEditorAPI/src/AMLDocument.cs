/*
 * Wraps a document's file path and treats it as a container when the path ends in ".amlx",
 * ignoring case.
 */
using System;

namespace Aml.Editor.API
{
    public class AMLDocument
    {
        internal AMLDocument(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

        public bool IsAMLContainer => FilePath != null && FilePath.EndsWith(".amlx", StringComparison.OrdinalIgnoreCase);
    }
}
