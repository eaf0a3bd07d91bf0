/*
 * Lets the user pick a visual theme for the editor and applies it across the whole application. A
 * list selection is parsed to a theme number, and SetTheme uses that number to switch the
 * Infragistics control theme, the light or dark application skin, the title-bar brushes of the
 * owning window, and every plugin that supports themes. The applied theme is kept in static state,
 * so IsDarkMode and other code can read it without an instance of the dialog. The instance only
 * records which number was chosen last.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.PlugInManager.ViewModels;
using MahApps.Metro.Controls;
using Aml.Toolkit;
using Aml.Editor.Util;
using Aml.Skins;

namespace Aml.Editor.Views.Dialogs
{
    public partial class ChooseThemesDialogWindow 
    {
        /// <summary>
        /// The theme numbers are not contiguous (0, 1, 2, 3, 5, 10, 11, 12); any other number, such
        /// as 4, falls through to the default branch in both switches below.
        /// </summary>
        public const int DEFAULT_THEME = 0; // Corresponds to the default theme

        public const int IG = 5;            // Corresponds to the IG theme

        public const int METRO_THEME = 1;   // Corresponds to the Metro theme
        public const int OFFICE_2010_BLUE_THEME = 2; // Corresponds to the Office2010Blue theme
        public const int OFFICE_2013 = 3;            // Corresponds to the Office2013 theme

        public const int ROYAL = 10;        // Corresponds to the RoyalLight theme
        public const int METRO_DARK = 11;    // Corresponds to the Metro dark theme
        public const int ROYAL_DARK = 12;    // Corresponds to the RoyalDarkTheme theme


        /// <summary>
        /// The list's selection handler changes SelectedThemeIndex, so if the user closes the
        /// dialog without choosing, the number read here is the one a caller gets back.
        /// </summary>
        public ChooseThemesDialogWindow()
        {
            this.InitializeComponent();
            // Closing without a choice keeps the stored theme.
            SelectedThemeIndex = (int)AMLConfig.Instance.GetPropertyValue(AMLConfig.SET_THEME);
        }

        /// <summary>
        /// Nothing in this class reads or writes this property; callers may set it.
        /// </summary>
        public Infragistics.Windows.DockManager.XamDockManager DockManager { get; set; }

        /// <summary>
        /// Set Theme
        /// </summary>
        /// <param name="window"></param>
        /// <param name="themeIndex"></param>
        /// <param name="changed"></param>
        public static void SetTheme(MetroWindow window, int themeIndex, bool changed)
        {
            // Any exception thrown while switching themes is swallowed, so a failed switch can
            // leave the theme partly applied, with no error reported to the caller.
            try
            {
                // Each case sets the control theme first, then the skin and title brushes, and
                // notifies plugins last, so plugins react after the window is already restyled.
                // For example, 11 selects Metro dark: the dark skin, a black title bar with white
                // text, and plugins get MetroDarkTheme, which makes IsDarkMode true.
                switch (themeIndex)
                {
                    case METRO_DARK:
                        Infragistics.Themes.ThemeManager.ApplicationTheme = new Infragistics.Themes.MetroDarkTheme();
                        Skins.AMLApp.ApplySkin(Application.Current, SkinSource.DarkSkin);
                        window.WindowTitleBrush = Brushes.Black;
                        window.TitleForeground = Brushes.White;
                        window.OverrideDefaultWindowCommandsBrush = Brushes.White;
                        ChangeThemeForPlugIn(ApplicationTheme.MetroDarkTheme);
                        SelectedTheme = ApplicationTheme.MetroDarkTheme;
                        break;
                    case ROYAL_DARK:
                        Infragistics.Themes.ThemeManager.ApplicationTheme = new Infragistics.Themes.RoyalDarkTheme();
                        Skins.AMLApp.ApplySkin(Application.Current, SkinSource.DarkSkin);
                        window.WindowTitleBrush = Brushes.Black;
                        window.TitleForeground = Brushes.White;
                        window.OverrideDefaultWindowCommandsBrush = Brushes.White;
                        ChangeThemeForPlugIn(ApplicationTheme.RoyalDarkTheme);
                        SelectedTheme = ApplicationTheme.RoyalDarkTheme;
                        break;
                    // Only the skin changes here; the window's title brushes keep whatever values
                    // an earlier theme set.
                    case METRO_THEME:
                        Infragistics.Themes.ThemeManager.ApplicationTheme = new Infragistics.Themes.MetroTheme();
                        Skins.AMLApp.ApplySkin(Application.Current, SkinSource.LightSkin);
                        ChangeThemeForPlugIn(ApplicationTheme.MetroTheme);
                        SelectedTheme = ApplicationTheme.MetroTheme;
                        break;
                    // The title bar gets a fixed custom RGB colour, and its text and command
                    // buttons are set to black.
                    case OFFICE_2010_BLUE_THEME:
                        Infragistics.Themes.ThemeManager.ApplicationTheme = new Infragistics.Themes.Office2010BlueTheme();
                        window.WindowTitleBrush = new SolidColorBrush(Color.FromRgb(0xcb, 0xdb, 0xef));
                        window.OverrideDefaultWindowCommandsBrush = Brushes.Black;
                        window.TitleForeground = Brushes.Black;
                        Skins.AMLApp.ApplySkin(Application.Current, SkinSource.LightSkin);
                        ChangeThemeForPlugIn(ApplicationTheme.Office2010BlueTheme);
                        SelectedTheme = ApplicationTheme.Office2010BlueTheme;
                        break;
                    case OFFICE_2013:
                        Infragistics.Themes.ThemeManager.ApplicationTheme = new Infragistics.Themes.Office2013Theme();
                        Skins.AMLApp.ApplySkin(Application.Current, SkinSource.LightSkin);
                        window.WindowTitleBrush = Brushes.White;
                        window.TitleForeground = Brushes.Black;
                        window.OverrideDefaultWindowCommandsBrush = Brushes.Black;
                        ChangeThemeForPlugIn(ApplicationTheme.Office2013Theme);
                        SelectedTheme = ApplicationTheme.Office2013Theme;
                        break;
                    case IG:
                        Infragistics.Themes.ThemeManager.ApplicationTheme = new Infragistics.Themes.IgTheme();
                        Skins.AMLApp.ApplySkin(Application.Current, SkinSource.LightSkin);
                        ChangeThemeForPlugIn(ApplicationTheme.IgTheme);
                        SelectedTheme = ApplicationTheme.IgTheme;
                        break;
                    case ROYAL:
                        Infragistics.Themes.ThemeManager.ApplicationTheme = new Infragistics.Themes.RoyalLightTheme();
                        Skins.AMLApp.ApplySkin(Application.Current, SkinSource.LightSkin);
                        window.OverrideDefaultWindowCommandsBrush = Brushes.Black;
                        window.TitleForeground = Brushes.Black;
                        window.WindowTitleBrush = Brushes.White;
                        ChangeThemeForPlugIn(ApplicationTheme.RoyalTheme);
                        SelectedTheme = ApplicationTheme.RoyalTheme;
                        break;
                    // Clearing ApplicationTheme drops the Infragistics theme and leaves its
                    // controls with their built-in look, and plugins are told None.
                    default:
                        Infragistics.Themes.ThemeManager.ApplicationTheme = null;
                        Skins.AMLApp.ApplySkin(Application.Current, SkinSource.LightSkin);
                        ChangeThemeForPlugIn(ApplicationTheme.None);
                        SelectedTheme = ApplicationTheme.IgTheme;
                        break;
                }
            }
            catch
            {
                // Something went wrong, so keep the old theme
            }
        }

        /// <summary>
        /// Holds the theme number last applied from this dialog, or the stored number if nothing
        /// was chosen.
        /// </summary>
        public int SelectedThemeIndex { get; private set; }

        /// <summary>
        /// The setter is private, so only SetTheme changes this value, and it stays the same for
        /// every window.
        /// </summary>
        public static ApplicationTheme SelectedTheme { get; private set; }
        /// <summary>
        /// True only for the Metro dark and Royal dark themes; every light theme and the default
        /// branch give false.
        /// </summary>
        public static bool IsDarkMode => SelectedTheme == ApplicationTheme.MetroDarkTheme || SelectedTheme == ApplicationTheme.RoyalDarkTheme;

        /// <summary>
        /// Method to change the theme for the given plugin
        /// </summary>
        /// <param name="name"></param>
        internal static void ChangeThemeForPlugIn(ApplicationTheme name, ISupportsThemes view = null)
        {
            // With no view given, the theme is broadcast to every loaded plugin. Plugins that do
            // not implement ISupportsThemes are skipped.
            if (view == null)
            {
                foreach (IAMLEditorPlugin item in PluginManagerViewModel.Instance.Plugins.Select(p => p.Plugin))
                {
                    if (item is ISupportsThemes b)
                        b.OnThemeChanged(name);
                }
            }
            else
            {
                // For a single view, the theme comes from the stored "SelectedTheme" setting
                // rather than from the name argument, so the name argument is ignored on this
                // path. The view then gets the same enum value that SetTheme would map that number
                // to.
                switch (((SettingsObject<int>)AMLConfig.Instance.GetProperty("SelectedTheme")).PropertyValue)
                {
                    case METRO_THEME:
                        view.OnThemeChanged(ApplicationTheme.MetroTheme);
                        break;
                    case METRO_DARK:
                        view.OnThemeChanged(ApplicationTheme.MetroDarkTheme);
                        break;                    
                    case ROYAL_DARK:
                        view.OnThemeChanged(ApplicationTheme.RoyalDarkTheme);
                        break;
                    case OFFICE_2010_BLUE_THEME:
                        view.OnThemeChanged(ApplicationTheme.Office2010BlueTheme);
                        break;
                    case OFFICE_2013:
                        view.OnThemeChanged(ApplicationTheme.Office2013Theme);
                        break;
                    case IG:
                        view.OnThemeChanged(ApplicationTheme.IgTheme);
                        break;
                    case ROYAL:
                        view.OnThemeChanged(ApplicationTheme.RoyalTheme);
                        break;
                    default:
                        view.OnThemeChanged(ApplicationTheme.None);
                        break;
                }
            }
        }

        /// <summary>
        /// Closes the dialog when the storyboard finishes.
        /// </summary>
        private void ClonedStoryboard_Completed(object sender, EventArgs e)
        {
            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ThemesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Each list item carries its theme number as a string Tag. If the selection is not
                // a ListBoxItem, or the Tag is not a number, this throws and is handled by the
                // catch below.
                var tag = ((ListBoxItem)((ListBox)sender).SelectedItem).Tag;
                var themeNumber = int.Parse((string)tag);

                // Empty pseudo theme is to enable reliable access to a closing window

                if (themeNumber == -1)
                    return;

                // The theme is applied to the owning window, so a dialog without a MetroWindow
                // owner ends up in the catch block.
                SetTheme((MetroWindow)Owner, themeNumber, true);
                // The index is recorded only after SetTheme returns; SetTheme swallows its own
                // errors, so it is recorded even if applying the theme failed.
                SelectedThemeIndex = themeNumber;
            }
            catch (Exception ex)
            {
                // The dialog closes before the warning is shown, so the message box does not
                // appear on top of a half-styled dialog.
                Close();
                System.Windows.MessageBox.Show("Unable to change Theme!" + "\n" + ex.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
