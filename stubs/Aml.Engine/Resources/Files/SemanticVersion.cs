// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.Resources.Files
{
    /// <summary>
    /// A version MAJOR.MINOR.PATCH with an optional pre-release label after '-', as libraries,
    /// classes and published file names carry it. The numbers stand in Version (PATCH as Build);
    /// versions order by their numbers, and a pre-release comes before the release it labels.
    /// </summary>
    public class SemanticVersion : IComparable<SemanticVersion>, IEquatable<SemanticVersion>
    {
        public SemanticVersion(int major, int minor, int patch, string specialVersion = null)
            : this(new Version(major, minor, patch), specialVersion)
        {
        }

        /// <summary>
        /// The version a text names; the text must parse.
        /// </summary>
        public SemanticVersion(string version)
        {
            if (!TryParse(version, out var parsed))
                throw new ArgumentException($"'{version}' is not a semantic version.", nameof(version));
            Version = parsed.Version;
            SpecialVersion = parsed.SpecialVersion;
        }

        private SemanticVersion(Version version, string specialVersion)
        {
            Version = version;
            SpecialVersion = string.IsNullOrEmpty(specialVersion) ? "" : specialVersion;
        }

        /// <summary>
        /// The numbers: Major, Minor, and the patch as Build (a fourth number, if the text had
        /// one, as Revision).
        /// </summary>
        public Version Version { get; }

        /// <summary>
        /// The pre-release label, or empty.
        /// </summary>
        public string SpecialVersion { get; }

        /// <summary>
        /// Reads a version of two to four numbers, e.g. "2.1" or "1.0.0.0", with an optional
        /// label; missing numbers count as 0.
        /// </summary>
        public static bool TryParse(string value, out SemanticVersion version) => TryParse(value, false, out version);

        /// <summary>
        /// Reads a version of exactly three numbers with an optional label, e.g. "1.2.3-beta".
        /// </summary>
        public static bool TryParseStrict(string value, out SemanticVersion version) => TryParse(value, true, out version);

        private static bool TryParse(string value, bool strict, out SemanticVersion version)
        {
            version = null;
            var text = value?.Trim() ?? "";
            var dash = text.IndexOf('-');
            var numbers = dash < 0 ? text : text[..dash];
            var label = dash < 0 ? "" : text[(dash + 1)..];
            if (dash >= 0 && (label.Length == 0 || !label.All(c => char.IsAsciiLetterOrDigit(c) || c == '-' || c == '.')))
                return false;
            var parts = numbers.Split('.');
            if ((strict ? parts.Length != 3 : parts.Length < 2) || !parts.All(p => p.Length > 0 && p.All(char.IsAsciiDigit))
                || !System.Version.TryParse(numbers, out var number))
                return false;
            version = new SemanticVersion(number.Revision > 0
                ? number : new Version(number.Major, number.Minor, Math.Max(number.Build, 0)), label);
            return true;
        }

        /// <summary>
        /// MAJOR.MINOR.PATCH, a fourth number when it is not 0, and "-label" when there is one.
        /// </summary>
        public string ToNormalizedString()
            => (Version.Revision > 0 ? Version.ToString(4) : Version.ToString(3))
               + (SpecialVersion.Length > 0 ? "-" + SpecialVersion : "");

        public override string ToString() => ToNormalizedString();

        public int CompareTo(SemanticVersion other)
        {
            if (other is null)
                return 1;
            var byNumbers = Version.CompareTo(other.Version);
            if (byNumbers != 0)
                return byNumbers;
            if (SpecialVersion.Length == 0 || other.SpecialVersion.Length == 0)
                return other.SpecialVersion.Length.CompareTo(SpecialVersion.Length);
            return string.Compare(SpecialVersion, other.SpecialVersion, StringComparison.OrdinalIgnoreCase);
        }

        public bool Equals(SemanticVersion other) => CompareTo(other) == 0;

        public override bool Equals(object obj) => obj is SemanticVersion other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Version, SpecialVersion.ToUpperInvariant());

        public static bool operator ==(SemanticVersion a, SemanticVersion b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(SemanticVersion a, SemanticVersion b) => !(a == b);

        public static bool operator <(SemanticVersion a, SemanticVersion b) => Comparer<SemanticVersion>.Default.Compare(a, b) < 0;

        public static bool operator >(SemanticVersion a, SemanticVersion b) => Comparer<SemanticVersion>.Default.Compare(a, b) > 0;

        public static bool operator <=(SemanticVersion a, SemanticVersion b) => Comparer<SemanticVersion>.Default.Compare(a, b) <= 0;

        public static bool operator >=(SemanticVersion a, SemanticVersion b) => Comparer<SemanticVersion>.Default.Compare(a, b) >= 0;
    }
}
