/*
 * Repairs a malformed version through a modal dialog prefilled with the current version;
 * EditVersionViewModel accepts only a valid version that, when a previous version is known, is
 * higher than it. On OK the new version is written inside a transaction and the issue is marked
 * verified.
 */
using System.Windows;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Editor.ViewModels.Publication.Conformance.Validation;
using Aml.Engine.Resources.Files;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Aml.Editor.ViewModels.Publication.Conformance.Repair
{
    public class VersionFormatIssue : ReviewIssue
    {
 

        /// <summary>
        /// previousVersion is optional; when null, no ordering check is made.
        /// </summary>
        public VersionFormatIssue(CAEXBasicObject caexObject, SemanticVersion previousVersion = null)
        {
            CAEXObject = caexObject;
            PreviousVersion = previousVersion;
        }

        protected override void RepairCommandExecute(object parameter)
        {
            var edit = new EditVersionViewModel(PreviousVersion);
            edit.Value = CAEXObject.Version;

            var d = new EditValueDialog(edit);

            // Open dialog
            d.Closed += (o, e) =>
            {
                if ((edit.Result == DialogResult.OK))
                {
                    MainViewModel.BeginTransaction("Change Version of " + CAEXObject.Name());
                    CAEXObject.Version = edit.Value;
                    MainViewModel.EndTransaction();

                    ReviewResult = ReviewResultEnum.Verified;
                    HasRepairMethod = false;
                    Description = "Version set to " + edit.Value;
                }
            };
            d.ShowDialog();
        }

        public override string RepairTip => "Edit Version";

        public SemanticVersion PreviousVersion { get; }

        public class EditVersionViewModel : EditValueViewModel
        {
            public EditVersionViewModel(SemanticVersion previousVersion = null)
            {
                Label = "Version";
                Title = "Edit Version";
                PreviousVersion = previousVersion;
            }

            public SemanticVersion PreviousVersion { get; }

            protected override bool ValidateValue(string value)
            {
                // Format is checked first, so an invalid string never reaches the comparison.
                if (!VersioningValidation.IsVersionValid(value))
                {
                    Error = "The version is not conformant to the SemVer 2.0 spec (see https://semver.org).";
                    return false;
                }

                // Example: with previous version 1.2.0, entering 1.2.0 or 1.1.9 is rejected and
                // 1.2.1 accepted; a value that does not parse strictly skips this check.
                if (PreviousVersion != null && 
                    !string.IsNullOrEmpty(value) && 
                    SemanticVersion.TryParseStrict(value, out var newVersion) &&
                    PreviousVersion >= newVersion)
                {
                    Error = $"The version should be higher than the previous version {PreviousVersion}";
                    return false;
                }
                Error = null;
                return true;
            }
        }
    }
}
