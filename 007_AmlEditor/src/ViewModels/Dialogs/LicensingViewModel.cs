/*
 * Shows license status in a dialog. The constructor runs the license check and displays its error
 * message if one is produced, otherwise the license information. The edition flags read Licensing
 * directly, and Update re-raises them, plus the main window title, after the license changes.
 */
using System.Reflection;
using Aml.Editor.Util;
using Aml.Editor.ViewModels.CAEXEditors;

namespace Aml.Editor.ViewModels.Dialogs;

public class LicensingViewModel : DialogViewModel
{
    string _information;

    public LicensingViewModel(bool isSilient = false)
    {
        Licensing.CheckLicense(isSilient, out var errorMessage);
        Information = string.IsNullOrEmpty(errorMessage) ? Licensing.Information : errorMessage;
        HasCloseButton = true;
    }

    public string Information
    {
        get => _information;
        set => Set(ref _information, value);
    }

    public bool IsPremium => Licensing.IsPremium;
    public bool IsPlus => Licensing.IsPlus;
    public bool IsFree => Licensing.IsFree;
    public bool HasErrors => Licensing.HasErrors;

    public string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

    internal void Update()
    {
        RaisePropertyChanged(nameof(IsPlus));
        RaisePropertyChanged(nameof(IsPremium));
        RaisePropertyChanged(nameof(IsFree));
        RaisePropertyChanged(nameof(HasErrors));
        MainViewModel.Instance.RaisePropertyChanged(nameof(MainViewModel.Title));
    }
}
