/*
 * Repairs a missing description by opening a modal edit dialog and, on OK, writing the entered
 * text to the object's Description inside a transaction, then marking the issue verified.
 */
using System.Windows;
using System.Windows.Forms;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;

namespace Aml.Editor.ViewModels.Publication.Conformance.Repair
{
    public class MissingDescriptionIssue : ReviewIssue
    {
        private EditValueViewModel _edit;
        public MissingDescriptionIssue(CAEXBasicObject caexObject)
        {
            CAEXObject = caexObject;
        }

        private void InitEditing()
        {
            // A new view model is built on every repair, so a reopened dialog starts empty and
            // carries no earlier Result.
            _edit = new EditValueViewModel();
            _edit.Label = "Description";
            _edit.Title = "Edit Description"; 
            _edit.EditValueWith = 300; 
            // Validation is delegated to the view model's StringIsNotEmpty.
            _edit.Validate = _edit.StringIsNotEmpty;
        }

        protected override void RepairCommandExecute(object parameter)
        {
            InitEditing();
            var d = new EditValueDialog(_edit);
            // Open dialog
            d.Closed += (o, e) =>
            {
                if ((_edit.Result == DialogResult.OK))
                {
                    MainViewModel.BeginTransaction("Add Description to " + CAEXObject.Name());
                    CAEXObject.Description = _edit.Value;
                    MainViewModel.EndTransaction();

                    ReviewResult = ReviewResultEnum.Verified;
                    HasRepairMethod = false;
                    Description = "Description " + _edit.Value + " added to " + CAEXObject.Name();
                }
            };
            d.ShowDialog();
        }

        public override string RepairTip { get => "Edit Description";  }
    }
}
