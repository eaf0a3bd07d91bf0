/*
 * Repairs an absent version without asking the user: the version is set to 1.0.0 in a transaction,
 * and the issue becomes verified with no further repair offered.
 */
using System.Windows;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;

namespace Aml.Editor.ViewModels.Publication.Conformance.Repair
{
    public class MissingMajorVersionIssue : ReviewIssue
    {

        public MissingMajorVersionIssue(CAEXBasicObject caexObject)
        {
            CAEXObject = caexObject;
        }

        protected override void RepairCommandExecute(object parameter)
        {
            MainViewModel.BeginTransaction("Initialize Version of " + CAEXObject.Name() + " to 1.0.0");

            // Any existing value is overwritten with the fixed starting version.
            CAEXObject.Version = "1.0.0";

            MainViewModel.EndTransaction();
            ReviewResult = ReviewResultEnum.Verified;
            HasRepairMethod = false;
            Description = "Version initialized to 1.0.0";
        }

        public override string RepairTip { get => "Initialize Version"; }
    }
}
