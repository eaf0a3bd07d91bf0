/*
 * Code-behind for the plugin-source editor window. It binds to a PluginSourceEditViewModel, closes
 * when that view model's Result changes, and gives the name box keyboard focus once loaded.
 */
using Aml.Editor.PlugInManager.ViewModels;
using MahApps.Metro.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Aml.Editor.PlugInManager.Views
{
    /// <summary>
    /// Interaction logic for EditPluginSource.xaml
    /// </summary>
    public partial class EditPluginSource : MetroWindow
    {
        public EditPluginSource(PluginSourceEditViewModel sources)
        {
            DataContext = sources;
            InitializeComponent();
            // The weak event manager is filtered to Result. Any change of Result, whether OK or
            // Cancel, closes the window.
            PropertyChangedEventManager.AddHandler(sources, DialogPropertyChanged, "Result");
            Loaded += EditPluginSource_Loaded;
        }
        private void DialogPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Result")
            {
                Close();
            }
        }

        private void EditPluginSource_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is set in Loaded, after the box is in the visual tree.
            NameBox.Focusable = true;
            Keyboard.Focus(NameBox);
        }
    }
}
