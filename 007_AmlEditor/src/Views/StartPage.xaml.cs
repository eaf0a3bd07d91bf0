using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using Aml.Editor.Util;
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.Configuration;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Editor.Views.Dialogs;
using MahApps.Metro.Controls;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using RequestNavigateEventArgs = System.Windows.Navigation.RequestNavigateEventArgs;

namespace Aml.Editor.Views
{
    /// <summary>
    /// Interaktionslogik für StartPage.xaml
    /// </summary>
    public partial class StartPage : MetroWindow
    {
        /// <summary>
        /// Static, so the geometry saved when one start page closes is reused by the next instance
        /// created in the same process. It stays null until the first close.
        /// </summary>
        private static Settings _settings;
        private Model _currentModel;
        /// <summary>
        /// The parameterless constructor creates a fresh StartPageViewModel.
        /// </summary>
        public StartPage() : this(new StartPageViewModel()) {}
        public StartPage(StartPageViewModel vm)
        {
            InitializeComponent();
            // The DataContext is set before the recent files are filled, so bindings see the list
            // as soon as it is populated.
            DataContext = vm;
            vm.PopulateRecentFiles();

            // The first start page in a process has no saved geometry and keeps the size and
            // position from XAML.
            if (_settings == null)
            {
                return;
            }

            Top = _settings.Top;
            Left = _settings.Left;
            // Width and Height are restored from ActualWidth and ActualHeight captured on the
            // previous close, so the last rendered size comes back.
            Width = _settings.Width;
            Height = _settings.Height;
        }

        public object ApplicationView { get; internal set; }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Takes a snapshot of position and rendered size for the next StartPage constructor.
            // The reminder date is set to now, and the news information and counter on the shared
            // message view model are cleared.
            _settings = new Settings(this);
            Properties.Settings.Default.RemindUpdateDate = DateTime.Now;
            MainViewModel.Instance.MessageViewModel.Information = string.Empty;
            MainViewModel.Instance.MessageViewModel.NewsCount = 0;

        }

