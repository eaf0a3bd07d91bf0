using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

using Infragistics.Windows.DockManager;
using Infragistics.Windows.DockManager.Events;

using MahApps.Metro.Controls;

namespace Aml.Editor.Views
{
    /// <summary>
    /// The base class for all AutomationML editor content panes.
    /// </summary>
    public class EditorContentPane : ContentPane
    {
        /// <summary>
        /// Runs the base handler first so the menu items exist before their foreground is changed.
        /// </summary>
        protected override void OnOptionsMenuOpening(PaneOptionsMenuOpeningEventArgs args)
        {
            base.OnOptionsMenuOpening(args);

            // The OptionsButton of the ContentPane gets an unwanted black background in the Dark theme
            // therefore we load another property out of the Dark theme.

            // Load the foreground color brush "MahApps.Brushes.Text" out of the Dark theme.
            Brush foreground = MainWindow.FindResource("MahApps.Brushes.Text") as Brush;

            //Iterate over all top MenuItems
            foreach (MenuItem item in args.Items.OfType<MenuItem>())
            {
                // Disabled items keep their default foreground, so they still look disabled.
                if (item.IsEnabled)
                    item.Foreground = foreground;
            }
        }
    }
}
