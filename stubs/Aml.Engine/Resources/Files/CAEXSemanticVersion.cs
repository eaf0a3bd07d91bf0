// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
// The semantic version of a CAEX object, which the editor reaches through Aml.Engine.CAEX.Extensions.
using Aml.Engine.Resources.Files;

namespace Aml.Engine.CAEX.Extensions
{
    public static class CAEXSemanticVersion
    {
        /// <summary>
        /// The object's Version read as a semantic version; when it has none or it does not
        /// read as one, the default version read the same way, or null.
        /// </summary>
        public static SemanticVersion SemanticVersion(this ICAEXWrapper caex, string defaultVersion = null)
        {
            var version = caex switch
            {
                CAEXBasicObject basic => basic.Version,
                IClassWithBaseClassReference caexClass => caexClass.Version,
                _ => null
            };
            return Resources.Files.SemanticVersion.TryParse(version, out var semanticVersion)
                   || Resources.Files.SemanticVersion.TryParse(defaultVersion, out semanticVersion)
                ? semanticVersion : null;
        }
    }
}
