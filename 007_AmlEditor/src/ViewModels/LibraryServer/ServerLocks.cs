/*
 * Keeps a list of per-service access-rights locks and persists it as indented JSON in Locks.json
 * in the server profile folder; Save writes the whole list, Load reads it back, and Delete removes
 * the file.
 */
using System.IO;
using System.Text.Json;
using Aml.Editor.Util;
using Aml.Engine.Services.Model;

namespace Aml.Editor.ViewModels.LibraryServer;

public class ServerLocks
{
    private static readonly JsonSerializerOptions _options = new()
    {
        WriteIndented = true
    };

    public string Serialize()
    {
        return JsonSerializer.Serialize(this, _options);
    }

    public void Save()
    {
        File.WriteAllText(Path.Combine(AMLUtils.ServerProfileFolder, "Locks.json"), Serialize());
    }

    /// <summary>
    /// Starts empty, so a new instance serializes with an empty Locks array.
    /// </summary>
    public List<ServerLock> Locks { get; set; } = [];

    public static ServerLocks? LoadFromString(string jsonString)
    {
        return JsonSerializer.Deserialize<ServerLocks>(jsonString);
    }

    public static ServerLocks? LoadFromFile(string filePath)
    {
        return LoadFromString(File.ReadAllText(filePath));
    }

    public static ServerLocks? Load()
    {
        var filePath = Path.Combine(AMLUtils.ServerProfileFolder, "Locks.json");
        // A missing file yields null rather than an empty list, so callers must handle null.
        if (!File.Exists(filePath))
        {
            return null;
        }

        return LoadFromFile(filePath);
    }

    public static void Delete()
    {
        var filePath = Path.Combine(AMLUtils.ServerProfileFolder, "Locks.json");
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }
    }
}

public class ServerLock
{
    public string? ServiceName { get; set; }

    public AccessRightsEnum AccessRights {get;set;}
}
