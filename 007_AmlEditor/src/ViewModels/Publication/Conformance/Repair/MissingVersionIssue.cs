/*
 * Sets the object's version straight to 1.0.0 in a named transaction, then marks the issue
 * verified and removes its repair action.
 */
using System.Windows;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;

namespace Aml.Editor.ViewModels.Publication.Conformance.Repair
{
    public class MissingVersionIssue : ReviewIssue
    {

        public MissingVersionIssue(CAEXBasicObject caexObject)
        {
            CAEXObject = caexObject;
        }

        protected override void RepairCommandExecute(object parameter)
        {
            MainViewModel.BeginTransaction("Initialize Version of " + CAEXObject.Name() + " to 1.0.0");

            // The same fixed value is written whatever the object held before; no dialog or
            // validation is involved.
            CAEXObject.Version = "1.0.0";

            MainViewModel.EndTransaction();
            ReviewResult = ReviewResultEnum.Verified;
            HasRepairMethod = false;
            Description = "Version initialized to 1.0.0";
        }

        public override string RepairTip => "Initialize Version";
    }
}
