/*
 * View model of the paste dialog, holding the target node, the source node and the list of paste
 * options. Each option is attached to the dialog, so choosing an option writes it into
 * SelectedItem. OK and Apply both raise PasteApplied, passing false for OK and true for Apply.
 * Cancel, Close and OK detach the options again. UpdateDialog lets a dialog that is already open
 * take over the options and target of a newly built one while keeping the chosen option by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using Aml.Engine.CAEX;
using Aml.Toolkit.ViewModel;

namespace Aml.Editor.ViewModels.CAEXEditors
{
  public class PasteDialogViewModel : DialogViewModel
  {
    private ObservableCollection<PasteOptionViewModel> _pasteOptions;

    private PasteOptionViewModel _selectedItem;

    public PasteDialogViewModel(AMLNodeViewModel targetNode, IEnumerable<PasteOptionViewModel> options)
    {
      Title = "Paste";
      HasCancelButton = false;
      HasOkButton = true;
      HasCloseButton = true;
      HasApplyButton = true;
      TargetNode = targetNode;
      PasteOptions = new ObservableCollection<PasteOptionViewModel>(options);
      // The options must be attached before the single-option check below, because the option's
      // IsSelected setter consults Dialog.
      SetDialog(this);
      // A lone option is selected at once, and its setter already pushes it into SelectedItem.
      // Once attached to a one-option dialog, it refuses to be deselected.
      if (PasteOptions.Count == 1)
      {
        PasteOptions[0].IsSelected = true;
        SelectedItem = PasteOptions[0];
      }
    }

    /// <summary>
    /// Attaches every option to dialog, or detaches it when dialog is null, and clears its
    /// selection. While attached to a one-option dialog, the option's setter ignores the clear, so
    /// that option keeps its state.
    /// </summary>
    private void SetDialog(PasteDialogViewModel dialog)
    {
      var options = PasteOptions;
      foreach (var o in options)
      {
        o.Dialog = dialog;
        o.IsSelected = false;
      }
    }

    public string PasteLabel => $"Paste '{SourceNode?.Name}' on '{TargetNode?.Name}'";

    public AMLNodeViewModel TargetNode { get; private set; }

    public event EventHandler<bool> PasteApplied;

    public ObservableCollection<PasteOptionViewModel> PasteOptions
    {
      get
      {
        return _pasteOptions;
      }
      set
      {
        Set(ref _pasteOptions, value);
      }
    }

    public PasteOptionViewModel SelectedItem
    {
      get
      {
        return _selectedItem;
      }
      set
      {
        Set(ref _selectedItem, value);
      }
    }

    public AMLNodeViewModel SourceNode { get; internal set; }

    public string AllowedAction { get; internal set; }

    protected override void CancelCommandExecute(object parameter)
    {
      SetDialog(null);
      base.CancelCommandExecute(parameter);
    }

    protected override void CloseCommandExecute(object parameter)
    {
      SetDialog(null);
      base.CloseCommandExecute(parameter);
    }

    protected override void OkCommandExecute(object parameter)
    {
      Result = DialogResult.OK;
      // Result is set to OK before subscribers run. The options are detached only after they have
      // reacted.
      PasteApplied?.Invoke(this, false);
      SetDialog(null);
      base.OkCommandExecute(parameter);
    }

    /// <summary>
    /// Apply is possible only once an option is chosen and a target exists.
    /// </summary>
    protected override bool ApplyCommandCanExecute(object parameter)
    {
      return SelectedItem != null && TargetNode != null;
    }

    protected override void ApplyCommandExecute(object parameter)
    {
      base.ApplyCommandExecute(parameter);
      PasteApplied?.Invoke(this, true);
      // Result is reset to None after notifying, unlike OK, which sets it before raising the
      // event.
      Result = DialogResult.None;
    }

    /// <summary>
    /// Takes over the options and target of dialog, keeps the chosen option by name, and returns
    /// whether an option ends up selected. A null dialog returns false and changes nothing.
    /// </summary>
    internal bool UpdateDialog(PasteDialogViewModel dialog, PasteOptionViewModel selectedOption)
    {
#pragma warning disable S3358
      if (dialog == null) return false;
      // The name to keep comes from selectedOption if one is given, otherwise from the option
      // currently selected here.
      var name = selectedOption?.Name ?? PasteOptions.FirstOrDefault(o => o.IsSelected)?.Name;
      // The field is cleared directly so that no change notification fires before the new list is
      // in place.
      _selectedItem = null;
      foreach (var o in PasteOptions)
      {
        o.IsSelected = false;
      }
      PasteOptions = new ObservableCollection<PasteOptionViewModel>(dialog.PasteOptions);
      SetDialog(this);
      // Example: if the kept name is "Copy" and the new options are "Insert" and "Copy", only
      // "Copy" gets selected, and its setter sets SelectedItem.
      foreach (var option in PasteOptions)
      {
        option.IsSelected = option.Name == name;
      }
      // No name matched, so the first enabled option is chosen. If every option is disabled,
      // SelectedItem stays null and the method returns false.
      if (SelectedItem == null)
      {
        _selectedItem = PasteOptions.FirstOrDefault(o => o.IsEnabled);
        if (_selectedItem != null)
        {
          _selectedItem.IsSelected = true;
        }
      }
      TargetNode = dialog.TargetNode;
      RaisePropertyChanged(nameof(TargetNode));
      RaisePropertyChanged(nameof(PasteLabel));
      RaisePropertyChanged(nameof(SelectedItem));
      // Every PasteApplied handler is removed, so whoever handles the next paste must subscribe
      // again.
      if (PasteApplied != null)
      {
        foreach (EventHandler<bool> action in PasteApplied.GetInvocationList())
        {
          PasteApplied -= action;
        }
      }
#pragma warning restore S3358
      return SelectedItem != null;
    }
  }
}
