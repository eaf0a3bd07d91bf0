// Stand-in for the Infragistics WPF theme library (plain stand-in): the themes the editor chooses from and the manager that holds the chosen one.
namespace Infragistics.Themes
{
    /// <summary>Holds the theme the controls are drawn with; null draws them with their own look.</summary>
    public static class ThemeManager
    {
        public static ThemeBase ApplicationTheme { get; set; }
    }

    public abstract class ThemeBase
    {
    }

    public class IgTheme : ThemeBase
    {
    }

    public class MetroTheme : ThemeBase
    {
    }

    public class MetroDarkTheme : ThemeBase
    {
    }

    public class Office2010BlueTheme : ThemeBase
    {
    }

    public class Office2013Theme : ThemeBase
    {
    }

    public class RoyalLightTheme : ThemeBase
    {
    }

    public class RoyalDarkTheme : ThemeBase
    {
    }
}
