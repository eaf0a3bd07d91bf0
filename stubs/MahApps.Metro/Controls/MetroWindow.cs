// Stand-in for the MahApps.Metro WPF control library (plain stand-in): the window that the editor's windows derive from.
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A window with the title-bar settings the views set; drawing them is left to WPF's own window chrome.
    /// </summary>
    public class MetroWindow : Window
    {
        /// <summary>
        /// In MahApps.Metro, UseNoneWindowStyle set to true hides the title bar and its buttons,
        /// and the Show properties hide single buttons; here these values are only stored and the
        /// window looks the same whatever they hold.
        /// </summary>
        public static readonly DependencyProperty UseNoneWindowStyleProperty =
            DependencyProperty.Register(nameof(UseNoneWindowStyle), typeof(bool), typeof(MetroWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowMinButtonProperty =
            DependencyProperty.Register(nameof(ShowMinButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMaxRestoreButtonProperty =
            DependencyProperty.Register(nameof(ShowMaxRestoreButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty WindowTitleBrushProperty =
            DependencyProperty.Register(nameof(WindowTitleBrush), typeof(Brush), typeof(MetroWindow));

        public static readonly DependencyProperty TitleForegroundProperty =
            DependencyProperty.Register(nameof(TitleForeground), typeof(Brush), typeof(MetroWindow));

        public static readonly DependencyProperty OverrideDefaultWindowCommandsBrushProperty =
            DependencyProperty.Register(nameof(OverrideDefaultWindowCommandsBrush), typeof(Brush), typeof(MetroWindow));

        public bool UseNoneWindowStyle
        {
            get => (bool)GetValue(UseNoneWindowStyleProperty);
            set => SetValue(UseNoneWindowStyleProperty, value);
        }

        public bool ShowMinButton
        {
            get => (bool)GetValue(ShowMinButtonProperty);
            set => SetValue(ShowMinButtonProperty, value);
        }

        public bool ShowMaxRestoreButton
        {
            get => (bool)GetValue(ShowMaxRestoreButtonProperty);
            set => SetValue(ShowMaxRestoreButtonProperty, value);
        }

        public Brush WindowTitleBrush
        {
            get => (Brush)GetValue(WindowTitleBrushProperty);
            set => SetValue(WindowTitleBrushProperty, value);
        }

        public Brush TitleForeground
        {
            get => (Brush)GetValue(TitleForegroundProperty);
            set => SetValue(TitleForegroundProperty, value);
        }

        public Brush OverrideDefaultWindowCommandsBrush
        {
            get => (Brush)GetValue(OverrideDefaultWindowCommandsBrushProperty);
            set => SetValue(OverrideDefaultWindowCommandsBrushProperty, value);
        }
    }
}
