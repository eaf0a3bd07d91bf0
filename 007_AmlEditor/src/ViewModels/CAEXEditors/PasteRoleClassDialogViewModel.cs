/*
 * Dialog options for pasting a role class onto a SystemUnitClass or InternalElement. It decides
 * whether the role is added as a RoleRequirement or as a SupportedRoleClass, and lists the role's
 * derived attributes and external interfaces as PasteObjectViewModel rows. Row changes feed
 * tri-state "all" flags, and setting an "all" flag to true or false pushes that value to every
 * row. A _canChange guard keeps these two directions from triggering each other. The
 * role-requirement choice also manages the owning option's info text, saving it before showing a
 * warning and restoring it later.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;

namespace Aml.Editor.ViewModels.CAEXEditors
{
  public class PasteRoleClassDialogViewModel : OptionsDialogViewModel
  {
    private bool _addRoleRequirement;
    private bool _addSupportedRoleClass;
    private bool _hasChanged;
    private bool _hasChoice;
    private readonly SystemUnitClassType _systemUnitClass;
    private readonly PasteOptionViewModel _owner;
    private readonly RoleFamilyType _roleClass;
    private bool? _copyAllInterfaces;
    private bool? _copyAllAttributes;
    private bool? _addAllInterfaces;
    private bool? _addAllAttributes;

    /// <summary>
    /// This is null when the target is a SystemUnitClass that is not an InternalElement.
    /// </summary>
    private InternalElementType InternalElement => _systemUnitClass as InternalElementType;

    /// <summary>
    /// Holds the owner's info text saved before the RoleRequirement warning replaced it.
    /// </summary>
    private string _additionalInformation = "";
    private bool _canChange = true;

    public PasteRoleClassDialogViewModel(PasteOptionViewModel owner, RoleFamilyType roleClass, SystemUnitClassType ie, bool showRoleReferenceOption = true)
    {
      _roleClass = roleClass;
      _owner = owner;
      _systemUnitClass = ie;
      // A RoleRequirement is proposed only for an InternalElement, and under the CAEX 3.0 schema
      // only if it has no RoleRequirement yet. Example: a 3.0 InternalElement with one
      // RoleRequirement gets a SupportedRoleClass instead.
      AddRoleRequirement = InternalElement != null && (roleClass.CAEXSchema() != CAEXDocument.CAEXSchema.V3_0 
                                                       || InternalElement.RoleRequirements.Count <= 0);
      // When this becomes true, its setter sets the owner's info text to the still-empty saved
      // text.
      AddSupportedRoleClass = !AddRoleRequirement;
      HasChoice = AddRoleRequirement & showRoleReferenceOption;
      // A row is flagged as existing when the target already has an attribute of the same name.
      // CanCopy is fixed here from the initial choice.
      Attributes = new List<PasteObjectViewModel>(roleClass
        .GetDerivedAttributes(true)
        .Select(a => new PasteObjectViewModel(a, ie.Attribute[a.Name] != null)
        {
          CanCopy = AddRoleRequirement
        }));

      ExternalInterfaces = new List<PasteObjectViewModel>(roleClass
        .GetDerivedInterfaces(true)
        .Select(a => new PasteObjectViewModel(a, ie.ExternalInterface[a.Name] != null)
        {
          CanCopy = AddRoleRequirement
        }));

      foreach (var vm in Attributes)
      {
        vm.PropertyChanged += Vm_PropertyChanged;
      }

      foreach (var vm in ExternalInterfaces)
      {
        vm.PropertyChanged += Vm_PropertyChanged;
      }
      // The aggregates are computed once by hand, since no row has changed yet.
      Vm_PropertyChanged(null, new PropertyChangedEventArgs("Copy"));
      Vm_PropertyChanged(null, new PropertyChangedEventArgs("Add"));
    }

    /// <summary>
    /// Recomputes the tri-state aggregate for the changed check kind. If all rows are checked the
    /// result is true, if none are checked it is false, and if they are mixed it is null. An empty
    /// list counts as all checked, giving true. Example: interfaces with Copy values true and false
    /// give CopyAllInterfaces null.
    /// </summary>
    private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // A bulk setter is writing to the rows, so the aggregate is already known.
      if (!_canChange)
      {
        return;
      }

      switch (e.PropertyName)
      {
        case "Copy":
          if (ExternalInterfaces.All(a => a.Copy))
          {
            CopyAllInterfaces = true;
          }
          else if (ExternalInterfaces.All(a => !a.Copy))
          {
            CopyAllInterfaces = false;
          }
          else
          {
            CopyAllInterfaces = null;
          }
          if (Attributes.All(a => a.Copy))
          {
            CopyAllAttributes = true;
          }
          else if (Attributes.All(a => !a.Copy))
          {
            CopyAllAttributes = false;
          }
          else
          {
            CopyAllAttributes = null;
          }

          break;
        case "Add":
          if (ExternalInterfaces.All(a => a.Add))
          {
            AddAllInterfaces = true;
          }
          else if (ExternalInterfaces.All(a => !a.Add))
          {
            AddAllInterfaces = false;
          }
          else
          {
            AddAllInterfaces = null;
          }
          if (Attributes.All(a => a.Add))
          {
            AddAllAttributes = true;
          }
          else if (Attributes.All(a => !a.Add))
          {
            AddAllAttributes = false;
          }
          else
          {
            AddAllAttributes = null;
          }

          break;
      }
    }

    public bool? CopyAllInterfaces
    {
      get
      {
        return _copyAllInterfaces;
      }
      set
      {
        if (_copyAllInterfaces == value)
        {
          return;
        }

        _copyAllInterfaces = value;
        RaisePropertyChanged(nameof(CopyAllInterfaces));
        // A null value only mirrors mixed rows and is not pushed down.
        if (!_copyAllInterfaces.HasValue)
        {
          return;
        }
        // The guard stops each row's notification from recomputing the aggregate in the middle of
        // the loop. This same pattern repeats in the three other "all" setters.
        _canChange = false;
        foreach (var ie in ExternalInterfaces)
        {
          ie.Copy = _copyAllInterfaces.Value;
        }
        _canChange = true;
      }
    }

    public bool? CopyAllAttributes
    {
      get
      {
        return _copyAllAttributes;
      }
      set
      {
        if (_copyAllAttributes == value)
        {
          return;
        }

        _copyAllAttributes = value;
        RaisePropertyChanged(nameof(CopyAllAttributes));
        if (!_copyAllAttributes.HasValue)
        {
          return;
        }
        _canChange = false;
        foreach (var ie in Attributes)
        {
          ie.Copy = _copyAllAttributes.Value;
        }
        _canChange = true;
      }
    }

    public bool? AddAllInterfaces
    {
      get
      {
        return _addAllInterfaces;
      }
      set
      {
        if (_addAllInterfaces == value)
        {
          return;
        }

        _addAllInterfaces = value;
        RaisePropertyChanged(nameof(AddAllInterfaces));
        if (!_addAllInterfaces.HasValue)
        {
          return;
        }
        _canChange = false;
        foreach (var ie in ExternalInterfaces)
        {
          ie.Add = _addAllInterfaces.Value;
        }
        _canChange = true;
      }
    }

    public bool? AddAllAttributes
    {
      get
      {
        return _addAllAttributes;
      }
      set
      {
        if (_addAllAttributes == value)
        {
          return;
        }

        _addAllAttributes = value;
        RaisePropertyChanged(nameof(AddAllAttributes));
        if (!_addAllAttributes.HasValue)
        {
          return;
        }
        _canChange = false;
        foreach (var ie in Attributes)
        {
          ie.Add = _addAllAttributes.Value;
        }
        _canChange = true;
      }
    }

    public string AddLabel => InternalElement != null ? "Copy to InternalElement" : "Copy to SystemUnitClass";

    public bool AddRoleRequirement
    {
      get
      {
        return _addRoleRequirement;
      }
      set
      {
        if (_addRoleRequirement == value)
        {
          return;
        }

        _addRoleRequirement = value;
        RaisePropertyChanged(nameof(AddRoleRequirement));
        RaisePropertyChanged(nameof(HasOptions));
        // When switched on for a CAEX 3.0 InternalElement that already has a RoleRequirement, the
        // owner's text is saved once and replaced by a warning. Otherwise a previously shown
        // warning is reverted to the saved text.
        if (_addRoleRequirement 
            && _roleClass.CAEXSchema() == CAEXDocument.CAEXSchema.V3_0
            && InternalElement.RoleRequirements.Count > 0)
        {
          if (string.IsNullOrEmpty(_additionalInformation))
          {
            _additionalInformation = _owner.AdditionalInformation;
          }
          _hasChanged = true;
          _owner.AdditionalInformation = "The InternalElement already has an assigned RoleRequirement.";
          return;
        }
        if (_hasChanged)
        {
          _owner.AdditionalInformation = _additionalInformation;
        }
      }
    }

    public bool AddSupportedRoleClass
    {
      get
      {
        return _addSupportedRoleClass;
      }
      set
      {
        if (_addSupportedRoleClass == value)
        {
          return;
        }

        _addSupportedRoleClass = value;
        // Any change here restores the owner's saved text.
        _owner.AdditionalInformation = _additionalInformation;
        RaisePropertyChanged(nameof(AddSupportedRoleClass));
        RaisePropertyChanged(nameof(HasOptions));
      }
    }

    public List<PasteObjectViewModel> Attributes { get; }

    public List<PasteObjectViewModel> ExternalInterfaces { get; }

    public bool HasChoice
    {
      get
      {
        return _hasChoice;
      }
      set
      {
        Set(ref _hasChoice, value);
      }
    }

    /// <summary>
    /// The null checks are needed because the AddRoleRequirement setter announces this property
    /// during construction, before the lists exist.
    /// </summary>
    public override bool HasOptions =>
      (Attributes?.Count > 0 || ExternalInterfaces?.Count > 0);
  }
}
