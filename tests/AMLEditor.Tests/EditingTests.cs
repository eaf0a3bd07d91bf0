/*
 * Exercises editor behaviour over small CAEX documents loaded from inline XML: the dependency
 * graph between libraries, the mapping of attribute data types to their schema names, the choice
 * of editor for a node, how the value property stores and reads values, and the back and forward
 * history of the navigator. Each test builds its own document or objects, so the tests share no
 * state, and Libraries returns a fresh document on every call.
 */
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.CAEX;
using Aml.Toolkit.ViewModel;

namespace AMLEditor.Tests;

public class EditingTests
{
    /// <summary>
    /// Roles depends on both other libraries: its attribute Shaft refers to the attribute type
    /// Types/Length and its interface Power to the interface class Interfaces/Port, while
    /// Interfaces and Types use nothing.
    /// </summary>
    private static CAEXDocument Libraries() => CAEXDocument.LoadFromString(
        """
        <CAEXFile FileName="libs.aml" SchemaVersion="3.0" xmlns="http://www.dke.de/CAEX">
          <InterfaceClassLib Name="Interfaces">
            <Version>1.0.0</Version>
            <InterfaceClass Name="Port" />
          </InterfaceClassLib>
          <AttributeTypeLib Name="Types">
            <Version>1.0.0</Version>
            <AttributeType Name="Length" AttributeDataType="xs:double" />
          </AttributeTypeLib>
          <RoleClassLib Name="Roles">
            <Version>1.0.0</Version>
            <RoleClass Name="Motor">
              <Attribute Name="Shaft" RefAttributeType="Types/Length" />
              <ExternalInterface Name="Power" RefBaseClassPath="Interfaces/Port" />
            </RoleClass>
          </RoleClassLib>
        </CAEXFile>
        """);

    [Fact]
    public void DependenciesOfALibraryFormAGraphSortedFromUsedToUsing()
    {
        var roles = Libraries().CAEXFile.RoleClassLib.First;
        // The graph starts from the role class library alone, yet the libraries it refers to still
        // become nodes, as the lookups of Types and the connection targets show.
        var graph = new LibraryDependencyGraph(roles);

        graph.AnalyzeDependencies();

        var motorLib = graph.NodeCollection.Single(n => n.Label == "Roles");
        // Edges run from the using library to the used one, so Roles has one to Interfaces and one
        // to Types; the labels are sorted so the test does not depend on the order in which the
        // graph adds them.
        Assert.Equal(new[] { "Interfaces", "Types" }, motorLib.Connections.Select(c => c.Target.Label).Order());
        Assert.All(motorLib.Connections, c => Assert.Equal(LibraryDependencyGraph.DEPENDENCY, c.Relation.Relation));
        // A UsedBy entry names the using library with its version, and Contains checks it as a
        // substring, so Types must record Roles as Roles v1.0.0.
        Assert.Contains("Roles v1.0.0", graph.NodeCollection.Single(n => n.Label == "Types").UsedBy.Single());
        // With false the sort puts used libraries ahead of the ones using them; Types comes before
        // Interfaces although Interfaces is declared first, so the test also pins the order in
        // which the dependencies are found.
        Assert.Equal(new[] { "Types", "Interfaces", "Roles" }, graph.TopologicalSort(false).Select(l => l.Name));
    }

    [Fact]
    public void LibrariesThatUseEachOtherAreEachWalkedOnce()
    {
        // Drives uses Sensors through Motor's base class Probe, and Sensors uses Drives through
        // Encoder's base class Motor, so the two libraries form a cycle.
        var document = CAEXDocument.LoadFromString(
            """
            <CAEXFile FileName="libs.aml" SchemaVersion="3.0" xmlns="http://www.dke.de/CAEX">
              <RoleClassLib Name="Drives"><RoleClass Name="Motor" RefBaseClassPath="Sensors/Probe" /></RoleClassLib>
              <RoleClassLib Name="Sensors"><RoleClass Name="Probe" /><RoleClass Name="Encoder" RefBaseClassPath="Drives/Motor" /></RoleClassLib>
            </CAEXFile>
            """);
        var graph = new LibraryDependencyGraph(document.CAEXFile);

        graph.AnalyzeDependencies();

        // Starting from the whole file, the walk must end despite the cycle and yield exactly one
        // edge each way, with no duplicates, Drives first.
        Assert.Equal("Drives>Sensors Sensors>Drives", string.Join(" ", graph.NodeCollection.SelectMany(n => n.Connections).Select(c => c.Source.Label + ">" + c.Target.Label)));
    }

    [Fact]
    public void AttributeDataTypesMapToTheirSchemaNames()
    {
        Assert.Equal("xs:double", AttributeDataTypeEnum.xsDouble.DescriptionAttr());
        // The lookup reports through known whether the text matched a description; the empty
        // string counts as a match for Empty.
        Assert.Equal(AttributeDataTypeEnum.xsIDREF, "xs:IDREF".GetEnumValueFromDescription<AttributeDataTypeEnum>(out var known));
        Assert.True(known);
        Assert.Equal(AttributeDataTypeEnum.Empty, "".GetEnumValueFromDescription<AttributeDataTypeEnum>(out known));
        Assert.True(known);
        "xs:unknown".GetEnumValueFromDescription<AttributeDataTypeEnum>(out known);
        Assert.False(known);
    }

