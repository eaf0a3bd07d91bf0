/*
 * Repairs a class name that failed the naming checks by opening a name editor. Its validator
 * enforces these rules in order: the name is not empty, it passes the validator service's name
 * rules, it does not contain the class type, and it is camelCase for attribute classes or
 * PascalCase for all others. The new name is written only after OK with a value the indexer marked
 * valid.
 */
using System.Windows;
using System.Windows.Forms;
using Aml.Editor.ViewModels.Publication.Conformance.Validation;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;

namespace Aml.Editor.ViewModels.Publication.Conformance.Repair;

public class InvalidClassnameIssue : ReviewIssue
{
    private EditValueViewModel _edit;
    public InvalidClassnameIssue(CAEXObject caexObject)
    {
        CAEXObject = caexObject;
    }

    private void InitEditing()
    {
        _edit = new EditValueViewModel
        {
            Label = "Name",
            Title = "Edit Name",
            Value = ((CAEXObject)CAEXObject).Name()
        };

        _edit.Validate = Validate;
    }

    /// <summary>
    /// Each failing rule sets _edit.Error before returning false, so the dialog reports only the
    /// first rule broken.
    /// </summary>
    private bool Validate(string name)
    {
        if (_edit.StringIsNotEmpty(name))
        {
            var (valid, error) = MainViewModel.ValidatorService.NameValidation((CAEXObject)CAEXObject, name);
            if (valid)
            {
                if (NameValidation.IsTypeNameIncluded((CAEXObject)CAEXObject, name))
                {
                    _edit.Error = "The name should not have the class type in its name.";
                    return false;
                }

                if (CAEXObject is AttributeFamilyType)
                {
                    if (!NameValidation.IsCamelCase(name))
                    {
                        _edit.Error = "The name should start with a lower case letter.";
                        return false;
                    }
                }
                else if (!NameValidation.IsPascalCase(name))
                {
                    _edit.Error = "The name should start with a capital letter.";
                    return false;
                }
                return true;
            }

            // When the service rejects the name, its own error text is passed to the dialog.
            _edit.Error = error;
        }

        return false;
    }

    protected override void RepairCommandExecute(object parameter)
    {
        InitEditing();
        // IsValid is set only by the indexer when the bound Value passes Validate; while it is
        // unset, the dialog is shown.
        if (_edit.IsValid)
        {
            ReviewResult = ReviewResultEnum.Verified;
            HasRepairMethod = false;
        }
        else
        {
            var dialog = new EditValueDialog(_edit);
            dialog.Closed += (o, e) =>
            {
                if (_edit.Result == DialogResult.OK)
                {
                    // Even after OK, the name is kept unless validation succeeded, and the
                    // description records that nothing changed.
                    if (_edit.IsValid)
                    {
                        ((CAEXObject)CAEXObject).Name = _edit.Value;
                        ReviewResult = ReviewResultEnum.Verified;
                        HasRepairMethod = false;
                        Description = "Name changes to " + ((CAEXObject)CAEXObject).Name();
                    }
                    else
                    {
                        Description = "Name " + ((CAEXObject)CAEXObject).Name() + " not changed";
                    }
                }
            };
            dialog.ShowDialog();
        }
    }

    public override string RepairTip => "Edit Name";
}
