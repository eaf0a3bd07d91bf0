/*
 * Base for dialogs whose subclasses report through HasOptions whether any options exist.
 */
using Aml.Editor.MVVMBase;
using Aml.Editor.ViewModels.CAEXEditors;

namespace Aml.Editor.ViewModels;

public abstract class OptionsDialogViewModel : DialogViewModel
{
    public abstract bool HasOptions { get; }
}
