// Stand-in for the editor maker's skin library Aml.Skins (plain stand-in): the light and dark skins and the call that applies one to the application.
using System.Windows;
using System.Windows.Media;

namespace Aml.Skins
{
    public enum SkinSource
    {
        LightSkin,
        DarkSkin
    }

    public static class AMLApp
    {
        /// <summary>The key of the text brush of the skin, which the editor's menus read.</summary>
        private const string TextBrushKey = "MahApps.Brushes.Text";

        private static ResourceDictionary _applied;

        /// <summary>Whether the dark colors are in use.</summary>
        public static bool IsDarkMode { get; private set; }

        /// <summary>Switches the application to the dark or the light colors.</summary>
        public static void SetColors(bool dark) => ApplySkin(Application.Current, dark ? SkinSource.DarkSkin : SkinSource.LightSkin);

        /// <summary>Puts the resources of <paramref name="skin"/> into the application's resources, in place of the skin applied before.</summary>
        public static void ApplySkin(Application application, SkinSource skin)
        {
            IsDarkMode = skin == SkinSource.DarkSkin;
            if (application == null)
            {
                return;
            }

            var resources = new ResourceDictionary
            {
                [TextBrushKey] = IsDarkMode ? Brushes.White : Brushes.Black
            };
            if (_applied != null)
            {
                application.Resources.MergedDictionaries.Remove(_applied);
            }

            application.Resources.MergedDictionaries.Add(resources);
            _applied = resources;
        }
    }
}
