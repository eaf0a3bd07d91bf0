/*
 * Chooses between two templates for a boolean item: the found template for true and the not-found
 * template for false. A null item falls back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;

namespace Aml.Editor.Xaml
{
  /// <summary>
  /// Auswahl des passenden Templates für das Öffnen von Dateien
  /// </summary>
  public class FileLoaderTemplateSelector : DataTemplateSelector
  {
    public DataTemplate FileFoundTemplate { get; set; }
    public DataTemplate FileNotFoundTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    { 
        var editor = TemplateEditor.GetEditor(container);
        if (item == null)
            return base.SelectTemplate(item, container);

        // Any non-null item must be a boxed bool; any other type makes the cast throw
        // InvalidCastException.
        return (bool)item == false ? FileNotFoundTemplate : FileFoundTemplate;
    }

  }

}
