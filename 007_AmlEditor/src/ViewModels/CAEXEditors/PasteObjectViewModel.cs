/*
 * Row model for one attribute or external interface offered when pasting a role class. Add and
 * Copy are notifying check states that the owning dialog aggregates. Exists holds the text
 * "Exists" only when the constructor is told the item is already present; otherwise it stays null.
 */
using Aml.Editor.MVVMBase;
using Aml.Engine.CAEX;

namespace Aml.Editor.ViewModels.CAEXEditors
{
  public class PasteObjectViewModel : ViewModelBase
  {
    private bool _add;
    private bool _copy;

    public PasteObjectViewModel(CAEXObject caex, bool exists)
    {
      CAEXObject = caex;
      if (exists)
      {
        Exists = "Exists";
      }
    }

    public bool Add
    {
      get
      {
        return _add;
      }
      set
      {
        Set(ref _add, value);
      }
    }

    public CAEXObject CAEXObject { get; }

    public bool CanCopy { get; set; }

    public bool Copy
    {
      get
      {
        return _copy;
      }
      set
      {
#pragma warning disable S2589
        Set(ref _copy, value);
#pragma warning restore S2589
      }
    }

    public string Exists { get; }

    public string Name => CAEXObject.Name;
  }
}
