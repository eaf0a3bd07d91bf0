/*
 * Model of one paste option in the paste dialog. It carries the option's name, an editable name
 * and version, uniqueness and extension flags, and an optional sub-dialog. Its IsSelected setter
 * keeps the owning PasteDialogViewModel's SelectedItem in step and guards against unwanted
 * deselection. Several setters also switch HasAdditionalOptions, so whichever of them runs last
 * decides that flag.
 */
using Aml.Editor.MVVMBase;
using Aml.Editor.ViewModels.Dialogs;

namespace Aml.Editor.ViewModels.CAEXEditors
{
  public class PasteOptionViewModel : ViewModelBase
  {
    private string _additionalInformation;
    private string _defaultName;
    private string _editedName;
    private bool _hasAdditionalOptions;
    private bool _hasEditableName;
    private bool _isEnabled;
    private bool _isOptionalUnique;
    private bool _isSelected;
    /// <summary>
    /// New options ask for unique names unless told otherwise.
    /// </summary>
    private bool _makeUnique = true;
    private string _name;
    private DialogViewModel _optionalDialog;
    private bool _dontChange;
    private bool _isRevision;
    private VersionEditViewModel _editedVersion;
    private bool _isOptionalExtension;
    private bool _isExtension;

    public PasteOptionViewModel()
    {
      IsEnabled = true;
    }

    /// <summary>
    /// EditedVersion, IsExtension and Dialog are not carried over, so a copy starts unattached to
    /// any dialog.
    /// </summary>
    public PasteOptionViewModel Copy()
    {
      return new PasteOptionViewModel
      {
        EditedName = EditedName,
        IsEnabled = IsEnabled,
        HasEditableName = HasEditableName,
        IsRevision = IsRevision,
        AdditionalInformation = AdditionalInformation,
        HasAdditionalOptions = HasAdditionalOptions,
        IsSelected = IsSelected,
        OptionalDialog = OptionalDialog,
        IsOptionalUnique = IsOptionalUnique,
        IsOptionalExtension = IsOptionalExtension,
        MakeUnique = MakeUnique,
        Name = Name
      };
    }

    public string AdditionalInformation
    {
      get
      {
        return _additionalInformation;
      }
      set
      {
        // HasAdditionalInformation is derived from this text, so both properties are announced
        // together.
        if (_additionalInformation == value)
        {
          return;
        }

        _additionalInformation = value;
        RaisePropertyChanged("AdditionalInformation");
        RaisePropertyChanged("HasAdditionalInformation");
      }
    }

    /// <summary>
    /// EditedName follows the default only while the user has not changed it. Example: with default
    /// "A" and edited "A", setting "B" makes the edited name "B", but an edited "Mine" stays. An
    /// empty edited name is always filled from the default.
    /// </summary>
    public string DefaultName
    {
      get
      {
        return _defaultName;
      }
      set
      {
        // This compares against the previous default, so it must run before the field is
        // overwritten.
        if (EditedName == _defaultName)
        {
          EditedName = value;
        }

        _defaultName = value;
        if (string.IsNullOrEmpty(EditedName))
        {
          EditedName = DefaultName;
        }
      }
    }

    public PasteDialogViewModel Dialog { get; internal set; }

    public string EditedName
    {
      get
      {
        return _editedName;
      }
      set
      {
        Set(ref _editedName, value);
      }
    }

    public VersionEditViewModel EditedVersion
    {
      get
      {
        return _editedVersion;
      }

      set
      {
        Set(ref _editedVersion, value);
      }
    }

    public bool HasAdditionalInformation => !string.IsNullOrEmpty(AdditionalInformation);

    public bool HasAdditionalOptions
    {
      get
      {
        return _hasAdditionalOptions;
      }
      set
      {
        Set(ref _hasAdditionalOptions, value);
      }
    }

    public bool IsOptionalExtension
    {
      get
      {
        return _isOptionalExtension;
      }

      set
      {
        Set(ref _isOptionalExtension, value);
      }
    }

    public bool IsExtension
    {
      get
      {
        return _isExtension;
      }

      set
      {
        Set(ref _isExtension, value);
      }
    }

    public bool IsRevision
    {
      get
      {
        return _isRevision;
      }
      set
      {
        if (_isRevision == value)
        {
          return;
        }        
        _isRevision = value;
        // Turning revision on or off sets HasAdditionalOptions to the same value, overriding what
        // HasEditableName or OptionalDialog set before.
        HasAdditionalOptions = _isRevision;
        RaisePropertyChanged("IsRevision");
      }
    }

    public bool HasEditableName
    {
      get
      {
        return _hasEditableName;
      }
      set
      {
        if (_hasEditableName == value)
        {
          return;
        }

        _hasEditableName = value;
        // Like IsRevision, this overwrites HasAdditionalOptions with its own value.
        HasAdditionalOptions = _hasEditableName;
        RaisePropertyChanged("HasEditableName");
      }
    }

    public bool IsEnabled
    {
      get
      {
        return _isEnabled;
      }
      set
      {
        Set(ref _isEnabled, value);
      }
    }

    public bool IsOptionalUnique
    {
      get
      {
        return _isOptionalUnique;
      }
      set
      {
        Set(ref _isOptionalUnique, value);
      }
    }

    public bool IsSelected
    {
      get
      {
        return _isSelected;
      }
      set
      {
        if (_isSelected == value)
        {
          return;
        }

        // A dialog's only option cannot be deselected. When Dialog is null the comparison is
        // false, so deselecting is allowed.
        if (Dialog?.PasteOptions.Count == 1 && !value)
        {
          return;
        }

        // While this option's own change notification is running, a deselect request arriving in
        // response is ignored.
        if (!value && _dontChange)
        {
          return;
        }

        _isSelected = value;
        if (Dialog != null && _isSelected)
        {
#pragma warning disable S1854
          // Selecting an attached option makes it the dialog's SelectedItem.
          Dialog.SelectedItem = this;
#pragma warning restore S1854
        }

        _dontChange = true;
        RaisePropertyChanged(nameof(IsSelected));
        _dontChange = false;
      }
    }

    public bool MakeUnique
    {
      get
      {
        return _makeUnique;
      }
      set
      {
        Set(ref _makeUnique, value);
      }
    }

    public string Name
    {
      get
      {
        return _name;
      }
      set
      {
        Set(ref _name, value);
      }
    }

    public DialogViewModel OptionalDialog
    {
      get
      {
        return _optionalDialog;
      }
      set
      {
        if (_optionalDialog == value)
        {
          return;
        }
        _optionalDialog = value;
        // Any change, including one to null, marks the option as having additional options.
        HasAdditionalOptions = true;
        RaisePropertyChanged("OptionalDialog");
      }
    }
  }
}
