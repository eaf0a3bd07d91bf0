using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.Items;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;

namespace AMLEditor.Tests;

/// <summary>
/// The rules that new, save, save as and undo rest on, through the editor's own WPF-free code.
/// </summary>
public class DocumentTests
{
    private static MetaInformation Writer(string id, string version) =>
        new() { WriterID = id, WriterName = id, WriterVersion = version, WriterRelease = version, LastWritingDateTime = "2020-01-01T00:00:00" };

    [Fact]
    public void SavingRestampsOnlyTheEditorsOwnWriterHeader()
    {
        // A new document gets the editor as its writer, as the new document command writes it.
        var created = CAEXDocument.New_CAEXDocument();
        MetaDataInformationViewModel.SetAmlEditorMetaInformation(created.CAEXFile);
        var own = created.CAEXFile.GetMetaInformation(MetaDataInformationViewModel.AmlEditorWriterID);
        Assert.Equal(MetaDataInformationViewModel.AmlEditorWriterName, own.WriterName);

        // Saving refreshes the editor's header and leaves another tool's header as it was.
        created.CAEXFile.SetMetaInformation(Writer(MetaDataInformationViewModel.AmlEditorWriterID, "0.1"));
        created.CAEXFile.SetMetaInformation(Writer("other-tool", "0.1"));
        MetaDataInformationViewModel.UpdateAmlEditorMetaInformation(created.CAEXFile);
        var version = typeof(MetaDataInformationViewModel).Assembly.GetName().Version!.ToString();
        Assert.Equal(version, created.CAEXFile.GetMetaInformation(MetaDataInformationViewModel.AmlEditorWriterID).WriterVersion);
        Assert.Equal("0.1", created.CAEXFile.GetMetaInformation("other-tool").WriterVersion);

        // A file written only by other tools gets no header of the editor; one without any gets it.
        var foreign = CAEXDocument.New_CAEXDocument(CAEXDocument.CAEXSchema.CAEX2_15);
        foreign.CAEXFile.SetMetaInformation(Writer("other-tool", "0.1"));
        MetaDataInformationViewModel.UpdateAmlEditorMetaInformation(foreign.CAEXFile);
        Assert.Null(foreign.CAEXFile.GetMetaInformation(MetaDataInformationViewModel.AmlEditorWriterID));

        var blank = CAEXDocument.New_CAEXDocument(CAEXDocument.CAEXSchema.CAEX2_15);
        MetaDataInformationViewModel.UpdateAmlEditorMetaInformation(blank.CAEXFile);
        Assert.NotNull(blank.CAEXFile.GetMetaInformation(MetaDataInformationViewModel.AmlEditorWriterID));
    }

    [Fact]
    public void SavingAsKeepsLocalExternalReferencesPointingAtTheirFiles()
    {
        var folder = Path.Combine(Path.GetTempPath(), "aml-save-as");
        var target = Path.Combine(folder, "Plant.aml");

        // A library below the new file's folder is referenced relative to it, one elsewhere by its URI.
        Assert.Equal("lib/Standard Library.aml",
            CAEXExternalReferenceEditor.ExternalReferenceFilePath(Path.Combine(folder, "lib", "Standard Library.aml"), target));
        var elsewhere = Path.Combine(Path.GetTempPath(), "other", "Base.aml");
        Assert.Equal(new Uri(elsewhere).ToString(), CAEXExternalReferenceEditor.ExternalReferenceFilePath(elsewhere, target));
    }

    [Fact]
    public void AnExternalReferenceKeepsItsOwnAliasAndPathButTakesNoOtherOnes()
    {
        var document = CAEXDocument.New_CAEXDocument();
        var base1 = document.CAEXFile.ExternalReference.Append(("Alias", "Base"), ("Path", "base.aml"));
        document.CAEXFile.ExternalReference.Append(("Alias", "Lib"), ("Path", "lib.aml"));

        Assert.True(CAEXExternalReferenceEditor.IsUnique("Base", base1));
        Assert.False(CAEXExternalReferenceEditor.IsUnique("Lib", base1));
        Assert.False(CAEXExternalReferenceEditor.IsUnique("New", base1, ["New"]));
        Assert.False(CAEXExternalReferenceEditor.IsUsed("base.aml", base1));
        Assert.True(CAEXExternalReferenceEditor.IsUsed("lib.aml", base1));
    }

    [Fact]
    public void ChoosingAStepOfTheUndoListTakesEveryStepBeforeIt()
    {
        var steps = new List<ItemBrowserViewModel>();
        steps.AddRange(new[] { "Add InternalElement", "Rename", "Delete" }.Select(name => new ItemBrowserViewModel(steps, name)));

        steps[2].IsSelected = true;
        Assert.All(steps, step => Assert.True(step.IsSelected));

        steps.ForEach(step => step.IsSelected = false);
        steps[1].IsSelected = true;
        Assert.Equal([true, true, false], steps.Select(step => step.IsSelected));
    }
}
