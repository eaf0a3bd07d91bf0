/*
 * Shows an About dialog that binds to itself, so its XAML can show the editor's version and the
 * AML engine assembly's name and version, each cut to three version fields. Clicking a link opens
 * it through the shell.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;

namespace Aml.Editor;

public partial class About
{
    public About()
    {
        // The data context is set before InitializeComponent, so the XAML bindings resolve against
        // this instance.
        this.DataContext = this;
        InitializeComponent();
    }

    public static string AMLEngine => typeof(Engine.CAEX.CAEXObject).Assembly.GetName().Name;

    public static string AMLEngineVersion => typeof(Engine.CAEX.CAEXObject).Assembly.GetName().Version?.ToString(3);

    public static string Version => Assembly.GetExecutingAssembly().GetName().Version?.ToString(3);

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
    }
}
