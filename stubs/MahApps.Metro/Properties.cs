// Stand-in for the MahApps.Metro WPF control library (plain stand-in): the XAML namespace the pages name.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
