using Aml.Editor.MVVMBase;

namespace Aml.Editor.ViewModels;

/// <summary>
/// Base for dialogs that may offer options; HasOptions tells whether there are any.
/// </summary>
public abstract class OptionsDialogViewModel : DialogViewModel
{
    public abstract bool HasOptions { get; }
}
