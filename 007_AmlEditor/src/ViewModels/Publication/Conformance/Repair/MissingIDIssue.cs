/*
 * Repairs a missing ID at once, with no dialog: the object gets a new GUID as its ID inside a
 * transaction, and the issue is marked verified with that ID in its description.
 */
using System.Windows;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;

namespace Aml.Editor.ViewModels.Publication.Conformance.Repair
{
    public class MissingIDIssue : ReviewIssue
    {

        public MissingIDIssue(CAEXBasicObject caexObject)
        {
            CAEXObject = caexObject;

        }

        protected override void RepairCommandExecute(object parameter)
        {
            // Assumes the object is a CAEXObject; otherwise lib is null and the calls below throw.
            var lib = CAEXObject as CAEXObject;
            MainViewModel.BeginTransaction("Create ID for " + lib.Name);

            lib.AssignNewGuidAsID();
            
            MainViewModel.EndTransaction();
            ReviewResult = ReviewResultEnum.Verified;
            HasRepairMethod = false;
            Description = "ID " + lib.ID + " assigned";
        }

        public override string RepairTip { get => "Create unique ID"; }
    }
}
