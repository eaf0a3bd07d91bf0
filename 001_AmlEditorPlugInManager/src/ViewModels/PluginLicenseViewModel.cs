#region

using System.Collections.Generic;

#endregion

namespace Aml.Editor.PlugInManager.ViewModels;

/// <summary>
///     View-Model for entering the license message
/// </summary>
/// <seealso cref="DialogViewModel" />
public class PluginLicenseViewModel: DialogViewModel
{
    /// <summary>
    /// Both OK and Cancel are offered so the licence can be accepted or declined.
    /// </summary>
    public PluginLicenseViewModel()
    {
        HasOkButton = true;
        HasCancelButton = true;
    }

    public List<PluginViewModel> PluginList { get; set; }
}
