// Stand-in for the Infragistics WPF property grid library (plain stand-in): the namespace that 007's settings name in a using and take nothing from.
namespace Infragistics.Windows.PropertyGrid
{
    internal static class PropertyGridNamespace
    {
    }
}
