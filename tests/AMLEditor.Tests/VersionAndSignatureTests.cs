using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.CAEX;

namespace AMLEditor.Tests;

/// <summary>
/// Versions of libraries: the previous-version reference that creating a version writes. The
/// publishing (PublishedDocumentViewModel, VersionReferenceBuilder) and the signature checks
/// (SignedLibraries through AMLLibraryServerConfiguration) hold Windows Forms types, so they are
/// followed through the code.
/// </summary>
public class VersionAndSignatureTests
{
    /// <summary>
    /// Create version writes the previous version's reference with Version "OldVersion": it is a
    /// version reference, not a library to load, and the property grid names it so.
    /// </summary>
    [Fact]
    public void TheReferenceToThePreviousVersionIsAVersionReference()
    {
        var document = CAEXDocument.LoadFromString(
            """
            <CAEXFile FileName="Acme_Plant_Lib_AMLEd3_1.1.0.aml" SchemaVersion="3.0" xmlns="http://www.dke.de/CAEX">
              <ExternalReference Alias="Old" Path="Acme_Plant_Lib_AMLEd3_1.0.0.aml"><Description>VersionRef</Description><Version>OldVersion</Version></ExternalReference>
              <ExternalReference Alias="Base" Path="Base.aml" />
            </CAEXFile>
            """);
        var previous = document.CAEXFile.ExternalReference[("Alias", "Old")];
        Assert.True(previous.IsVersionReference);
        Assert.False(previous.IsNewVersionReference);
        Assert.Equal("Version reference", new CAEXExternalReferenceEditor(null, previous).ToString());
        Assert.Equal("External reference", new CAEXExternalReferenceEditor(null, document.CAEXFile.ExternalReference[("Alias", "Base")]).ToString());
    }
}
