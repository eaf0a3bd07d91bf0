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
        /// The edition string of an AutomationML version: its major number after the prefix, e.g.
        /// "3.0" gives "AMLEd3".
        /// </summary>
        public static string AMLEditionStringFromVersion(this string amlVersion)
        {
            var major = amlVersion?.Split('.')[0].Trim();
            return string.IsNullOrEmpty(major) ? "" : Prefix + major;
        }

        public static AMLEditionEnum AMLEditionFromVersion(this string amlVersion)
            => AMLEditionFromEditionString(amlVersion.AMLEditionStringFromVersion());
    }
}
