using System.ComponentModel;
using System.Reflection;
using Aml.Editor.Util;

namespace AMLEditor.Tests;

/// <summary>
/// Settings written by name (zoom dialog, CAEX version switch) and the file association's description.
/// </summary>
[Collection(nameof(AMLConfig))] // one change of the shared settings at a time
public class DocumentSettingsTests
{
    [Fact]
    public void ASettingWrittenByNameRefreshesTheIndexerBindings()
    {
        var config = AMLConfig.Instance;
        var zoom = config[AMLConfig.SET_ZOOM_FACTOR];
        var changed = new List<string>();
        PropertyChangedEventHandler record = (_, e) => changed.Add(e.PropertyName);
        config.PropertyChanged += record;
        try
        {
            // As the zoom dialog writes it: the slider and the CAEX 3.0 toggle bind through the indexer.
            config.SetPropertyValue("ZoomFactor", 1.5);

            Assert.Equal(1.5, (double)config[AMLConfig.SET_ZOOM_FACTOR]);
            Assert.Contains("ZoomFactor", changed);
            Assert.Contains("Item[]", changed);
        }
        finally
        {
            config.PropertyChanged -= record;
            config[AMLConfig.SET_ZOOM_FACTOR] = zoom;
        }
    }

    [Fact]
    public void TheFileAssociationFindsTheEditorsDescriptionAndCompany()
    {
        // RegistryHandler reads both from the editor's assembly and fails without them.
        var editor = typeof(RegistryHandler).Assembly;
        var description = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(editor, typeof(AssemblyDescriptionAttribute), false);
        var company = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(editor, typeof(AssemblyCompanyAttribute), false);

        Assert.False(string.IsNullOrEmpty(description?.Description));
        Assert.False(string.IsNullOrEmpty(company?.Company));
    }
}
