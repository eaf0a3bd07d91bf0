/*
 * Typed wrappers over the two string user settings, converting them to a Version and a DateTime.
 * Every write is saved at once, so the values survive restarts.
 */
using System;

namespace Aml.Editor.Updater.ViewModel
{
    public static class UpdateSettings
    {
        public static Version? SkippedVersion 
        {
            get 
            {
                // An empty string means no version is skipped. A non-empty value that
                // Version.Parse cannot read throws here, whereas RemindLater catches its parse
                // errors.
                if (!string.IsNullOrEmpty(Properties.Settings.Default.SkippedVersion))
                    return Version.Parse(Properties.Settings.Default.SkippedVersion);

                return null;
            }

            set 
            {
                Properties.Settings.Default.SkippedVersion = value != null ? value.ToString() : null;
                Properties.Settings.Default.Save();
            } 
        }

        public static DateTime? RemindLater
        {            
            get
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(Properties.Settings.Default.RemindLater))
                    {
                        return null;
                    }

                    // Parsing and formatting both use the en-US format, so a value written under
                    // one machine culture reads back under another. Unreadable text yields null,
                    // the same as having no reminder.
                    return Convert.ToDateTime(Properties.Settings.Default.RemindLater, System.Globalization.CultureInfo.CreateSpecificCulture("en-US").DateTimeFormat);
                }
                catch
                {
                    return null;
                }                
            }

            set
            {
                // ToString with a format provider uses the general pattern, which keeps only whole
                // seconds.
                Properties.Settings.Default.RemindLater = value.HasValue ? value.Value.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-US").DateTimeFormat) : null;
                Properties.Settings.Default.Save();
            }
        }
    }
}
