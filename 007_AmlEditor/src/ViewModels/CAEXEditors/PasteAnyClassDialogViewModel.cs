/*
 * Dialog options for pasting a class: it offers a choice only when the class's XML node has direct
 * child elements with that node's own name, meaning nested subclasses, and shows that hint on the
 * owning paste option.
 */
using System.Linq;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Engine.CAEX;

namespace Aml.Editor.ViewModels.CAEXEditors
{
  public class PasteAnyClassDialogViewModel : OptionsDialogViewModel
  {
    private readonly IClassWithBaseClassReference _caexClass;

    private bool _includeSubClass;

    public PasteAnyClassDialogViewModel(PasteOptionViewModel owner, IClassWithBaseClassReference caexClass)
    {
      _caexClass = caexClass;
      // HasOptions reads _caexClass, so the field must be set first; with no nested child of the
      // same name, the hint is cleared to empty.
      owner.AdditionalInformation = HasOptions ? "a copy containing all subclasses can be created" : string.Empty;
    }

    public bool IncludeSubclass
    {
      get
      {
        return _includeSubClass;
      }
      set
      {
        Set(ref _includeSubClass, value);
      }
    }

    public sealed override bool HasOptions => _caexClass.Node.Elements(_caexClass.Node.Name).Any();
  }
}
