/*
 * Pins where the editor keeps its per-user folders, building the expected paths from the system's
 * special folders so that the test holds for any account or machine.
 */
using Aml.Editor.Util;

namespace Aml.Editor.Tests
{
    public class AMLUtilsTests
    {
        [Fact]
        public void EditorFoldersLieUnderTheUsersApplicationData()
        {
            var roaming = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AutomationMLEditor");
            var local = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AutomationMLEditor");

            // Only the local folder is compared whole; licenses, server profiles and backups must
            // each be a subfolder of the roaming AutomationMLEditor folder.
            Assert.Equal(local, AMLUtils.AutomationMLEditorLocalApplicationFolder);
            Assert.Equal(Path.Combine(roaming, "Licenses"), AMLUtils.UserLicenseFolder);
            Assert.Equal(Path.Combine(roaming, "ServerProfiles"), AMLUtils.ServerProfileFolder);
            Assert.Equal(Path.Combine(roaming, "Backup"), AMLUtils.UserBackupFolder);
        }
    }
}
