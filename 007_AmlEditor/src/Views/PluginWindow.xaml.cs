using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using Aml.Editor.Plugin.Contracts;

using Aml.Toolkit.XamlClasses;
using Aml.Editor.Util;

using Infragistics.Windows.DockManager;

namespace Aml.Editor.Views;

public partial class PluginWindow : EditorContentPane
{
    public IAMLEditorView Plugin { get; set; }

    public void UnloadPlugin()
    {
        // Only takes the view out of the grid; the property-changed subscription stays.
        this.ContentGrid.Children.Remove(this.Plugin as UIElement);
    }

    // We need to hook up on the property changed event of the plugin implementing INotifyPropertyChanged-interface 
    void PluginPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            // If the Plugin is active because it got the system focus we want as well that the pane containing it is active
            case nameof(IAMLEditorPlugin.IsActive):
                if (this.Plugin.IsActive)
                {
                    // Bringing the pane into view is queued at idle priority so it runs after the
                    // focus change completes.
                    Dispatcher?.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() => { this.BringIntoView(); }));
                }
                break;
            case nameof(IAMLPluginView.PaneImage):
                // The pane icon is decoded again at 16×16 from the plug-in's image source.
                if (this.Plugin.PaneImage == null) break;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = this.Plugin.PaneImage.UriSource;
                bitmapImage.DecodePixelHeight = 16;
                bitmapImage.DecodePixelWidth = 16;
                bitmapImage.EndInit();
                this.Image = bitmapImage;
                break;
        }
    }

    public PluginWindow() { InitializeComponent(); }

    /// <summary>
    /// If the view is not a UIElement or already has a parent, a warning is shown and the pane
    /// stays empty with Plugin left null.
    /// </summary>
    public PluginWindow(IAMLEditorView view)
        : this()
    {
        UIElement uielement = view as UIElement; // We assume that a Prismed module is a user control

        // Prior to trial a plugin with a view will not be instantiated and there is no View in the Editor, 
        // so the DockPanel will not contain any permanent generated element. Therefore it warrants to update the Layout data 
        // while updating layout data will be tried.

        // If wouldn't be nessesary we had not to instantiate PluginWindows prior to the plugin's load and to put it in the DockPanel.

        if (uielement == null)
        {
            MessageBox.Show("PlugIn " + view.DisplayName + " exports no UI control", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // Check for error: Try to add a control to Editor.Views but it is already inserted in the Visual tree
        else if (VisualTreeUtilities.FindParent((FrameworkElement)uielement, (e) => { return true; }) != null)
        {
            MessageBox.Show("PlugIn " + view.DisplayName + " is already inserted in the Visual tree.", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        try
        {
            this.ContentGrid.Children.Add(uielement);
            this.Plugin = view;
            if (this.Plugin is INotifyPropertyChanged propertyChanged)
            {
                // The weak event manager keeps the plug-in from holding this pane alive; an empty
                // property name receives all changes.
                PropertyChangedEventManager.AddHandler(propertyChanged, this.PluginPropertyChanged, string.Empty);
            }
            // Plug-in views that supply a pane image use it as-is; other views get it scaled to
            // 16×16.
            if ((view is IAMLPluginView pluginView) && (pluginView.PaneImage != null))
            {
                this.Image = pluginView.PaneImage;
            }
            else if (view?.PaneImage != null)
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = view.PaneImage.UriSource;
                bitmapImage.DecodePixelHeight = 16;
                bitmapImage.DecodePixelWidth = 16;
                bitmapImage.EndInit();
                this.Image = bitmapImage;
            }
        }
        catch
        {
            MessageBox.Show("AutomationML Editor cannot add the PlugIn " + view.DisplayName + " to the Editor's PlugIn pane.", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
