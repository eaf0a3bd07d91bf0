using System.Runtime.CompilerServices;
using System.Text;
using Aml.Editor.ViewModels.ExternalDataEditors;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.AmlObjects;
using Aml.Engine.PLCopen;
using Aml.Engine.PLCopen.Extensions;
using Kind = Aml.Engine.AmlObjects.AutomationMLContainer.RelationshipType;

namespace AMLEditor.Tests;

/// <summary>
/// AML containers and PLCopen references, through the editor's WPF-free code. The container
/// editor's constructors ask for a file or read the main window's document (WPF), so its part
/// dictionary gets an editor that holds only the container, as loading the container sets it.
/// </summary>
public class ContainerTests
{
    private const string Plc = """
        <project xmlns="http://www.plcopen.org/xml/tc6_0201"><types><pous>
          <pou name="Mixer" pouType="functionBlock"><interface>
            <inputVars><variable name="start"><type><BOOL/></type></variable></inputVars>
          </interface><body><FBD/></body></pou>
        </pous></types></project>
        """;

    /// <summary>
    /// The editor of the container with its root document and the parts the root relates to.
    /// </summary>
    private static (AMLContainerEditor editor, AMLContainerPartEditor root, List<(Uri source, Uri related)> missing) Open(AutomationMLContainer container)
    {
        var editor = (AMLContainerEditor)RuntimeHelpers.GetUninitializedObject(typeof(AMLContainerEditor));
        editor.AMLContainer = container;
        editor.AMLContainerParts = new AMLContainerPartDictionary(editor);
        var root = new AMLContainerPartEditor(container.RootParts.Single()) { AMLContainerEditor = editor, RelationsShipType = Kind.Root };
        var missing = new List<(Uri source, Uri related)>();
        editor.AMLContainerParts.AddRelatedContent(container, root, Kind.PLCopenXml, ref missing);
        editor.AMLContainerParts.AddRelatedContent(container, root, Kind.Library, ref missing);
        return (editor, root, missing);
    }

    [Fact]
    public void AContainerWithTwoKindsOfPartsIsSavedReopenedAndAPartRemoved()
    {
        var file = Path.Combine(Path.GetTempPath(), $"aml-container-{Guid.NewGuid():N}.amlx");
        using (var container = new AutomationMLContainer(file, FileMode.Create, FileAccess.ReadWrite))
        {
            var rootPart = container.AddRoot(new MemoryStream(Encoding.UTF8.GetBytes("<CAEXFile/>")), new Uri("/root.aml", UriKind.Relative));
            container.AddPLCopenXml(rootPart, new MemoryStream(Encoding.UTF8.GetBytes(Plc)), new Uri("/plc.xml", UriKind.Relative), false);
            container.AddLibrary(rootPart, new MemoryStream(Encoding.UTF8.GetBytes("<CAEXFile/>")), new Uri("/lib.aml", UriKind.Relative), false);
            container.Save();
        }

        using (var container = new AutomationMLContainer(file, FileMode.Open, FileAccess.ReadWrite))
        {
            var (editor, root, missing) = Open(container);

            // The related parts are listed by their kind.
            Assert.Empty(missing);
            Assert.Equal(new[] { "/lib.aml", "/plc.xml" }, editor.AMLContainerParts.RelatedContent(root));

            editor.Remove(editor.AMLContainerParts["/lib.aml"]);
            container.Save();
        }

        using (var container = new AutomationMLContainer(file, FileMode.Open, FileAccess.Read))
        {
            var (editor, root, missing) = Open(container);

            // The removed part leaves no relationship to a missing part behind.
            Assert.Empty(missing);
            Assert.Equal(new[] { "/plc.xml" }, editor.AMLContainerParts.RelatedContent(root));
        }
        File.Delete(file);
    }

    [Fact]
    public void ThePartListsAddEntriesNameTheKindOfFileTheyAdd()
    {
        var file = Path.Combine(Path.GetTempPath(), $"aml-container-{Guid.NewGuid():N}.amlx");
        using var container = new AutomationMLContainer(file, FileMode.Create, FileAccess.ReadWrite);
        container.AddRoot(new MemoryStream(Encoding.UTF8.GetBytes("<CAEXFile/>")), new Uri("/root.aml", UriKind.Relative));
        var (editor, root, _) = Open(container);

        var entries = new AMLContainerPartURLCollection(editor, null).AddibleItemsList.Concat(root.RelatedContent.AddibleItemsList);

        Assert.All(entries, entry => Assert.Contains(Assert.IsType<string>(entry.Parameter), AMLContainerPartEditor.Extensions.Keys));
        container.Close();
        File.Delete(file);
    }

    [Fact]
    public void AVariableReferenceNamesAnIdThatTheSavedPLCopenFileHolds()
    {
        var document = PLCopenDocument.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(Plc)));
        var variable = new PLCOpenItemViewModel(document.Descendants().First(e => e.Name.LocalName == "variable"));

        var id = variable.GlobalID();

        // The reference and its fragment ask again: they get the same id, which saving writes.
        Assert.Equal(id, variable.GlobalID());
        Assert.True(variable.IsModified);
        var saved = PLCopenDocument.LoadFromStream(variable.Document.SaveToStream(true));
        Assert.Equal("start", (string)saved.Root!.FindVariableWithId(id)?.Attribute("name"));
    }
}
