/*
 * Holds a list of archived document names and moves it to and from indented JSON, as text, a UTF-8
 * memory stream or a file.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Aml.Engine.Services.LibraryService;

public class DocumentArchive
{
    public const string FileName = "Archive.json";
    /// <summary>
    /// Shared options so every serialization writes indented JSON.
    /// </summary>
    private static readonly JsonSerializerOptions _options = new()
    {
        WriteIndented = true
    };

    public DocumentArchive()
    {
        ArchivedDocuments = new List<string>();
    }

    public List<string> ArchivedDocuments { get; set; }

    public string Serialize()
    {
        return JsonSerializer.Serialize(this, _options);
    }

    private static Stream ToStream(string value)
    {
        return ToStream(value, Encoding.UTF8);
    }

    private static Stream ToStream(string value, Encoding encoding)
    {
        // A null value becomes an empty stream rather than an exception.
        var bytes = encoding.GetBytes(value ?? string.Empty);

        return new MemoryStream(bytes);
    }

    public Stream SerializeToStream()
    {
        return ToStream(Serialize());
    }

    /// <summary>
    /// A null or empty string returns null rather than an empty archive.
    /// </summary>
    public static DocumentArchive LoadFromString(string jsonString)
    {
        DocumentArchive documentArchive = null;
        if (!string.IsNullOrEmpty(jsonString))
            documentArchive = JsonSerializer.Deserialize<DocumentArchive>(jsonString);

        return documentArchive;
    }

    public static DocumentArchive LoadFromFile(string filePath)
    {
        return LoadFromString(File.ReadAllText(filePath));
    }

    /// <summary>
    /// A null stream returns null; otherwise the JSON is read straight from the stream.
    /// </summary>
    internal static DocumentArchive LoadFromStream(Stream stream)
    {
        DocumentArchive documentArchive = null;
        if (stream != null)
            documentArchive = JsonSerializer.Deserialize<DocumentArchive>(stream);

        return documentArchive;
    }
}
