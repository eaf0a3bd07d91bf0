/*
 * Holds a publish date and a location for a data-contract item. The date is exchanged as a
 * short-date string, and flags for freshness and for the kind of location are derived from both.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using static Aml.Editor.Properties.Settings;

namespace Aml.Editor.ViewModels.Configuration
{
    [DataContract]
    public class Localizable
    {
        public virtual DateTime PublishDate { get; set; }

        [DataMember]
        public string DateString
        {
            get => PublishDate.ToShortDateString();
            // The current culture is tried first. If that parse fails, for example on a day-first
            // value under a month-first culture, a de-DE parse follows. If both fail, the date
            // becomes DateTime.MinValue, which makes HasDate false.
            set
            {
                if (DateTime.TryParse(value, out var date))
                {
                    PublishDate = date;
                    return;
                }

                PublishDate = DateTime.TryParse(value, new CultureInfo("de-DE"), DateTimeStyles.AdjustToUniversal, out date)
                    ? date
                    : DateTime.MinValue;
            }
        }

        [DataMember]
        public string Location { get; set; }

        public bool HasLocation => !string.IsNullOrEmpty(Location);

        /// <summary>
        /// True for dates less than 90 days before now, and also for any future date, because the
        /// difference is then negative.
        /// </summary>
        public bool IsUpToDate => DateTime.Now - PublishDate < TimeSpan.FromDays(90);

        public bool HasDefinedDate => !string.IsNullOrEmpty(DateString);

        public bool HasDate => PublishDate != default;

        public bool IsRecent => PublishDate > Default.RemindUpdateDate;

        internal bool IsZipSource => Location.EndsWith(".zip", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// True for anything that is not an absolute URI, so null, empty and relative locations all
        /// count.
        /// </summary>
        internal bool IsZippedPart => !Uri.TryCreate(Location, UriKind.Absolute, out _);

        internal bool IsHttpPart => !string.IsNullOrEmpty(Location) && Uri.TryCreate(Location, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
    }
}