    [Fact]
    public void EditingANodeOpensTheEditorOfItsKind()
    {
        // View and Parts differ only in the base role class path their role requirements name, so
        // the editor choice follows that path even though the base role class library is not part
        // of this document.
        var document = CAEXDocument.LoadFromString(
            """
            <CAEXFile FileName="plant.aml" SchemaVersion="3.0" xmlns="http://www.dke.de/CAEX">
              <SystemUnitClassLib Name="Lib">
                <SystemUnitClass Name="Pump">
                  <ExternalInterface Name="Inlet" />
                  <InternalElement Name="View"><RoleRequirements RefBaseRoleClassPath="AutomationMLBaseRoleClassLib/AutomationMLBaseRole/Facet" /></InternalElement>
                  <InternalElement Name="Parts"><RoleRequirements RefBaseRoleClassPath="AutomationMLBaseRoleClassLib/AutomationMLBaseRole/Group" /></InternalElement>
                  <InternalElement Name="Motor"><ExternalInterface Name="Power" /></InternalElement>
                </SystemUnitClass>
              </SystemUnitClassLib>
              <RoleClassLib Name="Roles">
                <RoleClass Name="Drive"><ExternalInterface Name="Shaft" /></RoleClass>
              </RoleClassLib>
            </CAEXFile>
            """);
        var pump = document.CAEXFile.SystemUnitClassLib.First.SystemUnitClass.First;
        var commands = new EditorCommands();
        // Editor gives the command's parameter as a string, or null when the node has no editor
        // command; each view model is built with a null first argument around the element's XML
        // node.
        string Editor(ICAEXWrapper element) => commands.CAEXObjectEditorCommand(new AMLNodeViewModel(null, element.Node))?.Parameter as string;

        Assert.Equal("Facet", Editor(pump.InternalElement["View"]));
        Assert.Equal("Group", Editor(pump.InternalElement["Parts"]));
        Assert.Equal("InternalLink", Editor(pump.ExternalInterface["Inlet"]));
        Assert.Equal("InternalLink", Editor(pump.InternalElement["Motor"].ExternalInterface["Power"]));
        // Links join interfaces of elements and system unit classes, not those of role classes.
        Assert.Null(Editor(document.CAEXFile.RoleClassLib.First.RoleClass.First.ExternalInterface.First));
        // A plain internal element without a facet or group role gets no editor command.
        Assert.Null(Editor(pump.InternalElement["Motor"]));
    }

    [Fact]
    public void ATickedBooleanValueIsStoredAsItsSchemaTextAndReadsBackWithoutError()
    {
        var document = CAEXDocument.LoadFromString(
            """
            <CAEXFile FileName="values.aml" SchemaVersion="3.0" xmlns="http://www.dke.de/CAEX">
              <InstanceHierarchy Name="Plant">
                <InternalElement Name="Pump" ID="pump"><Attribute Name="Running" AttributeDataType="xs:boolean" /></InternalElement>
              </InstanceHierarchy>
            </CAEXFile>
            """);
        var running = ((InternalElementType)document.FindByID("pump")).Attribute.First();
        var value = new CAEXElementValueProperty(running, running.ValueAttributes[0], false);

        // The property gets a .NET bool; it must be stored as the xs:boolean text true, read back
        // as the bool true, and leave Error null.
        value.SetValue(null, true);

        Assert.Equal("true", running.Value);
        Assert.Equal(true, value.GetValue(null));
        Assert.Null(value.Error);
    }

    [Fact]
    public void AMimeTypeValueSwitchedToMultiLineReadsBackOnOneLine()
    {
        var document = CAEXDocument.LoadFromString(
            """
            <CAEXFile FileName="values.aml" SchemaVersion="3.0" xmlns="http://www.dke.de/CAEX">
              <InstanceHierarchy Name="Plant">
                <InternalElement Name="Manual" ID="manual"><Attribute Name="MIMEType" AttributeDataType="xs:string"><Value>application/pdf</Value></Attribute></InternalElement>
              </InstanceHierarchy>
            </CAEXFile>
            """);
        var mimeType = ((InternalElementType)document.FindByID("manual")).Attribute.First();
        var value = new CAEXElementValueProperty(mimeType, mimeType.ValueAttributes[0], false);

        // Turning on the multi-line editor for a MIMEType attribute does not stick: the flag reads
        // back false and the value keeps its one-line text.
        value.MultiLineEditor = true;

        Assert.Equal("application/pdf", value.GetValue(null));
        Assert.False(value.MultiLineEditor);
    }

    /// <summary>
    /// Place counts how often the navigator shows it, so a test can tell which location a move
    /// displayed.
    /// </summary>
    private sealed class Place : LocationViewModel
    {
        public int Shown;

        internal override void Show() => Shown++;
    }

    [Fact]
    public void NavigationGoesBackToAPlaceOfTheBackListAndForwardAgain()
    {
        var navigator = new Navigator();
        var (a, b, c) = (new Place(), new Place(), new Place());
        var listChanges = 0;
        navigator.PropertyChanged += (_, e) => listChanges += e.PropertyName == nameof(Navigator.BackLocations) ? 1 : 0;
        // Pushing a, b and c leaves c current and the back list holding b then a, newest first.
        navigator.PushLocation(a);
        navigator.PushLocation(b);
        navigator.PushLocation(c);
        Assert.Equal(new LocationViewModel[] { b, a }, navigator.BackLocations);

        // Going to a place of the back list shows it once and makes it current; since a was the
        // oldest entry, the back list ends up empty.
        navigator.GoTo(a);
        Assert.Same(a, navigator.Current);
        Assert.Equal(1, a.Shown);
        Assert.Empty(navigator.BackLocations);

        // Going forward from a reaches b, puts a back on the back list and still leaves a place
        // ahead, so CanGoForward stays true.
        navigator.GoForward();
        Assert.Same(b, navigator.Current);
        Assert.Equal(new LocationViewModel[] { a }, navigator.BackLocations);
        Assert.True(navigator.CanGoForward);
        // Five BackLocations notifications in all over the three pushes, the jump and the forward
        // step; changes of other properties add nothing to the count.
        Assert.Equal(5, listChanges);
    }
}
