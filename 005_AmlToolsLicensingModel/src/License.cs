namespace Aml.Tools.Licensing.Model;

using Portable.Licensing;
using Portable.Licensing.Validation;

/// <summary>
/// The editor's licence: a licence file read with its product features. The feature named
/// LicenseModel holds the licence model; the additional attribute ProductVersion names the
/// product version whose key signed the licence.
/// </summary>
public class License
{
    private Portable.Licensing.License _license;

    public DateTime? ExpirationDate => _license?.Expiration;

    public LicenseType? OriginalLicenseType => _license?.Type;

    public string ProductVersion =>
        _license != null && _license.AdditionalAttributes.TryGetValue(nameof(ProductVersion), out var version) ? version : null;

    /// <summary>
    /// A licence that names no model, or an unknown one, is a free licence.
    /// </summary>
    public LicenseModelEnum LicenseModel =>
        Enum.TryParse<LicenseModelEnum>(this[FeatureTypeEnum.LicenseModel]?.Value, out var model) ? model : LicenseModelEnum.Free;

    /// <summary>
    /// The features of the licence; a name that is no FeatureTypeEnum member is Unknown.
    /// </summary>
    public IEnumerable<Feature> ProductFeatures =>
        _license?.ProductFeatures.Select(f => new Feature(Enum.TryParse<FeatureTypeEnum>(f.Key, out var type) && Enum.IsDefined(type) ? type : FeatureTypeEnum.Unknown, f.Value)) ?? [];

    /// <summary>
    /// The feature of that type, or null when the licence does not hold it.
    /// </summary>
    public Feature this[FeatureTypeEnum featureType] => ProductFeatures.FirstOrDefault(f => f.FeatureType == featureType);

    /// <summary>
    /// Reads a licence file. On failure the licence read before stays, and errors tells why.
    /// </summary>
    public bool Load(string path, out string errors)
    {
        try
        {
            using var stream = File.OpenRead(path);
            return Load(stream, out errors);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            errors = ex.Message;
            return false;
        }
    }

    public bool Load(Stream stream, out string errors)
    {
        try
        {
            _license = Portable.Licensing.License.Load(stream);
            errors = "";
            return true;
        }
        catch (Exception ex) when (ex is System.Xml.XmlException or FormatException or ArgumentException)
        {
            errors = ex.Message;
            return false;
        }
    }

    public void Save(string path)
    {
        using var stream = File.Create(path);
        _license.Save(stream);
    }

    public IEnumerable<ValidationFailure> Validate(string publicKey) => _license.Validate(publicKey);
}
