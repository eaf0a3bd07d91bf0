namespace Aml.Tools.Licensing.Model;

using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// The products and their keys, stored as a .key.json file: {"Products":[{"Name", "Version",
/// "PublicKey", "PrivateKey"}]}.
/// </summary>
public class ProductCatalog
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    [JsonRequired]
    public List<Product> Products { get; set; } = [];

    public void Add(Product product) => Products.Add(product);

    public void Save(string path) => File.WriteAllText(path, JsonSerializer.Serialize(this, Options));

    /// <summary>
    /// Null when the file holds no catalog.
    /// </summary>
    public static ProductCatalog Load(string path)
    {
        using var stream = File.OpenRead(path);
        return Load(stream);
    }

    /// <summary>
    /// Reads the whole stream, from its start where it can seek. Null when there is no stream or
    /// it holds no catalog.
    /// </summary>
    public static ProductCatalog Load(Stream stream)
    {
        if (stream is null)
        {
            return null;
        }
        if (stream.CanSeek)
        {
            stream.Seek(0, SeekOrigin.Begin);
        }
        try
        {
            var catalog = JsonSerializer.Deserialize<ProductCatalog>(stream);
            return catalog?.Products is null ? null : catalog;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
