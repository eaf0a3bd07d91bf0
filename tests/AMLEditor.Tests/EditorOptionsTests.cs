using System.ComponentModel;
using Aml.Editor.Util;

namespace AMLEditor.Tests;

/// <summary>
/// The Options dialog and the zoom slider bind the editor configuration through its indexer.
/// </summary>
[Collection(nameof(AMLConfig))]
public class EditorOptionsTests
{
    [Fact]
    public void ValuesSetThroughTheIndexerAreStoredTypedAndAnnounced()
    {
        var config = AMLConfig.Instance;
        var (si, zoom) = (config[AMLConfig.SET_USE_SI_UNIT], config[AMLConfig.SET_ZOOM_FACTOR]);
        var changed = new List<string>();
        PropertyChangedEventHandler record = (_, e) => changed.Add(e.PropertyName);
        config.PropertyChanged += record;
        try
        {
            config[AMLConfig.SET_USE_SI_UNIT] = false;
            config[AMLConfig.SET_ZOOM_FACTOR] = 1.5;

            // The readers cast the values to their setting's type.
            Assert.False((bool)config.GetPropertyValue(AMLConfig.SET_USE_SI_UNIT));
            Assert.Equal(1.5, (double)config.GetPropertyValue(AMLConfig.SET_ZOOM_FACTOR));
            // The main window follows the zoom by name; bindings refresh on "Item[]".
            Assert.Contains(AMLConfig.SET_ZOOM_FACTOR, changed);
            Assert.Contains("Item[]", changed);
        }
        finally
        {
            config.PropertyChanged -= record;
            config[AMLConfig.SET_USE_SI_UNIT] = si;
            config[AMLConfig.SET_ZOOM_FACTOR] = zoom;
        }
    }
}
