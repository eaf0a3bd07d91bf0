// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.Services.Model
{
    /// <summary>
    /// The AutomationML edition that a library server folder holds; AMLCurrent stands for every
    /// edition.
    /// </summary>
    public enum AMLEditionEnum
    {
        Edition2,
        Edition3,
        AMLCurrent,
        Developer
    }

    public static class AMLEditionEnumExtension
    {
        private const string Prefix = "AMLEd";

        /// <summary>
        /// The edition as it stands in a file name, e.g. "AMLEd3"; empty for the editions that
        /// stand for none in particular.
        /// </summary>
        public static string AMLEditionString(this AMLEditionEnum edition) => edition switch
        {
            AMLEditionEnum.Edition2 => Prefix + "2",
            AMLEditionEnum.Edition3 => Prefix + "3",
            _ => ""
        };

        /// <summary>
        /// The edition named by an edition string such as "AMLEd3"; AMLCurrent for any other text.
        /// </summary>
        public static AMLEditionEnum AMLEditionFromEditionString(string editionString)
        {
            foreach (var edition in new[] { AMLEditionEnum.Edition2, AMLEditionEnum.Edition3 })
                if (edition.AMLEditionString() == editionString)
                    return edition;
            return AMLEditionEnum.AMLCurrent;
        }

        /// <summary>
        /// The edition string of an AutomationML version, as the editor pairs them with the edition
        /// of a file name: "2.0" (CAEX 2.15 documents) gives "AMLEd1", "2.1" and "2.10" (CAEX 3.0
        /// documents) give "AMLEd2"; another version gives its major number after the prefix.
        /// </summary>
        public static string AMLEditionStringFromVersion(this string amlVersion)
        {
            var version = amlVersion?.Trim();
            if (string.IsNullOrEmpty(version))
                return "";
            return Prefix + (version == "2.0" ? "1" : version.StartsWith("2.1") ? "2" : version.Split('.')[0]);
        }

        public static AMLEditionEnum AMLEditionFromVersion(this string amlVersion)
            => AMLEditionFromEditionString(amlVersion.AMLEditionStringFromVersion());
    }
}
