/*
 * Checks that UpdateSettings.RemindLater reads back the same moment after the current culture
 * changes between writing and reading, and that null clears it. The original culture is restored
 * in finally so other tests keep theirs.
 */
using System.Globalization;
using Aml.Editor.Updater.ViewModel;

namespace Aml.Editor.Updater.Tests
{
    public class UpdateSettingsTests
    {
        [Fact]
        public void RemindLaterDateIsKeptWhateverTheCultureAndCanBeCleared()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                var remindAt = new DateTime(2031, 11, 5, 14, 30, 0);
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                UpdateSettings.RemindLater = remindAt;

                CultureInfo.CurrentCulture = new CultureInfo("ja-JP");
                Assert.Equal(remindAt, UpdateSettings.RemindLater);

                UpdateSettings.RemindLater = null;
                Assert.Null(UpdateSettings.RemindLater);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
