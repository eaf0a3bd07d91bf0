/*
 * Wraps the editor's AutomationML consistency check as a conformance category. CheckConformance
 * only starts a ConsistencyCheckViewModel built from MainViewModel.Instance; the result comes back
 * through ValidationDone, whose handler sets IsValid, adds one Error or Verified issue carrying
 * the check's description and raises CheckCompleted.
 */
using System;
using Aml.Engine.AmlObjects;
using Aml.Editor.ViewModels.EditorViewModels;

namespace Aml.Editor.ViewModels.Publication.Conformance
{
    public class StandardConformance : ConformanceViewModel
    {
        public StandardConformance(string name) : base(name)
        {
        }

        public override void CheckConformance(IAMLFile file, DocumentTypeViewModel documentType)
        {
            var checkAML = new ConsistencyCheckViewModel(MainViewModel.Instance) {ShowMessage = false};
            checkAML.ValidationDone += CheckAML_ValidationDone;
            checkAML.ValidateCommand.Execute(null);
        }

        public StandardConformance() : this("AutomationML Standard")
        {
            // Check is always applied
            IsApplicable = true;
        }

        private void CheckAML_ValidationDone(object sender, EventArgs e)
        {
            var check = (ConsistencyCheckViewModel)sender;

            // Check is OK, if no errors are detected by the check (hints and warnings are OK)
            IsValid = !check.HasErrors;

            // With no protocol assigned the issue is dropped, but IsValid and CheckCompleted still
            // update.
            ReviewProtokoll?.AddIssue(new ReviewIssue
            {
                Category = "AutomationML Standard",
                Description = check.Description,
                ReviewResult = check.HasErrors ? ReviewResultEnum.Error : ReviewResultEnum.Verified,
            });

            RaiseCheckCompleted();
        }
    }
}
