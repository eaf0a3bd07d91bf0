// Stand-in for the AvalonEdit WPF text editor library (plain stand-in): the XAML namespace the pages name.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]
