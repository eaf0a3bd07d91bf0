/*
 * Hosts the editor's main window and connects the shared MainViewModel singleton, the dock
 * manager, plug-ins and an external communication channel to the window's lifecycle events.
 * Startup has two stages. OnSourceInitialized binds the view model, registers the
 * application-activation and config handlers and restores the window placement. The first
 * OnContentRendered then builds the layout, loads the start document, opens communication and
 * subscribes to plug-in collection changes. Plug-ins pass through PluginsCollectionChanged, then
 * PluginActivated, then DockView and AddToolBar, and PluginTerminated and PluginClosed remove the
 * same subscriptions again. Closing saves placement, layout and config, and is cancelled when
 * unloading the current document is refused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;
using Aml.Editor.Helper;
using Aml.Editor.IPC;
using Aml.Editor.Logger;
using Aml.Editor.PlugInManager.AssemblyLoader;
using Aml.Editor.PlugInManager.ViewModels;
using Aml.Editor.Plugin.Contracts;

using Aml.Editor.Plugin.Contracts.Commanding;
using Aml.Editor.Updater.View;
using Aml.Editor.Updater.ViewModel;
using Aml.Editor.Util;
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.Communication;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Editor.ViewModels.EditorViewModels;
using Aml.Editor.ViewModels.Items;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Editor.Views;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Xml.Extensions;
using Aml.Toolkit.View;
using Aml.Toolkit.ViewModel;
using Infragistics.Windows.DockManager.Events;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using UpdateView = Aml.Editor.Updater.View.UpdateView;
using Binding = System.Windows.Data.Binding;
using Button = System.Windows.Controls.Button;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataFormats = System.Windows.DataFormats;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using MessageBox = System.Windows.MessageBox;
using Orientation = System.Windows.Controls.Orientation;
using PlacementMode = System.Windows.Controls.Primitives.PlacementMode;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;

namespace Aml.Editor
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Holds the last write time of the file for which the user answered No to the reload
        /// prompt. While the file on disk still has exactly this write time, the activation handler
        /// skips the external-change check. A new write time brings the prompt back.
        /// </summary>
        private DateTime _dontAskAgain;
        /// <summary>
        /// Set while AMLEditorApplication_Activated runs. An activation raised during that time,
        /// for example after its message box closes, returns at once instead of checking the file
        /// again. It is cleared on both the normal path and the exception path.
        /// </summary>
        private bool _handleModifications;
        /// <summary>
        /// Holds the single start page window, or null when none is open. Its Closed handler resets
        /// it to null, so the menu creates a fresh window the next time it is used.
        /// </summary>
        private StartPage _startPage;
        /// <summary>
        /// True while the update window opened by CheckForUpdates is shown. During that time the
        /// activation handler does not queue a refresh of the update information.
        /// </summary>
        private bool _updateIsOpen;
        /// <summary>
        /// Makes OnContentRendered call InitializeControls only the first time it runs. This keeps
        /// handlers from being subscribed twice and the start document from being loaded twice.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Captured once when the window is constructed. Several members below reach the same
        /// singleton through MainViewModel.Instance instead of this field.
        /// </summary>
        private readonly MainViewModel _viewModel = MainViewModel.Instance;
        /// <summary>
        /// Cleared around programmatic BringIntoView calls in OnNotifyViewActivated. This stops the
        /// ActivePaneChanged event that follows from calling Activate on plug-ins again, which
        /// would bounce activation back and forth between a plug-in and the pane it asked for.
        /// </summary>
        private bool _activatePlugin = true;

        public MainWindow()
        {
            // The DataContext is assigned before InitializeComponent so that bindings declared in
            // XAML resolve against the view model as soon as they are created.
            DataContext = _viewModel;
            // The theme is applied before the XAML content is built. The index is read from config
            // as SettingsObject<int>, so a differently typed stored value makes this cast throw
            // and the window is never constructed.
            ChooseThemesDialogWindow.SetTheme(
                this,
                ((SettingsObject<int>)AMLConfig.Instance.GetProperty("SelectedTheme"))
                    .PropertyValue, false);
            InitializeComponent();
        }

        #region Initialization


        /// <summary>
        /// Runs when the Application is initialized.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // Enables file drops on the whole window; OnPreviewDragOver and Window_Drop decide
            // which dropped items are accepted.
            AllowDrop = true;

            if (_viewModel != null)
            {
                // Gives the view model a reference back to this window.
                _viewModel.View = this;
            }
            // Registers the Application.Activated and config PropertyChanged handlers. Nothing in
            // this class removes them again, so they stay attached for the lifetime of the
            // application.
            InitializeEventHandlerAndBindings();

            Aml.Editor.API.CommandExecution.InitCommandExecution();

            // Save the Version Number of the editor in the config, the editor version can change while editing and the config-file can move between machines
            AMLConfig.Instance.GetPropertyValue("ApplicationVersion");
            // GetName().Version is nullable, so the stored version is only updated when the
            // running assembly reports one.
            Version? assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
            if(assemblyVersion != null)
            {
                var assemblyVersionString = assemblyVersion.ToString(3); // we want the version as "1.3.0" in the settings and the assembly could return different values
                AMLConfig.Instance.SetPropertyValue("ApplicationVersion", assemblyVersionString);
            }

            // The base call comes after the view model and handlers are set up and before the
            // saved placement is applied.
            base.OnSourceInitialized(e);

            // Set window bounds and show it
            new WindowPlacement().SetPlacement(this, Aml.Editor.Properties.Settings.Default.MainWindowPlacement);
        }

        /// <summary>
        /// Runs when the application is fully shown in the first time.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnContentRendered(EventArgs e)
        {
            // The base handler always runs; only the one-time initialization is guarded.
            base.OnContentRendered(e);
            // On any later call the flag is already set, so the handler returns without
            // initializing again.
            if(_initialized)
            {
                return;
            }
            InitializeControls();
            _initialized = true;
        }
        
        #endregion
        
        #region Loading Methods

        /// <summary>
        /// Load Backup file if exists 
        /// </summary>
        /// <returns>Document is Loaded.</returns>
        private static bool LoadBackup
        {
            // This only checks whether backups exist. LoadDocumentAtStart lets the user choose
            // one, and the load can still be declined there.
            get => MainViewModel.HasBackups;
        }

        /// <summary>
        /// Load last saved file.
        /// </summary>
        /// <returns>Document is Loaded.</returns>
        private static bool LoadLastRecent
        {
            // The three conditions short-circuit in order: the OpenLastDocument switch, then a
            // non-empty stored path, then the file existing on disk. The config value is unboxed
            // to bool, so a value of any other type throws here.
            get =>
                (bool)AMLConfig.Instance.GetPropertyValue("OpenLastDocument") &&
                !string.IsNullOrEmpty(Aml.Editor.Properties.Settings.Default.LastDocumentPath) &&
                File.Exists(Aml.Editor.Properties.Settings.Default.LastDocumentPath);
        }

        /// <summary>
        /// Loads a file which is given as an argument at the execution of the application.
        /// </summary>
        private bool LoadFromArgument
        {
            // True only when a view model exists and its LoadFilePath names an existing file; an
            // empty or missing path falls through to the next start option.
            get => _viewModel != null && !string.IsNullOrEmpty(_viewModel.LoadFilePath) && File.Exists(_viewModel.LoadFilePath);
        }




        #endregion

        #region Closing
        /// <summary>
        /// Runs when the Application Closed.
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnClosed(EventArgs e)
        {
            // Runs after the window has closed, so the cancellation logic in OnClosing has already
            // allowed the close.
            base.OnClosed(e);
            MainViewModel.UpdatePluginActivationMenu(true);
            // The configuration is written to config.xml in the editor's local application folder.
            AMLConfig.Instance.SaveSettings(Path.Combine(AMLUtils.AutomationMLEditorLocalApplicationFolder, "config.xml"));
        }

        /// <summary>
        /// Runs when the Application is closing.
        /// </summary>
        /// <param name="e">Event Arguments</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Save settings
            Aml.Editor.Properties.Settings.Default.MainWindowPlacement = new WindowPlacement().GetPlacement(this);
            // Placement and settings are saved before the unload attempt, so they are persisted
            // even when the close is then cancelled.
            Aml.Editor.Properties.Settings.Default.Save();

            // Ensure that Library connections are closed
            Aml.Editor.ViewModels.LibraryServer.AMLLibraryServerConfiguration.Instance.SaveServerLocks();

            // UnloadFile may refuse, for example when the user declines to drop changes. Only when
            // it succeeds are the custom layout saved, the communication closed and the base
            // closing run. Library server locks are saved in either case.
            if (_viewModel.UnloadFile(out _, true, true))
            {
                AMLUtils.SaveCustomLayout();
                Aml.Editor.ViewModels.MainViewModel.Instance.Communication?.Close();
                // The base handler is reached only on the successful path, and the window closes
                // normally.
                base.OnClosing(e);
            }
            else
            {
                // Setting Cancel keeps the window and the loaded document open.
                e.Cancel = true;
            }
        }
        #endregion

        #region WindowEvents        
        /// <summary>
        /// Runs while an object is being dragged over this instance.
        /// </summary>
        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            // Runs the base handler first, then sets the drag effect for file drops.
            base.OnPreviewDragOver(e);
            // Data that is not a file drop yields null from the as-cast. The null-conditional
            // Length comparison then evaluates to false and the drop is refused.
            string[] dropItems = e.Data.GetData(DataFormats.FileDrop, false) as string[];
            // The copy effect is offered when at least one dropped path exists and ends exactly in
            // ".aml" or ".amlx". The comparison is ordinal and case-sensitive, so a file ending in
            // ".AML" is not accepted.
            if(dropItems?.Length > 0 &&
               dropItems.Select(filename => new {filename, fi = new FileInfo(filename)})
                   .Where(a => a.fi.Exists && (Path.GetExtension(a.filename) == ".aml" ||
                                               Path.GetExtension(a.filename) == ".amlx"))
                   .Select(a => a.filename).Any())
            {
                // Shows the copy cursor; Window_Drop then loads the first matching file.
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                // Shows the no-drop cursor for folders, missing files and other extensions.
                e.Effects = DragDropEffects.None;
            }
        }
        

        #endregion

        #region Events

        /// <summary>
        /// Shows the about dialog.
        /// </summary>
        private void AboutMenu_Click(object sender, EventArgs e)
        {
            // The About window is shown modeless and owned by this window, so it stays above it
            // and closes with it.
            Window hw = new About();
            hw.Owner = this;
            hw.Show();
        }

        private void ServerConfigButton_Click(object sender, RoutedEventArgs e)
        {
            // The server configuration is reinitialized before the modal dialog edits the same
            // singleton instance.
            Aml.Editor.ViewModels.LibraryServer.AMLLibraryServerConfiguration.Instance.Reinit();
            new ServerConfigDialog(Aml.Editor.ViewModels.LibraryServer.AMLLibraryServerConfiguration.Instance).ShowDialog();
        }

        /// <summary>
        /// Keeps MainViewModel.ActiveHierarchy in step with the dock manager and tells plug-ins
        /// which view is active. A library view sets the hierarchy from its view model, and an
        /// attribute view sets it from its tree view model. A plug-in window only activates its own
        /// plug-in. Any other pane is ignored. After a library or attribute view is handled, every
        /// plug-in that implements INotifyViewActivation is told the new hierarchy's display name.
        /// </summary>
        private void ActivePaneChanged(object sender, RoutedPropertyChangedEventArgs<Infragistics.Windows.DockManager.ContentPane> e)
        {
            // Ignores events where the pane was closed (new value null) or where the same pane was
            // reported again.
            if (e.NewValue == null || Equals(e.OldValue, e.NewValue))
                return;

            // Only the main DockingManager may change the active hierarchy; the same event
            // arriving from any other sender is ignored.
            if (!Equals(sender, DockingManager))
                return;

            Infragistics.Windows.DockManager.ContentPane pane = (e.NewValue);
            AMLLibraryView view = pane as AMLLibraryView;
            if (view != null)
            {
                // A library view only becomes the active hierarchy when it really is the active
                // pane, not merely when it is reported as changed.
                if (pane.IsActivePane)
                {
                    _viewModel.ActiveHierarchy = view.DataContext as AMLLibraryViewModel;
                }
            }
            else 
            {
                CAEXAttributeView aView = pane as CAEXAttributeView;
                if (aView != null)
                {
                    // When the attribute view's DataContext is not a CAEAttributesEditorViewModel,
                    // the active hierarchy is set to null.
                    _viewModel.ActiveHierarchy = (aView.DataContext as CAEAttributesEditorViewModel)?.TreeViewModel;
                }
                else
                { 
                    var plugin = pane as PluginWindow;
                    if (plugin == null)
                        return;

                    INotifyViewActivation notify = plugin.Plugin as INotifyViewActivation;
                    // Plug-ins that cannot be notified, or that have no display name, are skipped,
                    // and the broadcast below is not reached.
                    if (notify == null || string.IsNullOrEmpty(notify.DisplayName))
                        return;

                    // A plug-in window only activates its own plug-in. Returning here keeps the
                    // other plug-ins from being notified with a hierarchy name.
                    if (_activatePlugin)
                    {
                        notify.Activate(notify.DisplayName);
                    }
                    return;
                }
            }

            // The broadcast is skipped while OnNotifyViewActivated is bringing a view forward
            // itself.
            if (_activatePlugin)
            {
                foreach (var plugin in PluginManagerViewModel.Instance.Plugins.Select(p=>p.Plugin))
                {
                    INotifyViewActivation notify = plugin as INotifyViewActivation;
                    if (notify != null)
                    {
                        // With no active hierarchy there is no name to pass on, so no plug-in is
                        // notified.
                        if (_viewModel.ActiveHierarchy != null)
                        {
                            notify.Activate(_viewModel.ActiveHierarchy.DisplayName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a toolbar with the commands of the plug-in.
        /// </summary>
        private void AddToolBar(IToolBarIntegration toolBarIntegration)
        {
            // Builds one toolbar per plug-in, with one button per command. The toolbar's Name
            // comes from PluginManagerViewModel.PluginName, and PluginTerminated later uses the
            // same mapping to find and remove it.
            try
            {
                // A plug-in without any toolbar commands gets no toolbar.
                if (!toolBarIntegration.ToolBarCommands.Any())
                {
                    return;
                }

                ToolBar pluginToolBar = new()
                {
                    Name = PluginManagerViewModel.PluginName(toolBarIntegration.DisplayName),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    BandIndex = 2,
                    ToolTip = toolBarIntegration.DisplayName,
                };

                foreach (var command in toolBarIntegration.ToolBarCommands)
                {
                    ButtonBase toolBarButton;
                    // Checkable commands become ToggleButtons. ToggleButton.IsChecked binds
                    // two-way by default, so clicking the button also writes back to the command's
                    // IsChecked property.
                    if (command.IsCheckable)
                    {
                        toolBarButton = new ToggleButton()
                        {
                            ToolTip = command.CommandToolTip,
                        };
                         Binding isCheckedBinding = new Binding("IsChecked"){ Source = command };
                        toolBarButton.SetBinding(ToggleButton.IsCheckedProperty, isCheckedBinding);    
                    }
                    else
                    {
                        toolBarButton = new Button()
                        {
                            ToolTip = command.CommandToolTip,
                        };
                    }

                    // check for icon property
                    PluginCommand plugInCommand = command as PluginCommand;
                    // An icon takes precedence over CommandButtonContent. With neither, the button
                    // shows no content, only its tooltip.
                    System.Windows.Media.ImageSource? icon = plugInCommand != null ? plugInCommand.CommandIcon : command.CommandIcon;
                    if (icon != null)
                    {
                        // MaxWidth keeps the icon at 16 pixels wide whatever the size of the
                        // source image.
                        toolBarButton.Content = new Image { Source = icon, MaxWidth=16 };
                    }
                    else if (command.CommandButtonContent != null)
                    {
                        toolBarButton.Content = command.CommandButtonContent;
                    }

                    // A Binding that has a Source but no path binds the command object itself to
                    // the button's Command property.
                    var binding = new Binding() { Source = command };
                    toolBarButton.SetBinding(ButtonBase.CommandProperty, binding);
                    // Disabled buttons still show their tooltip, so the user can see what an
                    // unavailable command does.
                    ToolTipService.SetShowOnDisabled(toolBarButton, true);

                    pluginToolBar.Items.Add(toolBarButton);
                }
                // The toolbar is added to the tray only after all buttons are created. If an
                // exception is thrown before this point, no partial toolbar is added.
                ToolBarTray.ToolBars.Add(pluginToolBar);
            }
            catch (Exception ex)
            {
                // Failures are reported to the user but not rethrown, so plug-in activation
                // continues.
                MessageBox.Show($"PlugIn toolbar installation failed:\n{ex}", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs when the Applications gets activated.
        /// </summary>
        private void AMLEditorApplication_Activated(object sender, EventArgs e)
        {
            // Re-entrant activations are dropped while an earlier activation is still being
            // handled.
            if (_handleModifications) return;
            try
            {
                _handleModifications = true;
                
                // The check only applies when a document is loaded and its file still exists.
                // Unsaved new documents and files deleted on disk are skipped.
                if(_viewModel.CAEXDocument != null && File.Exists(_viewModel.FilePath))
                {
                    FileInfo fileInfo = new FileInfo(_viewModel.FilePath);
                    DateTime lastFileModificationDate = fileInfo.LastWriteTime;

                    // Check if "don't ask again" was used earlier and the file has not changed since then, skip checks in that case
                    if (_dontAskAgain == lastFileModificationDate)
                    {
                        _handleModifications = false;
                        return;
                    }
                    
                    // If file modification date is five seconds older then we reload otherwise not (problem if file is loaded while program starts)
                    DateTime modDate = _viewModel.FileModificationDate + TimeSpan.FromSeconds(5);
                    if(lastFileModificationDate.CompareTo(modDate) == 1)
                    {
                        MessageBoxResult result;
                        // LoadChangedFilesAlways, which the LoadLibrariesSilent communication
                        // command sets, skips the prompt and always reloads.
                        if (!_viewModel.LoadChangedFilesAlways)
                        {
                            // The prompt warns about losing edits only when the document is
                            // modified. It defaults to No, and ServiceNotification shows it as a
                            // service notification.
                            result = MessageBox.Show(fileInfo + (_viewModel.IsModified ? " has been changed externally! Do you want to reload it? Warning: all changes made with the AutomationML Editor will be lost!" : " has been changed externally! Do you want to reload it?"),
                                "AMLEditor", MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.No, MessageBoxOptions.ServiceNotification);
                        }
                        else
                        {
                            result = MessageBoxResult.Yes;
                        }

                        switch (result)
                        {
                            case MessageBoxResult.Yes:
                                {
                                    // Reloads the same path. Afterwards FileModificationDate
                                    // reflects the new load, so the next activation does not
                                    // prompt again.
                                    _viewModel.Load(_viewModel.FilePath, false, false);
                                }
                                break;

                            case MessageBoxResult.No:
                                // Remembers the declined write time so that later activations stop
                                // asking until the file is written again.
                                _dontAskAgain = lastFileModificationDate;
                                break;
                        }
                    }
                }

                // The update information is refreshed at Background priority, after pending UI
                // work, and only when the update window is not open.
                if(!_updateIsOpen)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
                                                                                            {
                                                                                                _viewModel.MessageViewModel.RefreshUpdate();
                                                                                            }));
                }
                // The guard is cleared before returning on the normal path.
                _handleModifications = false;
            }
            catch(Exception ex)
            {
                // The guard is cleared on failure too; otherwise every later activation would be
                // ignored.
                _handleModifications = false;
                MessageBox.Show(this, ex.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                // The error is logged with its stack trace when a text logger is available.
                LoggerService.GetTextLogger()?.WriteLog(LogLevel.Error, $"Error message: {ex.Message}, Stack: {ex.StackTrace} ");
            }
        }

        /// <summary>
        /// Runs when AMLHome Button was clicked and opens a Browser Page for the AMLHome Webpage.
        /// </summary>
        private void AMLHome_Click(object sender, EventArgs e)
        {
            // UseShellExecute makes the operating system open the address with its default
            // handler.
            Process.Start(new ProcessStartInfo() { UseShellExecute = true, FileName = StartPageViewModel.AMLHome });
        }

        /// <summary>
        /// Runs when an object is being dragged over a pane tab item.
        /// </summary>
        private void AMLLibraryView_DragOver(object sender, DragEventArgs e)
        {
            // Dragging a tree node over the tab of an inactive pane activates that pane, so the
            // node can be dropped into its content. Other dragged data does not switch panes.
            if (sender is Infragistics.Windows.DockManager.PaneTabItem paneTabItem && !paneTabItem.Pane.IsActiveDocument)
            {
                if (e.Data?.GetData(typeof(AMLNodeViewModel)) is AMLNodeViewModel)
                    paneTabItem.Pane.Activate();
            }
        }

        private void BackButtonOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes the selection change arguments unchanged to the view model's navigation
            // command.
            MainViewModel.Instance.NavigationChangedCommand.Execute(e);
        }

        /// <summary>
        /// Runs when the back to normal view button is clicked.
        /// </summary>
        private void BackToNormalView_Click(object sender, MouseButtonEventArgs e)
        {
            // Restoring applies only while the window is in the maximized layout; otherwise the
            // click does nothing.
            if (!AMLUtils.WindowIsMaximized)
                return;
            AMLUtils.RestoreNormalWindowLayout();
        }

        /// <summary>
        /// Determines whether this instance is open window.
        /// </summary>
        /// <param name="name">The name of the window aka the x:Name attribute value.</param>
        /// <returns><c>true</c> if the specified window is open; otherwise, <c>false</c>.</returns>
        private static bool IsWindowOpen<T>(string name = "") where T : Window
        {
            // With an empty name, any open window of type T counts. Otherwise a window's Name must
            // match exactly and case-sensitively.
            return string.IsNullOrEmpty(name) ? Application.Current.Windows.OfType<T>().Any() : Application.Current.Windows.OfType<T>().Any(w => w.Name.Equals(name));
        }

        /// <summary>
        /// Opens the theme selection dialog.
        /// </summary>
        private void ChangeThemeMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Checks that a MainWindow with this window's own Name is open. If Name is empty,
                // any open MainWindow satisfies the check.
                if (!IsWindowOpen<MainWindow>(Name))
                    return;

                // The dialog receives the dock manager so it can restyle the docked panes
                // directly.
                ChooseThemesDialogWindow window = new ChooseThemesDialogWindow
                {
                    Owner = this,
                    DockManager = DockingManager
                };
                window.ShowDialog();

                // The selected index is stored after the dialog closes, however it was closed, and
                // the constructor applies it again at the next start.
                AMLConfig.Instance.SetPropertyValue("SelectedTheme", window.SelectedThemeIndex);
            }
            catch (Exception ex)
            {
                // Theme errors are shown to the user and do not propagate.
                MessageBox.Show(this, "Unable to change theme!\n" + ex.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Checks the for updates.
        /// </summary>
        private void CheckForUpdates()
        {
            // There are two preconditions, each with its own message: an update must be available,
            // and the update model must exist.
            if (!StartPageViewModel.IsUpdateAvailable)
            {
                MessageBox.Show("You are already using the latest version", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (_viewModel.MessageViewModel.UpdateModel == null)
            { 
                MessageBox.Show("AutomationML Editor Update server is not connected!", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The update window is created later through the dispatcher, not inside the caller's
            // event handling.
            Dispatcher.BeginInvoke(new System.Action(() =>
                                                                                {
                                                     var um = _viewModel.MessageViewModel.UpdateModel;
                                                     // The update model receives the view model's
                                                     // UnloadFile, so it can unload the open document
                                                     // before updating.
                                                     um.Unload = _viewModel.UnloadFile;
                                                     UpdateView window = new UpdateView(um)
                                                     {
                                                         Owner = this
                                                     };
                                                     // The flag is reset when the update window closes,
                                                     // however it closes, so activation refreshes update
                                                     // information again.
                                                     window.Closed += (s, args) =>
                                                                      {
                                                                          _updateIsOpen = false;
                                                                      };
                                                     _updateIsOpen = true;
                                                     window.Show();
                                                     // When the update reports a result, the cursor is
                                                     // restored and the update window closed on the UI
                                                     // thread. Only an OK result also closes the main
                                                     // window, which runs the normal OnClosing path.
                                                     um.Updated += (s, e) =>
                                                                   {
                                                                       Dispatcher.Invoke(() =>
                                                                                                {
                                                                                                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                                                                                                    window.Close();
                                                                                                    if (e == System.Windows.Forms.DialogResult.OK)
                                                                                                    {
                                                                                                        Close();
                                                                                                    }
                                                                                                });
                                                                   };
                                                 }));
        }

        /// <summary>
        /// Raised when the <see cref="CheckUpdateBtn"/> is clicked.
        /// </summary>
        private void CheckUpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same update flow as the notification button and the reminder.
            CheckForUpdates();
        }

        /// <summary>
        /// Opens the context button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ContextButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens a button's own context menu on a left click. Senders that are not buttons, and
            // buttons without a menu, are ignored.
            var button = sender as Button;
            if (button == null)
                return;

            if (button.ContextMenu == null)
                return;

            // PlacementTarget is set before IsOpen, so the menu opens relative to the button.
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.IsOpen = true;
        }
        /// <summary>
        /// Run when contextmenu opens
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ContextButtonClicked(object sender, RoutedEventArgs e)
        {
            // Unlike ContextButton_Click, this variant also enables the menu and places it below
            // the button.
            var button = sender as Button;
            if (button?.ContextMenu == null)
                return;

            button.ContextMenu.IsEnabled = true;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = PlacementMode.Bottom;
            button.ContextMenu.IsOpen = true;
        }
        /// <summary>
        /// Shows the disclaimer of the LicenseFile.
        /// </summary>
        private void DisclaimerMenue_Click(object sender, EventArgs e)
        {
            // The license disclaimer is shown modeless and owned by this window.
            Window hw = new LicenseDisclaimerWindow();
            hw.Owner = this;
            hw.Show();            
        }

        /// <summary>
        /// Wraps a plug-in view in a PluginWindow and places it in the container chosen by
        /// InitialDockPosition. File, Header and the two docked positions are pinned. An unknown
        /// position throws ArgumentOutOfRangeException before any activation happens. The pane is
        /// then activated, its close behavior, selection events and theme are wired up, and the
        /// window is returned.
        /// </summary>
        private PluginWindow DockView(IAMLEditorView view)
        {
            PluginWindow pw = new PluginWindow(view);
            switch (view.InitialDockPosition)
            {
                case DockPositionEnum.Center:
                    PluginContainer.Items.Add(pw);
                    break;
                case DockPositionEnum.CenterMaximized:
                    // If the window is not yet in the maximized layout, the active view is
                    // maximized first. When no hierarchy is active, the instance hierarchy is
                    // asked to activate, so there is a view to maximize.
                    if (!AMLUtils.WindowIsMaximized)
                    {
                        if (_viewModel.ActiveHierarchy == null)
                        {
                            _viewModel.InstanceHierarchy.RaisePropertyChanged("Activate");
                        }
                        _viewModel.MaximizeActiveViewCommand.Execute(null);
                    }
                    // The relative size of 200 by 100 gives the plug-in container twice the width
                    // of its height relative to its siblings.
                    Infragistics.Windows.DockManager.SplitPane.SetRelativeSize(PluginContainer, new Size(200, 100));
                    PluginContainer.Items.Add(pw);
                    break;
                case DockPositionEnum.File:
                    FileGroupView.Items.Add(pw);
                    pw.IsPinned = true;
                    break;
                case DockPositionEnum.Header:
                    HeaderGroupView.Items.Add(pw);
                    pw.IsPinned = true;
                    break;
                case DockPositionEnum.BottomDocked:
                    DockedBottomPluginContainer.Items.Add(pw);
                    pw.IsPinned = true;
                    break;
                case DockPositionEnum.TopDocked:
                    DockedTopPluginContainer.Items.Add(pw);
                    pw.IsPinned = true;
                    break;
                case DockPositionEnum.Floating:
                    FloatinPlugIn.Items.Add(pw);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(view));
            }
                
            // The pane header shows the view's display name, and AllowClose follows the view's
            // CanClose.
            pw.Header = view.DisplayName;
            pw.AllowClose = view.CanClose;
            
            // The active tree view is disabled while the plug-in is activated and enabled again
            // afterwards, so it takes no input during activation. The disabled view is kept so that
            // the same view is enabled again even if activation changes the active hierarchy.
            var disabledView = MainViewModel.Instance.ActiveHierarchy?.View;
            // A missing active hierarchy means nothing is disabled and nothing needs enabling
            // afterwards.
            if (disabledView != null)
                disabledView.IsEnabled = false;

            try
            {
                // Views registered in the plug-in manager are always activated. Other views, such
                // as those added by a view collection, are activated only if their plug-in is
                // already active.
                if (PluginManagerViewModel.Instance.Plugins.Select(p => p.Plugin).Contains(view))
                {
                    pw.Activate();
                }
                else
                {
                    // if the plugin was loaded after first activation it needs to be activated now
                    if (pw.Plugin.IsActive)
                    {
                        pw.Activate();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed activation is reported and logged, but the window stays docked and is
                // still returned.
                MessageBox.Show("Plugin activation failed. See the logfile for details.", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                LoggerService.GetTextLogger()?.WriteException(ex);
            }

            // Only closeable panes get the Closed handler. RemovePane takes the pane out of the
            // dock manager instead of just hiding it, and PluginClosed then unloads the plug-in.
            if (pw.AllowClose)
            {
                pw.Closed += PluginClosed;
                pw.CloseAction = Infragistics.Windows.DockManager.PaneCloseAction.RemovePane;
            }

            // Selections in the plug-in are forwarded to PlugInSelectionHandler; PluginClosed
            // removes this subscription again.
            if (view is ISupportsSelection pluginView)
            {
                pluginView.Selected += PlugInSelectionHandler;
            }

            if (view is ISupportsThemes zoomedView)
            {
                // The current theme is passed to plug-ins that support themes, so they match the
                // editor on first display.
                ChooseThemesDialogWindow.ChangeThemeForPlugIn(ChooseThemesDialogWindow.SelectedTheme, zoomedView);
            }

            // ReSharper disable once PossibleNullReferenceException
            if (disabledView != null)
                disabledView.IsEnabled = true;
                
            // Returns the docked pane so callers such as MultipleView_ViewAdded can subscribe to
            // its plug-in.
            return pw;
        }

        /// <summary>
        /// Draws the link lines.
        /// </summary>
        private async void DrawLinkLinesButtonClick(object sender, RoutedEventArgs e)
        {
            // SelectionChange is cleared while the interface class list is refreshed and the
            // drop-down's ItemsSource replaced, and set again after that.
            _viewModel.SelectionChange = false;
            DropDownButton editor = sender as DropDownButton;
            if (editor == null) return;
            // When the update reports failure, the drop-down keeps its previous items.
            if (!await _viewModel.UpdateInterfaceClassList(true))
                return;           
            // Assigned only after a successful update.
            editor.ItemsSource = _viewModel.InterfaceClassList;
            _viewModel.SelectionChange = true;
        }

        private void EditZoomButton_Click(object sender, RoutedEventArgs e)
        {
            // The zoom dialog is modal, and its result is read from the view model after it
            // closes.
            var vm = new ZoomViewModel();
            var zmWindow = new ZoomMode(vm) { Owner = this };
            zmWindow.ShowDialog();
            // Cancelling the dialog leaves the zoom factor unchanged.
            if (vm.Result != System.Windows.Forms.DialogResult.OK)
                return;

            // The dialog works in percent and config stores a factor; for example, 150 becomes
            // 1.5. Setting the value raises PropertyChanged, and OnConfigPropertyChanged then
            // passes it to the adorner and to the plug-ins.
            double factor = vm.ZoomFactor / 100.0;
            AMLConfig.Instance.SetPropertyValue("ZoomFactor", factor);
        }

        private void EnterItem(object sender, RoutedEventArgs e)
        {
            // Selects the hovered item so the drop-down highlights it; LeaveItem clears the
            // selection again.
            FrameworkElement fe = sender as FrameworkElement;
            if (fe != null)
            {
                var nodeViewModel = fe.DataContext as ItemBrowserViewModel;
                if (nodeViewModel != null)
                {
                    nodeViewModel.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Runs a command a plug-in asks the editor to execute. The whole body runs synchronously
        /// on the UI thread through Dispatcher.Invoke, so plug-ins may call it from another thread.
        /// Success is read from the view model's state after each command. Any exception, including
        /// the ArgumentOutOfRangeException for an unknown command, is stored in args.Error and
        /// leaves the result false.
        /// </summary>
        private bool ExecuteEditorCommandInvokedFromPlugIn(IAMLEditorPlugin source, AMLEditorCommandEnum command, EditorCommandArguments args)
        {
            bool success = false;
            // Cancelled is reset first, so only the cases below can set it.
            args.Cancelled = false;
            Dispatcher?.Invoke(() =>
            {
                try
                {
                    switch (command)
                    {
                        case AMLEditorCommandEnum.CloseFile:
                            if (_viewModel.CloseCommand.CanExecute(null))
                            {
                                _viewModel.CloseCommand.Execute(null);
                                // The close counts as successful only when no document remains.
                                // When the user keeps the document, for example by declining to
                                // discard changes, the call is marked as cancelled.
                                success = _viewModel.CAEXDocument == null;
                                if (!success)
                                {
                                    args.Cancelled = true;
                                }
                            }
                            break;
                        case AMLEditorCommandEnum.SaveFile:
                            if (_viewModel.SaveAMLCommand.CanExecute(null))
                            {
                                _viewModel.SaveAMLCommand.Execute(null);
                                // The save counts as successful only when the document is no
                                // longer modified afterwards.
                                success = !_viewModel.IsModified;
                                if (!success)
                                {
                                    args.Cancelled = true;
                                }
                            }
                            break;
                        case AMLEditorCommandEnum.GetSelectedNodeText:
                            // If capturing is not possible, or nothing was captured, the result
                            // stays false without setting Cancelled.
                            if (!_viewModel.ActiveHierarchy.CaptureCommandCanExecute(null))
                                break;

                            _viewModel.ActiveHierarchy.CaptureCommandExecute(true);
                            if (_viewModel.ActiveHierarchy.CaptureResult == null)
                                break;


                            success = true;
                            args.Result = _viewModel.ActiveHierarchy.CaptureResult;
                            break;
                        case AMLEditorCommandEnum.GetCAEXFile:
                            if (_viewModel.CAEXDocument != null)
                            {
                                // The outcome is the CaexFile field being set on the arguments.
                                GetCAEXFileCommandArguments a = args as GetCAEXFileCommandArguments;
                                // Only GetCAEXFileCommandArguments can carry the file. Other
                                // argument types leave success false.
                                if (a != null)
                                {
                                    a.CaexFile = _viewModel.CAEXDocument.CAEXFile;
                                    success = true;
                                }
                            }
                            break;
                        case AMLEditorCommandEnum.NewFile:
                            if (_viewModel.NewDocumentCommand.CanExecute(null))
                            {
                                CAEXDocument original = _viewModel.CAEXDocument;
                                _viewModel.NewDocumentCommand.Execute(null);
                                // A new document means a different instance. If the reference is
                                // unchanged, the command did not replace the document and the call
                                // counts as cancelled.
                                success = !ReferenceEquals(original, _viewModel.CAEXDocument);
                                if (!success)
                                {
                                    args.Cancelled = true;
                                }
                            }
                            break;
                        case AMLEditorCommandEnum.OpenFile:
                            if (_viewModel.OpenAMLCommand.CanExecute(null))
                            {
                                OpenFileCommandArguments a = args as OpenFileCommandArguments;
                                if (a != null)
                                {
                                    // The current file is unloaded first and the user may refuse.
                                    // FilePath is preferred over FileContent, and if neither is
                                    // given, success stays false and the call is marked as
                                    // cancelled.
                                    if (_viewModel.UnloadFile(out _, false, true))
                                    {
                                        if (!string.IsNullOrEmpty(a.FilePath))
                                        {
                                            success = _viewModel.LoadFromFile(a.FilePath, true);
                                        }
                                        else if (a.FileContent != null)
                                        {
                                            success = _viewModel.LoadFromStream(a.FileContent, true);
                                        }
                                    }

                                    if (!success)
                                    {
                                        args.Cancelled = true;
                                    }
                                }
                            }
                            break;
                        case AMLEditorCommandEnum.ImportFromFile:
                            if (_viewModel.ImportFromFileCommand.CanExecute(null))
                            {
                                ImportLibrariesCommandArguments a = args as ImportLibrariesCommandArguments;
                                if (a != null)
                                {
                                    // A non-silent import stores ImportLibraries' return value as
                                    // Cancelled. A silent import restricts itself to the named
                                    // libraries and returns its own success.
                                    if (!a.IsSilent)
                                    {
                                        a.Cancelled = _viewModel.ImportLibraries(new string[] { a.FilePath });
                                        success = !a.Cancelled;
                                    }
                                    else
                                    {
                                        success = _viewModel.ImportLibrariesSilent(new string[] { a.FilePath }, a.LibraryNames);
                                    }
                                }
                            }
                            break;
                        default:
                            // Thrown inside the try, so the caller receives it in args.Error and
                            // not as an exception.
                            throw new ArgumentOutOfRangeException(nameof(command), command, null);
                    }

                }
                catch (Exception ex)
                {
                    // The error is handed back through the arguments, and success keeps whatever
                    // value it had when the exception occurred.
                    args.Error = ex;
                }
            });
            return success;
        }

        /// <summary>
        /// HelpContentMenuItem
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HelpContentMenuItem_Click(object sender, EventArgs e)
        {
            // The documentation window is modeless and owned by this window.
            Window hw = new DocumentationWindow();
            hw.Owner = this;
            hw.Show();  
        }

        /// <summary>
        /// Handles the Click event of the HideAlert control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void HideAlert_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the flag hides the invalid library version alert.
            _viewModel.LibrarySignature.HasInvalidVersions = false;
        }




        /// <summary>
        /// Registers the handlers for the application activation and the configuration changes.
        /// </summary>
        private void InitializeEventHandlerAndBindings()
        {
            // which events of the Application need to be handled?
            Application.Current.Activated += AMLEditorApplication_Activated;
            // Config changes are observed so that zoom changes reach the adorner and the plug-ins.
            AMLConfig.Instance.PropertyChanged += OnConfigPropertyChanged;
        }

        /// <summary>
        /// Deselects the item when the mouse leaves it.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void LeaveItem(object sender, MouseEventArgs e)
        {
            // Clears the hover selection that EnterItem set, for combo box items only.
            ComboBoxItem cbItem = sender as ComboBoxItem;
            if (cbItem != null)
            {
                var nodeViewModel = cbItem.DataContext as ItemBrowserViewModel;
                if (nodeViewModel != null)
                {
                    nodeViewModel.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Opens the license dialog.
        /// </summary>
        private void LicenseMenue_Click(object sender, EventArgs e)
        {
            // The licensing dialog is shown modally.
            new Aml.Editor.Views.Dialogs.Licensing(new LicensingViewModel(true)).ShowDialog();
        }

        /// <summary>
        /// Loads a backup, the file given as argument, the last recent file or a new document at start.
        /// </summary>
        private bool LoadDocumentAtStart()
        {
            // The start options are tried in order: a chosen backup, then the command-line file,
            // then the last recent file, then a new document. It returns true when an existing
            // file was loaded and false when a new document was created.
            if (LoadBackup)
            {
                MessageBoxResult result;
                string filename = "";

                var backupViewModel = new BackupViewModel();
                Window bsw = new BackupSelection(backupViewModel);
                bsw.Owner = this;
                bsw.ShowDialog();
                // Only an OK result with a selected backup counts as accepted; closing the dialog
                // in any other way skips the backup.
                if (backupViewModel.Result == System.Windows.Forms.DialogResult.OK)
                {
                    filename = backupViewModel.SelectedBackupFile.FullName;
                    result = MessageBoxResult.Yes;
                }
                else
                {
                    result = MessageBoxResult.No;
                }

                // Load Backup
                if (result == MessageBoxResult.Yes)
                {
                    // The backup is loaded and then saved as a regular file. Only if that save
                    // succeeds is the saved file reloaded from its new path and the backup file
                    // deleted.
                    _viewModel.Load(filename, true, false);

                    if (_viewModel.SaveAsCurrentAMLFileToDisk("", null, null))
                    {
                        // The saved path is read before CloseCommand runs, so it can be reloaded
                        // after the close.
                        string file = _viewModel.FilePath;
                        _viewModel.CloseCommand.Execute(null);
                        _viewModel.Load(file, true, false);
                        // The backup is deleted only after its content has been saved and reloaded
                        // from the new location.
                        File.Delete(filename);
                        return true;
                    }

                    // Backup lading was canceled, Closing file;
                    _viewModel.UnloadFile(out _, false, false);
                }
            }

            // When the backup is declined or not saved, the method falls through to the
            // command-line file.
            if (LoadFromArgument)
            {
                _viewModel.Load(_viewModel.LoadFilePath, true, false);
                return true;
            }

            // This option applies only when OpenLastDocument is enabled and the stored path
            // exists.
            if (LoadLastRecent)
            {
                _viewModel.Load(Aml.Editor.Properties.Settings.Default.LastDocumentPath, true, false);
                return true;
            }

            // load new Document
            AMLConfig.Instance.SetPropertyValue("EnableCAEX3", AMLConfig.Instance.GetPropertyValue("DefaultCAEX3"));
            // EnableCAEX3 is copied from DefaultCAEX3 just before this call, so the new document
            // follows the configured default.
            _viewModel.NewDocumentCommand.Execute(null);
            return false;
        }

        /// <summary>
        /// Dynamically loads plugins and configures the plugin manager. 
        /// </summary>
        internal async Task LoadPluginsAsync()
        {
            // The status text is shown while plug-ins load and cleared afterwards.
            _viewModel.StatusText = "Loading PlugIns ...";
            // The plug-in manager is initialized with this window before any plug-in is loaded.
            await PluginManagerViewModel.InitPluginManagerViewModel(this);
            await Task.Run(() =>
            {
                // Loading runs on a thread-pool thread so the UI stays responsive. After the
                // await, execution continues on the calling context.
                PluginLoader.LoadPlugins();
            });
            // Bindings are refreshed once loading is done, so the views reflect the loaded
            // plug-ins.
            _viewModel.UpdateBindings();
            _viewModel.StatusText = "";
        }

        private void MainViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Registered only for the IsClosed property through PropertyChangedEventManager. When
            // the view model reports it is closed, the window closes too, which runs OnClosing.
            if (_viewModel.IsClosed)
            {
                Close();
            }
        }

        private void MakeSuggestion_Click(object sender, RoutedEventArgs e)
        {
            // The suggestion report is a modal dialog owned by this window.
            Window sw = new SuggestionReport();
            sw.Owner = this;
            sw.ShowDialog();
        }

        /// <summary>
        /// Dynamically generates a view for the specified editor object if IsMultipleView is true.
        /// </summary>
        /// <param name="editorView">The editor view.</param>
        private void MultipleView_ViewAdded(object sender, IAMLEditorView editorView)
        {
            // Docking is deferred to Background priority, after the plug-in's own event handling.
            // Each added view then gets a PluginTerminated subscription, and a ViewActivated
            // subscription when it supports activation notification.
            Dispatcher?.BeginInvoke(DispatcherPriority.Background, new Action<IAMLEditorView>((e) =>
                                                                  {
                                                                      var docked = DockView(e);
                                                                      if (docked == null)
                                                                          return;

                                                                      docked.Plugin.PluginTerminated += PluginTerminated;
                                                                      if (docked.Plugin is INotifyViewActivation notifiableView)
                                                                      {
                                                                          notifiableView.ViewActivated += OnNotifyViewActivated;
                                                                      }
                                                                  }), editorView);
        }

        private void NavigateBackButtonClick(object sender, RoutedEventArgs e)
        {
            var but = sender as Button;
            var comboEditor = but?.Content as Infragistics.Controls.Editors.XamComboEditor;
            // The drop-down opens only when the navigator has a back entry.
            if ((comboEditor == null) || (!MainViewModel.Navigator.CanGoBack)) return;
            comboEditor.IsEnabled = true;
            comboEditor.IsDropDownOpen = true;
            // Removing the handler before adding it keeps exactly one subscription, however often
            // the button is clicked.
            comboEditor.DropDownClosed -= Navigator_DropDownClosed;
            comboEditor.DropDownClosed += Navigator_DropDownClosed;
        }

        private void Navigator_DropDownClosed(object sender, EventArgs e)
        {
            var ce = sender as Infragistics.Controls.Editors.XamComboEditor;
            if (ce != null)
            {
                // The combo editor is disabled again once its drop-down closes; it is only enabled
                // while NavigateBackButtonClick has it open.
                ce.IsEnabled = false;
            }
        }

        /// <summary>
        /// Raised when the <see cref="NotifyUpdateBtn"/> is clicked.
        /// </summary>
        private void NotifyUpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            CheckForUpdates();
        }

        private void OnCommunicationDataReceived(object sender, CommunicationEventArgs e)
        {
            var msg = e.Message;
            var communication = sender as CommunicationViewModel;
            // Messages that carry a command are executed on the dispatcher at Background priority.
            // Command types not listed in the switch are ignored.
            if (msg.Command != null)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
                                                                                        {
                                                                                            var value = msg.Command.Arguments;
                                                                                            switch (msg.Command.CommandType)
                                                                                            {
                                                                                                case EditorComandEnum.ExpandByPath:
                                                                                                    // The communication view model carries out expand
                                                                                                    // and select commands itself. When the sender is not
                                                                                                    // a CommunicationViewModel, these commands do
                                                                                                    // nothing.
                                                                                                    communication?.ExpandByPath(msg.Command);
                                                                                                    break;
                                                                                                case EditorComandEnum.ExpandByID:
                                                                                                    communication?.ExpandByID(msg.Command);
                                                                                                    break;
                                                                                                case EditorComandEnum.SelectPath:
                                                                                                    communication?.SelectByPath(msg.Command);
                                                                                                    break;
                                                                                                case EditorComandEnum.SelectID:
                                                                                                    communication?.SelectByID(msg.Command);
                                                                                                    break;
                                                                                                case EditorComandEnum.Load:
                                                                                                    // OpenDocumentFromCommand sends its reply later,
                                                                                                    // once the FileLoaded event reports the outcome.
                                                                                                    OpenDocumentFromCommand(communication, msg.Command);
                                                                                                    break;
                                                                                                case EditorComandEnum.LoadLibrariesSilent:
                                                                                                    // After this command, externally changed files are
                                                                                                    // reloaded without a prompt (see
                                                                                                    // AMLEditorApplication_Activated). The command is
                                                                                                    // acknowledged at once.
                                                                                                    _viewModel.LoadChangedFilesAlways = true;
                                                                                                    communication?.SendReply(msg.Command, "", true);                                                                                                    
                                                                                                    break;
                                                                                                case EditorComandEnum.SetActive:
                                                                                                    // A null communication compares as not false, so the
                                                                                                    // active hierarchy is still set in that case.
                                                                                                    if (communication?.CanCommunicate(msg.Command) != false)
                                                                                                    {
                                                                                                        _viewModel.SetActiveHierarchy(value);
                                                                                                        communication?.SendReply(msg.Command, "", true);
                                                                                                    }
                                                                                                    break;
                                                                                            }
                                                                                        }));
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new System.Action(() =>
                    {
                    }));
            }
        }
        private void OnCommunicationDisconnected(object sender, EventArgs e)
        {
            // Only the view model's connection flag is cleared; the handlers stay attached.
            Aml.Editor.ViewModels.MainViewModel.Instance.IsConnected = false;
        }

        /// <summary>
        /// Runs when a configuration property of the editor configuration has been changed.
        /// </summary>
        private void OnConfigPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ZoomFactor is handled. The value must be stored as a double, because the cast
            // throws otherwise.
            switch (e.PropertyName)
            {
                case "ZoomFactor":
                    double zoomFactor = (double)AMLConfig.Instance.GetPropertyValue(e.PropertyName);
                    // The new factor goes to the link line adorner and then to each plug-in that
                    // implements ISupportsUIZoom.
                    TreeViewLinksAdorner.ZoomFactor = zoomFactor;

                    foreach (var plugin in PluginManagerViewModel.Instance.Plugins.Where(p => p.Plugin is ISupportsUIZoom))
                    {
                        ((ISupportsUIZoom)plugin.Plugin).OnUIZoomChanged(zoomFactor);
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs when a configuration property of the OnDocumentLoadingPropertyChanged event args.
        /// </summary>
        private void OnDocumentLoadingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Once a document has finished loading, communication is opened if a channel
                // exists and is not yet connected.
                case "IsSuccessfullyCompleted":
                    CommunicationViewModel communication = Aml.Editor.ViewModels.MainViewModel.Instance.Communication;
                    if (communication != null && !communication.IsConnected)
                        OpenCommunication();
                    break;
            }
        }

        /// <summary>
        /// Brings forward the view a plug-in asked for. With SynchronActivation set, the visible
        /// library view whose display name matches that value is used. Otherwise the plug-in's own
        /// window is used. In both cases nothing happens if the target is already active, and the
        /// BringIntoView is deferred with _activatePlugin cleared, so ActivePaneChanged does not
        /// notify plug-ins back.
        /// </summary>
        private void OnNotifyViewActivated(object sender, ViewActivationEventArgs e)
        {
            INotifyViewActivation notifyView = sender as INotifyViewActivation;
            if (notifyView != null)
            {
                if (!string.IsNullOrEmpty(e.SynchronActivation))
                {
                    AMLLibraryView libView =
                        DockingManager.GetPanes(Infragistics.Windows.DockManager.PaneNavigationOrder.VisibleOrder)
                        .OfType<AMLLibraryView>().FirstOrDefault(p => (p.DataContext as AMLLibraryViewModel)?.DisplayName == e.SynchronActivation);
                    // The library view is brought forward only when it is neither the active
                    // document nor the active pane.
                    if (libView != null && (!libView.IsActiveDocument && !libView.IsActivePane))
                    {
                        Dispatcher.BeginInvoke(new System.Action(() =>
                                                                                {
                                                                                    // Cleared only for the duration of the BringIntoView
                                                                                    // call and set again right after it.
                                                                                    _activatePlugin = false;
                                                                                    libView.BringIntoView();
                                                                                    _activatePlugin = true;                                                                        
                                                                                }));
                    }
                }
                else
                {
                    PluginWindow pluginWindow =
                        DockingManager.GetPanes(Infragistics.Windows.DockManager.PaneNavigationOrder.ActivationOrder)
                        .OfType<PluginWindow>().FirstOrDefault(p => p.Plugin == notifyView);
                    // A plug-in window that is already the active pane is left as it is.
                    if (pluginWindow != null && !pluginWindow.IsActivePane)
                    {
                        Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            _activatePlugin = false;
                            pluginWindow.BringIntoView();
                            _activatePlugin = true;
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Checks for updates or closes the Dialog.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="updateNow">if set to <c>true</c> the update is checked at once; otherwise, <c>false</c>.</param>
        private void OnRemindUpdate(object sender, bool updateNow)
        {
            // Choosing to update now goes straight to CheckForUpdates.
            if (updateNow)
            {
                CheckForUpdates();
                return;
            }

            RemindLaterView rlw = new RemindLaterView
            {
                Owner = this,
                DataContext = _viewModel.MessageViewModel.UpdateModel,
            };
            // The reminder dialog is modal and shows the update model.
            rlw.ShowDialog();

            // If updateNow is not pressed -> set Later
            if (UpdateSettings.RemindLater.HasValue) return;

            // update has been checked -> Check for update
            CheckForUpdates();
        }

        private void OpenCommunication()
        {
            // The channel is connected before the handlers are attached; IsConnected is set
            // without checking the result of Connect.
            Aml.Editor.ViewModels.MainViewModel.Instance.Communication.Connect();
            Aml.Editor.ViewModels.MainViewModel.Instance.IsConnected = true;
            Aml.Editor.ViewModels.MainViewModel.Instance.Communication.DataReceived += OnCommunicationDataReceived;
            Aml.Editor.ViewModels.MainViewModel.Instance.Communication.Disconnected += OnCommunicationDisconnected;
        }

        private void OpenDocumentFromCommand(CommunicationViewModel Communication, EditorCommand Command)
        {
            // An empty or non-existent path gets a failure reply at once and nothing is loaded.
            if (string.IsNullOrEmpty(Command.Arguments) || !File.Exists(Command.Arguments))
            {
                Communication.SendReply(Command, "No existing file defined", false);
                return;
            }

            EventHandler<bool> onFileLoaded = null;
            // The handler removes itself on the first FileLoaded event, so a later load does not
            // send a second reply for this command.
            onFileLoaded = (s, isLoaded) =>
            {
                Aml.Editor.ViewModels.MainViewModel.Instance.FileLoaded -= onFileLoaded;
                Communication.SendReply(Command, isLoaded ? "" : "file not loaded", isLoaded);
            };
            // The handler is subscribed before Load is called, so a FileLoaded event raised during
            // Load is not missed.
            Aml.Editor.ViewModels.MainViewModel.Instance.FileLoaded += onFileLoaded;
            Aml.Editor.ViewModels.MainViewModel.Instance.Load(Command.Arguments, true, false);
        }

        /// <summary>
        /// Opens the layout settings dialog.
        /// </summary>
        private void OpenLayoutSettingsClick(object sender, EventArgs e)
        {
            try
            {
                // The layout settings dialog edits the configuration singleton directly. Any
                // exception is swallowed.
                var output = new LayoutSettings { Owner = this, DataContext = AMLConfig.Instance };
                output.ShowDialog();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Raised when the item is loaded.
        /// </summary>
        private void PaneTabItem_Loaded(object sender, RoutedEventArgs e)
        {
            // The drag handler is added on Loaded and removed on Unloaded, so tab items that are
            // loaded again do not get duplicate handlers.
            if (sender is Infragistics.Windows.DockManager.PaneTabItem dockTab)
            {
                dockTab.DragOver += AMLLibraryView_DragOver;
            }
        }

        /// <summary>
        /// Raised when the item is unloaded.
        /// </summary>
        private void PaneTabItem_Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is Infragistics.Windows.DockManager.PaneTabItem dockTab)
            {
                dockTab.DragOver -= AMLLibraryView_DragOver;
            }
        }

        /// <summary>
        /// Connects a newly activated plug-in to the editor. It checks the license, subscribes the
        /// plug-in's events and sets its command callback, queues its toolbar and docks its view.
        /// It also passes on the current zoom and, when a document is open, the document, its file
        /// and its container. Exceptions are shown and logged.
        /// </summary>
        private void PluginActivated(object sender, EventArgs e)
        {
            IToolBarIntegration toolBarIntegration;
            try
            {
                var plugin = sender as IAMLEditorPlugin;
                if (plugin == null)
                {
                    return;
                }

                if (plugin is IPluginLicense l)
                {
                    // An unlicensed plug-in without limited features stops here, so it is neither
                    // docked nor given a toolbar.
                    l.IsLicensed = Aml.Editor.Util.Licensing.IsPremium;
                    if (!l.IsLicensed && !l.HasLimitedFeatures)
                    {
                        return;
                    }
                }

                if (plugin is IAMLEditorViewCollection collection)
                {
                    // A view collection gets the ViewAdded subscription. Because of the else, a
                    // plug-in that is both a collection and IEditorCommanding does not get the
                    // command callback.
                    collection.ViewAdded += MultipleView_ViewAdded;
                }
                else if (plugin is IEditorCommanding extension)
                {
                    // The callback lets the plug-in run editor commands through
                    // ExecuteEditorCommandInvokedFromPlugIn.
                    extension.EditorCommand = ExecuteEditorCommandInvokedFromPlugIn;
                }             

                if (plugin is INotifyViewActivation notifiablePlugin)
                {
                    notifiablePlugin.ViewActivated += OnNotifyViewActivated;
                }

                toolBarIntegration = plugin as IToolBarIntegration;
                if (toolBarIntegration != null)
                {
                    // Toolbar creation is deferred to Background priority, so docking below
                    // happens first.
                    Dispatcher?.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
                                              {
                                                  AddToolBar(toolBarIntegration);
                                              }));
                }

                if (plugin is IAMLEditorView view)
                {
                    DockView(view);
                }

                if (plugin is ISupportsUIZoom uiZoomPlugin)
                {
                    uiZoomPlugin.OnUIZoomChanged((double)AMLConfig.Instance.GetPropertyValue("ZoomFactor"));
                }

                // A plug-in that starts while a document is open receives the document and its
                // file right away.
                if (_viewModel.CAEXDocument != null)
                {
                    INotifyAMLDocumentLoad notifiableValidationView = plugin as INotifyAMLDocumentLoad;
                    if (notifiableValidationView != null)
                    {
                        if (_viewModel.CAEXDocument != null)
                        {
                            notifiableValidationView.DocumentLoaded(_viewModel.CAEXDocument);
                        }
                        // After this subscription, the plug-in can hand the editor a document to
                        // display through PlugInDocumentIsLoaded.
                        notifiableValidationView.IsDocumentLoaded += PlugInDocumentIsLoaded;

                    }

                    if (File.Exists(_viewModel.FilePath))
                    {
                        // The file path is published only when the document exists on disk,
                        // together with the current selection if that selection is a
                        // CAEXBasicObject.
                        plugin.PublishAutomationMLFileAndObject(_viewModel.FilePath, _viewModel.CurrentSelectedObject as CAEXBasicObject);
                    }

                    if (_viewModel.IsContainer)
                    {
                        ISupportsAMLContainer containerView = plugin as ISupportsAMLContainer;
                        if (containerView != null)
                        {
                            // Container plug-ins also receive the container directory when the
                            // document was opened from a container.
                            containerView.PublishAutomationMLContainer(_viewModel.AMLContainerEditor.ContainerDirectory, _viewModel.FilePath, _viewModel.CurrentSelectedObject as CAEXBasicObject);
                        }
                    }
                }

                if (!plugin.IsReadonly)
                    _viewModel.IsReadonly = true;

            }
            catch (Exception ex)
            {
                // Any activation error is shown with its full exception text and then written to
                // the log.
                MessageBox.Show($"PlugIn activation failed:\n{ex}", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                LoggerService.GetTextLogger().WriteException(ex);
            }
        }

        private void PluginClosed(object sender, PaneClosedEventArgs e)
        {
            // Senders that are not PluginWindows are ignored.
            var pluginView = sender as PluginWindow;
            if (pluginView == null) return;

            // Runs at Background priority once the pane has been removed.
            Dispatcher?.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
                                                                    {
                                                                                        // Tell that we will close
                                                                                        pluginView.Plugin.ExecuteCommand(PluginCommandsEnum.NotifyClosing, _viewModel.FilePath);

                                                                                        // If the plug-in was not unloaded try that also
                                                                                        if (pluginView.Plugin.IsActive)
                                                                                            return;

                                                                                        // Only a plug-in that is no longer active after
                                                                                        // NotifyClosing is unloaded, and its selection
                                                                                        // handler is removed.
                                                                                        pluginView.UnloadPlugin();
                                                                                        if (pluginView.Plugin is ISupportsSelection pluginView1)
                                                                                        {
                                                                                            pluginView1.Selected -= PlugInSelectionHandler;
                                                                                        }
                                                                    }));
        }

        private void PlugInDocumentIsLoaded(object sender, CAEXDocument caexDocument)
        {
            // The current document is unloaded first. If the user refuses, the plug-in's document
            // is not shown and the plug-in is not notified.
            if (!_viewModel.UnloadFile(out _, false, true)) return;
            // The document is displayed later through the dispatcher, so the sender's
            // DocumentLoaded call below runs before the view is updated.
            Dispatcher?.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                                      {
                                                          _viewModel.ViewDocument(caexDocument, true, false, "");
                                                      }));
            INotifyAMLDocumentLoad je = sender as INotifyAMLDocumentLoad;
            //there only should be one, if any.
            if (je != null)
            {
                je.DocumentLoaded(caexDocument);
            }
        }

        private void PluginLoaderShutDownRequest(object sender, EventArgs e)
        {
            // A shutdown request from the plug-in loader closes the whole application.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Handles additions and removals in the plug-in list. Added plug-ins get activation and
        /// termination handlers and are activated at once if IsAutoActive is set. Removed plug-ins
        /// that are still active are told they are closing and are unsubscribed. Add and Remove
        /// both jump to the Replace case to recompute HasPlugins.
        /// </summary>
        private void PluginsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        // Update Window
                        MainViewModel.UpdatePluginActivationMenu(false);
                        // Each new plug-in is subscribed before it may be activated, so its
                        // PluginActivated event is handled.
                        foreach (PluginManagerViewModel.AMLPlugin plugin in e.NewItems)
                        {
                            plugin.Plugin.PluginActivated += PluginActivated;
                            plugin.Plugin.PluginTerminated += PluginTerminated;

                            // Activate plug-ins if they are set to activate at start
                            if (plugin.Plugin.IsAutoActive)
                            {
                                // Auto-active plug-ins receive the current file path on
                                // activation.
                                plugin.Plugin.ExecuteCommand(PluginCommandsEnum.Activate, Aml.Editor.ViewModels.MainViewModel.Instance.FilePath);
                            }                            
                        }
                        // An Add or Remove with a null item list breaks out without recomputing
                        // HasPlugins.
                        goto case NotifyCollectionChangedAction.Replace;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        foreach (PluginManagerViewModel.AMLPlugin plugin in e.OldItems)
                        {
                            // if still active, terminate it here
                            if (plugin.Plugin.IsActive)
                            {
                                // A removed plug-in that is still active is only notified that it
                                // is closing; this is not checked again afterwards.
                                plugin.Plugin.ExecuteCommand(PluginCommandsEnum.NotifyClosing,
                                    Aml.Editor.ViewModels.MainViewModel.Instance.FilePath);
                            } 

                            plugin.Plugin.PluginActivated -= PluginActivated;
                            plugin.Plugin.PluginTerminated -= PluginTerminated;
                        }
                        goto case NotifyCollectionChangedAction.Replace;
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    // With a null list, the null-conditional Count comparison is false, so
                    // HasPlugins becomes false.
                    PluginManagerViewModel.Instance.HasPlugins = PluginManagerViewModel.Instance.Plugins?.Count > 0;
                    break;
                default:
                    // Any other action value throws ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void PlugInSelectionHandler(object sender, SelectionEventArgs selectionArgument)
        {
            // Selections from documents other than the one the editor shows are ignored.
            if (selectionArgument.SelectedElement.CAEXDocument() !=
                _viewModel.CAEXDocument)
                return;

            ICAEXWrapper c = selectionArgument.SelectedElement;
            AttributeType attributeType = c as AttributeType;
            if (attributeType != null)
            {
                // For an attribute, the nearest ancestor whose element name differs from the
                // attribute's own is selected. This skips nested attributes and selects the
                // element that owns them. If there is none, nothing is selected.
                var parentElement =
                    attributeType.Node.Ancestors()
                        .FirstOrDefault(
                            el => el.Name != attributeType.Node.Name);
                if (parentElement == null)
                    return;
                _viewModel.Select(parentElement.CreateCAEXWrapper(), true, true, true);

                // The attribute node is then selected in the first visible attribute view that has
                // a model, and the method returns after that view.
                foreach (var pane in DockingManager.GetPanes(Infragistics.Windows.DockManager.PaneNavigationOrder.VisibleOrder))
                {
                    if (pane is CAEXAttributeView aView)
                    {
                        CAEAttributesEditorViewModel model = aView.DataContext as CAEAttributesEditorViewModel;
                        if (model != null)
                        {
                            // A model without a tree view stops the search entirely; later
                            // attribute views are not tried.
                            if (model.TreeViewModel == null)
                                return;

                            ExtendedSelectionEventArgs extendedSelectionArgument = selectionArgument as ExtendedSelectionEventArgs;
                            if (extendedSelectionArgument != null)
                            {
                                // Extended arguments control selection and expansion and receive
                                // the selected tree node back; plain arguments always select and
                                // expand.
                                extendedSelectionArgument.SelectedTreeNode = model.TreeViewModel.SelectCaexNode(
                                                                        selectionArgument.SelectedElement?.Node,
                                                                        extendedSelectionArgument.Select,
                                                                        extendedSelectionArgument.Select,
                                                                        extendedSelectionArgument.Expand,
                                                                        false,
                                                                        false);
                            }
                            else
                            {
                                model.TreeViewModel.SelectCaexNode(
                                                                selectionArgument.SelectedElement?.Node,
                                                                true,
                                                                true,
                                                                true,
                                                                false,
                                                                false);
                            }
                            // Focus goes back to the sending plug-in view, if it is a UI element.
                            if (sender is UIElement view)
                                view.Focus();

                            return;
                        }
                    }
                }
            }
            else
            {
                ExtendedSelectionEventArgs extendedSelectionArgument = selectionArgument as ExtendedSelectionEventArgs;
                if (extendedSelectionArgument != null)
                {
                    // Extended arguments receive the tree node returned by Select.
                    extendedSelectionArgument.SelectedTreeNode = _viewModel.Select(selectionArgument.SelectedElement, false, false,
                                                    extendedSelectionArgument.Select,
                                                    extendedSelectionArgument.Expand);
                }
                else
                {
                    _viewModel.Select(selectionArgument.SelectedElement, false);
                }
                    

                if (sender is UIElement view)
                    view.Focus();
            }
        }

        /// <summary>
        /// Raised when the plug in looses the "IsActive" property.
        /// </summary>
        private void PluginTerminated(object sender, EventArgs e)
        {
            // Reverses what PluginActivated and MultipleView_ViewAdded set up. It removes the
            // document-load, view-added and view-activation subscriptions, terminates each view of
            // a collection, closes the plug-in's docked window and removes its toolbar.
            if (sender is INotifyAMLDocumentLoad notifiableValidationView)
            {
                notifiableValidationView.IsDocumentLoaded -= PlugInDocumentIsLoaded;
            }

            if (sender is IAMLEditorViewCollection multipleView)
            {
                multipleView.ViewAdded -= MultipleView_ViewAdded;
                foreach (var view in multipleView)
                {
                    // Each view of a collection is terminated through its own TerminatePlugin
                    // command.
                    view.TerminatePlugin.Command.Execute(null);
                }
            }

            if (sender is IAMLEditorPlugin pluginView)
            {
                PluginWindow docked =
                        DockingManager.GetPanes(Infragistics.Windows.DockManager.PaneNavigationOrder.ActivationOrder)
                        .OfType<PluginWindow>().FirstOrDefault(p => p.Plugin == pluginView);
                if (docked != null)
                {
                    // AllowClose is set before the close command, so the close is also accepted
                    // for panes docked with CanClose false.
                    docked.AllowClose = true;
                    docked.ExecuteCommand(Infragistics.Windows.DockManager.ContentPaneCommands.Close);
                }
            }

            if (sender is INotifyViewActivation notifyView)
            {
                notifyView.ViewActivated -= OnNotifyViewActivated;
            }

            // Only plug-ins with toolbar integration have a toolbar to remove.
            if (!(sender is IToolBarIntegration tbPlugin))
                return;

            // The plugin is not active anymore, remove the toolbar
            var tb = ToolBarTray.ToolBars.FirstOrDefault(tb => tb.Name == PluginManagerViewModel.PluginName(tbPlugin.DisplayName));

            // The toolbar is found by the same PluginName mapping AddToolBar used to name it; if
            // none is found, nothing is removed.
            if (tb != null)
            {
                ToolBarTray.ToolBars.Remove(tb);
            }
        }

        private void ProblemReport_Click(object sender, RoutedEventArgs e)
        {
            // The problem report is a modal dialog owned by this window.
            Window hw = new Aml.Editor.Views.ProblemReport();
            hw.Owner = this;
            hw.ShowDialog();  
        }


        /// <summary>
        /// Handles the OnSelectionChanged event of the SelectRootDocument control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void SelectRootDocument_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected item is used; a cleared selection is ignored.
            if (e.AddedItems.Count <= 0) return;
            var editor = e.AddedItems[0] as AMLContainerPartEditor;
            if (editor != null)
            {
                // The container part's URI is passed to the command that loads it as the root
                // document.
                _viewModel.LoadRootDocumentCommand.Execute(editor.PartURI);
            }
        }

        /// <summary>
        /// Shows the library version exchange dialog.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ShowLibraryVersionExchangeDialog(object sender, RoutedEventArgs e)
        {
            // The exchange dialog needs a loaded document; without one the click does nothing.
            if (Aml.Editor.ViewModels.MainViewModel.Instance.CAEXDocument == null)
                return;

            Window exchangeDialog = new ExchangeLibrariesDialog();
            exchangeDialog.Owner = this;
            exchangeDialog.ShowDialog();
        }

        // Opens the StartPage window
        private void ShowStartPageMenu_OnClick(object sender, EventArgs e)
        {
            // Window already open -> activate it
            if (_startPage != null)
            {
                // A minimized start page is restored before it is activated, so it actually
                // becomes visible.
                if (_startPage.WindowState == WindowState.Minimized)
                {
                    _startPage.WindowState = WindowState.Normal;
                }
                _startPage.Activate();
                return;
            }
            
            _startPage = new StartPage(Aml.Editor.ViewModels.MainViewModel.Instance.MessageViewModel.StartData) { Owner = this };
            // The reference is cleared on Closed, so the next menu click creates a new start page.
            _startPage.Closed += (s, args) => { _startPage = null; };
            _startPage.Show();
        }

        /// <summary>
        /// Initializes the layout, the file histories and the event handlers and loads the start document.
        /// </summary>
        private void InitializeControls()
        {
            // The static helpers receive the dock manager and menu items before the history and
            // layout calls below use them.
            AMLUtils.DockingManager = DockingManager;
            AMLUtils.LoadLayoutMenuItem = LoadLayoutMenuItem;
            AMLUtils.RecentFilesMenuItem = RecentFilesMenuItem;
            AMLUtils.AddFileHistoryMenuItems();
            AMLUtils.AddLayoutFileHistoryMenuItems();

            // If the layout was changed, the current time is recorded and the flag cleared, and no
            // saved layout is loaded. Otherwise the custom layout saved with LayoutChangeDate is
            // restored.
            if (Aml.Editor.Properties.Settings.Default.HasChangedLayout)
            {
                Aml.Editor.Properties.Settings.Default.LayoutChangeDate = DateTime.Now;
                Aml.Editor.Properties.Settings.Default.HasChangedLayout = false;
            }
            else
            {
                AMLUtils.LoadCustomLayout(Aml.Editor.Properties.Settings.Default.LayoutChangeDate, false);
            }

            // The weak event manager listens for IsClosed only and does not keep this window alive
            // through the view model.
            PropertyChangedEventManager.AddHandler(_viewModel, MainViewModelPropertyChanged, "IsClosed");
            DockingManager.ActivePaneChanged += ActivePaneChanged;

            // The start document is loaded before communication opens, updates are checked and
            // plug-in changes are observed.
            LoadDocumentAtStart();

            if (Aml.Editor.ViewModels.MainViewModel.Instance.Communication != null)
            {
                // Communication opens only when the view model provides a channel.
                OpenCommunication();
            }

            if (_viewModel.MessageViewModel.HasUpdate)
            {
                CheckForUpdates();
            }

            // Update reminders and plug-in list changes are subscribed last, after the start
            // document is loaded.
            _viewModel.MessageViewModel.UpdateReminded += OnRemindUpdate;
            PluginManagerViewModel.Instance.Plugins.CollectionChanged += PluginsCollectionChanged;
        }

        /// <summary>
        /// Handles the Click event of the Track control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Track_Click(object sender, RoutedEventArgs e)
        {
            // Opens the bug tracker address from StartPageViewModel with the shell's default
            // handler.
            Process.Start(new ProcessStartInfo() { UseShellExecute = true, FileName = StartPageViewModel.BugTrack });
        }

        private void TrackIssue_Click(object sender, RoutedEventArgs e)
        {
            // Opens a fixed web address with the shell's default handler.
            Process.Start(new ProcessStartInfo("https://tracker.example/editor/issues") { UseShellExecute = true });
        }

        /// <summary>
        /// Handles the SelectionChanged event of the UndoButon and the RedoButon control selection is changed because of click in combobox
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void UndoButon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var value = (int)(sender as Selector)?.SelectedIndex;
            object selectedItem = (sender as Selector)?.SelectedItem;
            // A negative index means nothing is selected, so no command runs.
            if (value < 0) return;

            // call command in MainViewModel 
            Aml.Editor.ViewModels.MainViewModel.Instance.DoSelectedCommand.Execute(selectedItem);
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Only file drops are handled; other data gives null and returns.
                string[] dropItems = e.Data.GetData(DataFormats.FileDrop, false) as string[];
                if (dropItems == null || dropItems.Length == 0)
                    return;

                foreach (var droppedFile in dropItems)
                {
                    var fi = new FileInfo(droppedFile);
                    // Missing paths and files without an .aml or .amlx extension are skipped, and
                    // the next dropped item is tried.
                    if (!fi.Exists) continue;
                    if (Path.GetExtension(droppedFile) != ".aml" && Path.GetExtension(droppedFile) != ".amlx") continue;
                    // If unloading the current document is refused, the drop is abandoned.
                    if (!_viewModel.UnloadFile(out _, false, true))
                        return;

                    _viewModel.Load(droppedFile, true, false);
                    // Only the first file that qualifies is loaded; the remaining dropped items
                    // are ignored.
                    break;
                }
            }
            catch (Exception ex)
            {
                // Errors opening the dropped file are shown to the user and do not propagate.
                MessageBox.Show(this, "Unable to open dropped file!\n" + ex.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void PaneTabItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }
        internal static object FindResource(string key)
        {
            try
            {
                // Looks the key up in the application's resources. A missing key returns null
                // instead of throwing ResourceReferenceKeyNotFoundException.
                return Application.Current.FindResource(key);
            }
            catch (ResourceReferenceKeyNotFoundException)
            {
                return null;
            }
        }
        private void TabGroupPaneFilesOpening(object sender, FilesMenuOpeningEventArgs args)
        {
            // Enabled items in the files menu get the theme's text brush; disabled items keep
            // their default look.
            Brush brush = FindResource("MahApps.Brushes.Text") as Brush;
            foreach (MenuItem item in args.Items.OfType<MenuItem>())
            {
                if (item.IsEnabled)
                {
                    item.Foreground = brush;
                }
            }
        }
        #endregion
    }
}
