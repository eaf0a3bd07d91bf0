namespace Aml.Tools.Licensing.Model;

using System.Globalization;

/// <summary>
/// A product feature of a licence. A number as value limits the feature to that count;
/// true or false allows or forbids it.
/// </summary>
public class Feature
{
    public Feature(FeatureTypeEnum featureType, string value)
    {
        FeatureType = featureType;
        Value = value;
    }

    public FeatureTypeEnum FeatureType { get; }

    public string Value { get; }

    public bool IsLimited => int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _);

    /// <summary>
    /// The count a limited feature allows; a feature without a limit allows any count.
    /// </summary>
    public int MaxCount => int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var count) ? count : int.MaxValue;

    public bool IsAllowed => bool.TryParse(Value, out var allowed) && allowed;
}
