using Aml.Editor.IPC;
using Aml.Editor.ViewModels.Configuration;
using Aml.Tools.Licensing.Model;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace AMLEditor.Tests;

/// <summary>
/// The data the start reads from the editor itself when it is offline or a download fails.
/// </summary>
public class StartDataTests
{
    private static Stream Resource(string name) =>
        typeof(CommunicationChannel).Assembly.GetManifestResourceStream("Aml.Editor.Resources.JSON." + name);

    [Fact]
    public void ShippedDataReadsAndTheProductKeyCatalogHoldsNoKey()
    {
        var settings = new ConfigurationBuilder().AddJsonStream(Resource("Settings.json")).Build();
        Assert.StartsWith("https://", settings["AMLProjectPage"]);

        using var categories = new StreamReader(Resource("ModelCategories.json"));
        Assert.NotNull(JsonConvert.DeserializeObject<ModelCategoriesCatalog>(categories.ReadToEnd()).ModelCategories);

        // No product key ships, and no standard licence: no licence can validate offline.
        Assert.Empty(ProductCatalog.Load(Resource("PublicProductKeys.json")).Products);
        Assert.Null(Resource("AMLEditorStandard.lic"));
    }
}