        private void OpenRecentButton_Click(object sender, RoutedEventArgs e)
        {
            // Each recent-file button is bound to a FileInfo. If the button or the binding is
            // missing, Load receives a null path.
            var fileInfo = (sender as Button)?.DataContext as FileInfo;
            MainViewModel.Instance.Load(fileInfo?.FullName, true, false);
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link target through the shell, which normally means the default browser.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { UseShellExecute = true, FileName = e.Uri.ToString() });
        }

        private void OutlookBar_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Looks through the outlook bar's visual tree for the template toggle button named
            // PART_ButtonShowPopup. It can be null if the template lacks that part, and then
            // nothing is changed.
            var button = Aml.Toolkit.XamlClasses.VisualTreeUtilities.FindElementWithName<System.Windows.Controls.Primitives.ToggleButton>((Infragistics.Windows.OutlookBar.XamOutlookBar)sender, "PART_ButtonShowPopup");

            if (button == null)
            {
                return;
            }

            // Relabels and restyles the popup toggle as the News button.
            button.Content = "News";
            button.FontWeight = FontWeights.DemiBold;
            button.FontSize = 14.2;
        }

        private void LoadDocumentationFromModel(object sender, RequestNavigateEventArgs e)
        {
            // The hyperlink's DataContext is a Model. The link URI is passed to Load here, while
            // LoadModelPart passes it to Edit.
            var model = (sender as Hyperlink)?.DataContext as Model;
            model?.Load(e.Uri.ToString());
        }

        private void LoadModelPart(object sender, RequestNavigateEventArgs e)
        {
            var model = (sender as Hyperlink)?.DataContext as Model;
            model?.Edit(e.Uri.ToString());
        }

        private void OutlookBar_OnSelectedGroupChanged(object sender, RoutedEventArgs e)
        {
            // Each change of the selected group opens the outlook bar's popup.
            OutlookBar.ExecuteCommand(Infragistics.Windows.OutlookBar.OutlookBarCommands.ShowPopupCommand);
        }

        private void SelectModelTypeButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is StartPageViewModel vm))
            {
                return;
            }

            var availableModelTypes = vm.AvailableModelTypes;
            if (availableModelTypes == null)
            {
                return;
            }

            // Cycles to the next model type and wraps at the end. With types [A, B, C] and C
            // selected, i is 2, 3 is not below Count, so A is chosen. If the selection is not in
            // the list, or the list is empty, nothing changes.
            for (var i = 0; i < availableModelTypes.Count; ++i)
            {
                if (vm.SelectedModelType != availableModelTypes[i])
                {
                    continue;
                }

                vm.SelectedModelType = 
                    i + 1 < availableModelTypes.Count ? 
                        availableModelTypes[i + 1] : 
                        availableModelTypes[0];

                break;
            }
        }


        private void GoBackButton_OnClick(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Shows the zoom dialog modally, owned by the parent window. The setting is changed only
        /// when the dialog reports OK.
        /// </summary>
        private void EditZoomButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = new ZoomViewModel();
            var win = new Dialogs.ZoomMode(vm)
            {
                Owner = (Window)Parent
            };

            win.ShowDialog();
            if (vm.Result != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // ZoomFactor is a percentage and is stored as a fraction, so 150 becomes 1.5.
            var value = vm.ZoomFactor / 100d;
            AMLConfig.Instance.SetPropertyValue("ZoomFactor", value);
        }

        /// <summary>
        /// Opens the button's context menu below it on a normal click.
        /// </summary>
        private void ShowModelCategoriesBtn_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn?.ContextMenu == null)
            {
                return;
            }

            // A ContextMenu is not part of the button's visual tree, so it does not inherit the
            // button's DataContext. The DataContext is copied so the menu items can bind to the
            // model.
            btn.ContextMenu.DataContext = btn.DataContext;

            btn.ContextMenu.IsEnabled = true;
            btn.ContextMenu.PlacementTarget = btn;
            btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            btn.ContextMenu.IsOpen = true;

        }

        /// <summary>
        /// Menu items carry the model type string in their Tag.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem item))
            {
                return;
            }

            if (!(DataContext is StartPageViewModel vm))
            {
                return;
            }

            vm.SelectedModelType = (string)item.Tag;
        }


        /// <summary>
        /// Remembers the clicked model for NavigateToDocument. With more than one selected document
        /// it shows a menu to choose from. Otherwise it loads the single selected document, or the
        /// model's main Document when none is selected.
        /// </summary>
        private void OpenDocumentBtn_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn?.ContextMenu == null)
            {
                return;
            }

            var model = btn.DataContext as Model;
            if (model == null)
            {
                return;
            }

            _currentModel = model;
            if (_currentModel.SelectedDocuments.Count() > 1)
            {
                btn.ContextMenu.DataContext = model;

                btn.ContextMenu.IsEnabled = true;
                btn.ContextMenu.PlacementTarget = btn;
                btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                btn.ContextMenu.IsOpen = true;
            }
            else
            {
                // A null part passes a null location to Load.
                var part = _currentModel.SelectedDocuments.FirstOrDefault() ?? _currentModel.Document;
                _currentModel.Load(part?.Location);
            }
        }

        /// <summary>
        /// Handles a menu item bound to a ModelPart. It depends on _currentModel having been set by
        /// OpenDocumentBtn_Click, which opened that menu.
        /// </summary>
        private void NavigateToDocument(object sender, RoutedEventArgs e)
        {
            var part = (ModelPart)(((MenuItem)(sender))).DataContext;
            _currentModel.Load(part.Location);
        }
        /// <summary>
        /// Lets the user replace the local news and model page sources, then reloads model
        /// information. The async void signature is the form an event handler needs to await.
        /// </summary>
        private async void DebugPagesButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is StartPageViewModel vm ))
            {
                return;
            }

            var local = new DebugPagesViewModel();
            var win = new DebugPagesDialog(local)
            {
                Owner = this
            };

            // The dialog is pre-filled with the current values. Nothing changes unless ShowDialog
            // returns true.
            local.NewsPage = vm.LocalNewsPage;
            local.ModelPage = vm.LocalModelPage;
            if (!win.ShowDialog().GetValueOrDefault())
            {
                return;
            }

            // An empty entry keeps the previous page rather than clearing it.
            if (!string.IsNullOrEmpty(local.ModelPage))
            {
                vm.LocalModelPage = local.ModelPage;
            }

            if (!string.IsNullOrEmpty(local.NewsPage))
            {
                vm.LocalNewsPage = local.NewsPage;
            }

            // Runs only after an accepted dialog, so the reload uses whichever pages were just
            // set.
            await vm.GetModelInformation();
        }

        private void AMLHome_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { UseShellExecute = true, FileName = StartPageViewModel.AMLEditorPage });           
        }

        private void SelectModelTypeButton_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!(DataContext is StartPageViewModel vm))
            {
                return;
            }

            if (sender is SplitButton button)
            {
                // SelectedValue is expected to be the model type string.
                vm.SelectedModelType = (string)button.SelectedValue;
            }
        }

        private void OpenRecentList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Loads the recent file with the same flags the recent-file button uses.
            if (OpenRecentList.SelectedItem is FileInfo info)
            {
                MainViewModel.Instance.Load(info.FullName, true, false);
            }
        }

        /// <summary>
        /// Read-only snapshot of a window's position and rendered size, taken when the window
        /// closes.
        /// </summary>
        private class Settings
        {
            public readonly double Height;
            public readonly double Left;
            public readonly double Top;
            public readonly double Width;

            internal Settings(Window win)
            {
                Top = win.Top;
                Left = win.Left;
                Width = win.ActualWidth;
                Height = win.ActualHeight;
            }
        }
    }
}
