using System.Reflection;
using Aml.Editor.Util;
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.Configuration;
using Newtonsoft.Json;

namespace AMLEditor.Tests;

/// <summary>
/// The start page's model catalogue and the licence file of the licensing dialog. The start page,
/// the update and the feedback windows are WPF and are followed through the code.
/// </summary>
public class StartPageAndFeedbackTests
{
    /// <summary>
    /// A model without parts is no schema-compliant catalogue: the parse that the start page's
    /// catalogue reading turns into its message refuses it; parts of a compliant one are joined.
    /// </summary>
    [Fact]
    public void ModelCatalogueWithoutPartsIsRefusedWhenParsed()
    {
        const string catalogue = """{"Models":[{"Category":"Plant","Description":"A pump","Name":"Pump"PARTS}]}""";

        var refused = Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<ModelCatalog>(catalogue.Replace("PARTS", "")));
        Assert.Contains("Parts", refused.Message);

        var catalog = JsonConvert.DeserializeObject<ModelCatalog>(catalogue.Replace("PARTS", ""","Parts":[{"Name":"Pump","PartType":0,"Location":"Pump.aml"}]"""));
        catalog.InitParts();
        var part = Assert.Single(catalog.Models[0].Parts);
        Assert.Same(catalog.Models[0], part.Model);
        Assert.True(part.IsSelected);
    }

    /// <summary>
    /// A model whose parts are given as null has none; the parts of the other models are still
    /// joined.
    /// </summary>
    [Fact]
    public void ModelWithNullPartsLeavesTheOtherModelsJoined()
    {
        var catalog = JsonConvert.DeserializeObject<ModelCatalog>("""{"Models":[{"Category":"Plant","Description":"None","Name":"None","Parts":null},{"Category":"Plant","Description":"A pump","Name":"Pump","Parts":[{"Name":"Pump","PartType":0,"Location":"Pump.aml"}]}]}""");
        catalog.InitParts();
        Assert.True(catalog.Models[1].Parts[0].IsSelected);
    }

    /// <summary>
    /// Offline the product keys come from the shipped catalogue, which holds none: a licence file
    /// loaded through the licensing dialog is refused with a message, and not installed.
    /// </summary>
    [Fact]
    public void LicenceFileIsRefusedWithAMessageWhenNoProductKeyIsKnown()
    {
        using (var keys = typeof(StartPageViewModel).Assembly.GetManifestResourceStream("Aml.Editor.Resources.JSON.PublicProductKeys.json"))
        {
            typeof(StartPageViewModel).GetMethod("LoadProductKeys", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new StartPageViewModel(), [keys]);
        }

        var file = Path.Combine(Directory.CreateTempSubdirectory("aml-licence-").FullName, $"{Guid.NewGuid()}.lic");
        File.WriteAllText(file, "<License><Type>Standard</Type><Expiration>2031-05-17T00:00:00</Expiration></License>");
        try
        {
            Assert.False(Licensing.LoadExistingLicenseFile(file, out var errors));
            Assert.NotEmpty(errors);
            Assert.False(File.Exists(Path.Combine(AMLUtils.UserLicenseFolder, Path.GetFileName(file))));
        }
        finally
        {
            Directory.Delete(Path.GetDirectoryName(file), true);
        }
    }
}
