using Aml.Editor.ViewModels.Publication.Conformance.Validation;
using Aml.Engine.CAEX;
using Aml.Engine.Services.Signing;
using Aml.Tools.Licensing.Model;

namespace AMLEditor.Tests;

/// <summary>
/// The rules the publication reviews rest on. The reviews and their issues are WPF dialog view
/// models, so their rules are run here as the reviews call them.
/// </summary>
public class PublicationTests
{
    private static CAEXDocument Library(string fileName, string classVersion, string revision = "", string reference = "") => CAEXDocument.LoadFromString(
        $"""
        <CAEXFile FileName="{fileName}" SchemaVersion="3.0" xmlns="http://www.dke.de/CAEX">
          {reference}
          <SystemUnitClassLib Name="Acme_Plant_SystemUnitClassLib">
            <Version>1.0.0</Version>
            <SystemUnitClass Name="Pump" ID="id-pump">
              <Version>{classVersion}</Version>
              {revision}
            </SystemUnitClass>
          </SystemUnitClassLib>
        </CAEXFile>
        """);

    /// <summary>
    /// Versioning review: versions are strict SemVer above 0.0.0 (both reviews agree), and a class
    /// that names its old version through a linked document must rise above it.
    /// </summary>
    [Fact]
    public void VersionsAreStrictAndRiseAboveTheLinkedOldVersion()
    {
        foreach (var (version, valid) in new[] { ("1.2.3", true), ("1.0.0-beta", true), ("1.0", false), ("0.0.0", false), ("v1.0.0", false) })
        {
            Assert.Equal(valid, VersioningValidation.IsVersionValid(version));
            Assert.Equal(valid, VersionFormatValidation.IsVersionValid(version));
        }

        var folder = Directory.CreateTempSubdirectory("aml-publication-").FullName;
        try
        {
            var oldPath = Path.Combine(folder, "old.aml");
            Library("old.aml", "1.1.0").SaveToFile(oldPath, false);
            CAEXObject Pump(string version) => Library("new.aml", version,
                "<Revision><RevisionDate>2024-01-01T00:00:00</RevisionDate><OldVersion>Old@Acme_Plant_SystemUnitClassLib/Pump</OldVersion><AuthorName>me</AuthorName></Revision>",
                $"""<ExternalReference Alias="Old" Path="{new Uri(oldPath)}" />""").FindByID("id-pump");

            Assert.False(VersioningValidation.IsVersionIncreased(Pump("1.0.5"), out var previous));
            Assert.Equal("1.1.0", previous.ToString());
            Assert.True(VersioningValidation.IsVersionIncreased(Pump("1.2.0"), out _));
            // Without a linked old version there is nothing to compare with.
            Assert.True(VersioningValidation.IsVersionIncreased(Library("new.aml", "0.1.0").FindByID("id-pump"), out previous));
            Assert.Null(previous);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// Naming review and the identification fields: names start with a letter and hold letters,
    /// digits, '.' and '-'; classes are PascalCase, attribute types camelCase, and no class names
    /// its own kind.
    /// </summary>
    [Fact]
    public void NamesFollowTheConventions()
    {
        Assert.True(NameValidation.HasNameValidCharacters("Plant.Pumps-2"));
        Assert.False(NameValidation.HasNameValidCharacters("2Plant"));
        Assert.False(NameValidation.HasNameValidCharacters("Plant_Pumps"));
        Assert.False(NameValidation.HasNameValidCharacters("Plant Pumps"));

        Assert.True(NameValidation.IsPascalCase("Pump"));
        Assert.False(NameValidation.IsPascalCase("pump"));
        Assert.False(NameValidation.IsPascalCase("Big Pump"));
        Assert.True(NameValidation.IsCamelCase("flowRate"));
        Assert.False(NameValidation.IsCamelCase("FlowRate"));

        var pump = Library("lib.aml", "1.0.0").FindByID("id-pump");
        Assert.False(NameValidation.IsTypeNameIncluded(pump));
        Assert.True(NameValidation.IsTypeNameIncluded(pump, "PumpSystemUnit"));
    }

    /// <summary>
    /// Signing while publishing: with a key file's product (005), a detached signature (computed
    /// once the embedded one is gone) and an embedded one both verify with the product's public
    /// key, as the editor verifies published libraries; a changed library no longer does.
    /// </summary>
    [Fact]
    public void PublishedSignaturesVerifyWithTheKeyFilesPublicKey()
    {
        var product = new Product { Name = "Acme signing", Version = "1.0.0" };
        product.GenerateKeys();
        var signer = new ECDSASigningService();
        var library = Library("lib.aml", "1.0.0").CAEXFile.First();

        CAEXSignatureHeader.DeleteSignature(library);
        var detached = signer.ComputeSignature(library, product.PrivateKey, product.Name);
        var embedded = signer.CreateSignature(library, product.PrivateKey, product.Name, product.PublicKey);
        Assert.True(signer.VerifySignature(library, detached, product.PublicKey));
        Assert.True(signer.VerifySignature(library, embedded, product.PublicKey));

        library.Version = "1.0.1";
        Assert.False(signer.VerifySignature(library, detached, product.PublicKey));
    }
}
