/*
 * Lets the user pick a unit for an attribute in a modal dialog and writes it back when the dialog
 * closes with OK. InitEditing builds a fresh EditUnitViewModel on each repair run, and the dialog
 * edits its Value. The nested view model can also fill Value from an SI unit picker, using the
 * symbol or the code as the picker requests.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Editor.Views.Dialogs;
using Aml.Editor.Plugin.Contracts;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;

namespace Aml.Editor.ViewModels.Publication.Conformance.Repair;

public class EditUnitNumericsIssue : ReviewIssue
{
    private EditUnitViewModel _edit;
    public EditUnitNumericsIssue(CAEXBasicObject caexObject)
    {
        CAEXObject = caexObject;
    }

    public override string RepairTip => "Edit Attribute Unit";

    protected override void RepairCommandExecute(object parameter)
    {
        InitEditing();

        var dialog = new EditUnitDialog(_edit);
        // The write happens in the Closed handler, so a cancelled dialog leaves the unit and the
        // issue state unchanged.
        dialog.Closed += (o, e) =>
        {
            if (_edit.Result == System.Windows.Forms.DialogResult.OK)
            {
                ((AttributeTypeType)CAEXObject).Unit = _edit.Value;
                ReviewResult = ReviewResultEnum.Verified;
                HasRepairMethod = false;
                Description = "Unit " + _edit.Value + " added to " + CAEXObject.Name();
            }
        };
        dialog.ShowDialog();
    }

    private void InitEditing()
    {
        _edit = new EditUnitViewModel
        {
            Label = "Attribute Unit",
            Title = "Edit Attribute Unit",
            Attribute = (AttributeTypeType)CAEXObject
        };

        // Blank or whitespace values fail validation, which also keeps the OK command disabled
        // through OkCommandCanExecute.
        _edit.Validate = _edit.StringIsNotEmpty;
    }

    public class EditUnitViewModel : EditValueViewModel
    {
        public ICommand EditUnitCommand => _editUnitCommand ??= _editUnitCommand = new RelayCommand<object>(EditUnitCommandExecute, EditUnitCommandCanExecute);

        public AttributeTypeType Attribute { get; internal set; }


        private bool EditUnitCommandCanExecute(object parameter)
        {
            return true;
        }

        private RelayCommand<object> _editUnitCommand;
        private void EditUnitCommandExecute(object parameter)
        {
            var siVm = new SIUnitsViewModel(Attribute);
            var dialog = new SIUnitsDialog(siVm);
            dialog.ShowDialog();
            // Value changes only on an OK result with a selected unit; otherwise the typed value
            // stays.
            if (siVm.Result == System.Windows.Forms.DialogResult.OK && siVm.SelectedUnit != null)
            {
                if (siVm.IsSymbol)
                {
                    // When the requested form is empty, the unit name is used instead; for
                    // example, IsSymbol true with an empty Symbol yields Name.
                    Value = string.IsNullOrEmpty(siVm.SelectedUnit.Symbol) ? siVm.SelectedUnit.Name : siVm.SelectedUnit.Symbol;
                }
                else
                {
                    Value = string.IsNullOrEmpty(siVm.SelectedUnit.Code) ? siVm.SelectedUnit.Name : siVm.SelectedUnit.Code;
                }
            }
        }
    }
}
