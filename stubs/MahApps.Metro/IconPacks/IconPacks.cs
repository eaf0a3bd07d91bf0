// Stand-in for the MahApps.Metro WPF control library (plain stand-in): the IconPacks namespace, which 001 names in a using and takes nothing from.
namespace MahApps.Metro.IconPacks
{
    internal static class IconPacksNamespace
    {
    }
}
