/*
 * Builds the plugin manager view, passes it to the shared PluginManagerViewModel singleton through
 * ShowPlugInManager, and then binds to that same instance.
 */
using Aml.Editor.PlugInManager.ViewModels;
using System.Windows;

namespace Aml.Editor.PlugInManager.Views
{
    public partial class PluginManagerView
    {
      
        #region CtrOr
        public PluginManagerView()
        {
            InitializeComponent();
            PluginManagerViewModel.Instance.ShowPlugInManager(this);
            DataContext = PluginManagerViewModel.Instance;
        }

        #endregion

    }
}
