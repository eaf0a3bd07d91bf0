// Stand-in for the licence library (Portable.Licensing), which no registry here serves: a plain stand-in whose validation always fails.
using System.Xml.Linq;
using Portable.Licensing.Validation;

namespace Portable.Licensing
{
    /// <summary>
    /// A licence file, kept as the XML it was read from so that saving writes it back unchanged:
    /// &lt;License&gt; with Type, Expiration, ProductFeatures and AdditionalAttributes, whose
    /// &lt;Feature name="..."&gt; and &lt;Attribute name="..."&gt; elements hold the values.
    /// This stand-in verifies no signature: every licence fails validation.
    /// </summary>
    public sealed class License
    {
        private readonly XElement _element;

        private License(XElement element)
        {
            if (element.Name != "License")
            {
                throw new FormatException($"The data holds no license but a {element.Name} element.");
            }
            _element = element;
            Type = Enum.Parse<LicenseType>((string)element.Element("Type") ?? "");
            Expiration = (DateTime?)element.Element("Expiration");
            ProductFeatures = ReadValues("ProductFeatures", "Feature");
            AdditionalAttributes = ReadValues("AdditionalAttributes", "Attribute");
        }

        public LicenseType Type { get; }

        public DateTime? Expiration { get; }

        public IReadOnlyDictionary<string, string> ProductFeatures { get; }

        public IReadOnlyDictionary<string, string> AdditionalAttributes { get; }

        public static License Load(Stream stream) => new License(XElement.Load(stream));

        public void Save(Stream stream) => _element.Save(stream);

        /// <summary>
        /// Always yields a failure: no key, date or setting lets a licence pass this stand-in.
        /// </summary>
        public IEnumerable<ValidationFailure> Validate(string publicKey)
        {
            yield return new ValidationFailure
            {
                Message = "The license signature cannot be verified in this build.",
                HowToResolve = "Use a build of the editor that holds the licensing library.",
            };
        }

        private IReadOnlyDictionary<string, string> ReadValues(string group, string item) =>
            (_element.Element(group)?.Elements(item) ?? [])
                .ToDictionary(e => (string)e.Attribute("name"), e => e.Value);
    }
}
