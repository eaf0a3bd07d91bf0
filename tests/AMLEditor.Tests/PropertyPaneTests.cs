using System.Reflection;
using System.Xml.Linq;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Commands;
using Aml.Engine.Services;

namespace AMLEditor.Tests;

/// <summary>
/// Property editors stay on the engine's static change event (their Dispose leaves it), and their
/// handler asks the main view model, which needs WPF. These tests run alone, after the others, and
/// take their editors off the event, so no other test's document change reaches such a handler.
/// </summary>
[CollectionDefinition(nameof(PropertyPaneTests), DisableParallelization = true)]
[Collection(nameof(PropertyPaneTests))]
public class PropertyPaneTests : IDisposable
{
    public void Dispose()
    {
        var changed = typeof(CaexCommand).GetField(nameof(CaexCommand.CAEXElementChangedEvent), BindingFlags.NonPublic | BindingFlags.Static);
        foreach (var handler in ((Delegate)changed.GetValue(null))?.GetInvocationList().Where(h => h.Target?.GetType().Namespace == typeof(CAEXPropertyEditor).Namespace) ?? [])
            changed.SetValue(null, Delegate.Remove((Delegate)changed.GetValue(null), handler));
    }

    private static CAEXDocument Plant() => CAEXDocument.LoadFromString(
        """
        <CAEXFile FileName="plant.aml" SchemaVersion="3.0" xmlns="http://www.dke.de/CAEX">
          <InstanceHierarchy Name="Plant">
            <InternalElement Name="Line" ID="line">
              <InternalElement Name="Pump" ID="pump"><ExternalInterface Name="Out" ID="pump-out" /></InternalElement>
              <InternalElement Name="Tank" ID="tank">
                <ExternalInterface Name="In" ID="tank-in" />
                <ExternalInterface Name="Drain" ID="tank-drain" />
              </InternalElement>
              <InternalElement Name="Valves" ID="valves">
                <InternalElement Name="Valve" ID="valve"><ExternalInterface Name="In" ID="valve-in" /></InternalElement>
                <InternalLink Name="TankToValve" RefPartnerSideA="tank-drain" RefPartnerSideB="valve-in" />
              </InternalElement>
              <InternalLink Name="PumpToTank" RefPartnerSideA="pump-out" RefPartnerSideB="tank-in" />
              <InternalLink Name="PumpToValve" RefPartnerSideA="pump-out" RefPartnerSideB="valve-in" />
            </InternalElement>
            <InternalElement Name="Spare" ID="spare">
              <ExternalInterface Name="A" ID="spare-a" />
              <ExternalInterface Name="B" ID="spare-b" />
              <InternalLink Name="Loop" RefPartnerSideA="spare-a" RefPartnerSideB="spare-b" />
            </InternalElement>
          </InstanceHierarchy>
        </CAEXFile>
        """);

    private static string Links(CAEXAttachedInternalLinksCollectionEditor editor)
        => string.Join("; ", editor.InternalLinkSequences.Select(s => s + ": " + string.Join(",", s.Select(l => ((CAEXObject)l.CAEXObject).Name))));

    [Fact]
    public void TheInternalLinksPaneListsTheLinksOfEachScope()
    {
        var document = Plant();
        var tank = (InternalElementType)document.FindByID("tank");

        // to self: the links anywhere in the file that touch the element's interfaces, under their holders
        Assert.Equal("Line: PumpToTank; Valves: TankToValve", Links(new CAEXAttachedInternalLinksCollectionEditor(tank, new HashSet<(XElement, string)>(), true)));
        // to descendants: every link held by the element and below it
        Assert.Equal("Line: PumpToTank,PumpToValve; Valves: TankToValve", Links(new CAEXAttachedInternalLinksCollectionEditor((CAEXBasicObject)document.FindByID("line"), new HashSet<(XElement, string)>())));
        // to all: every link of the file
        Assert.Equal("Line: PumpToTank,PumpToValve; Valves: TankToValve; Spare: Loop", Links(new CAEXAttachedInternalLinksCollectionEditor(document.CAEXFile, new HashSet<(XElement, string)>())));
    }

    [Fact]
    public void TheRepairTakesEveryFindingThatOffersARepairAndLeavesTheOthers()
    {
        var document = CAEXDocument.LoadFromString(
            """
            <CAEXFile FileName="checked.aml" SchemaVersion="3.0" xmlns="http://www.dke.de/CAEX">
              <ExternalReference Path="missing.aml" Alias="Missing" />
              <InstanceHierarchy Name="Plant">
                <InternalElement Name="Pump" />
                <InternalElement Name="Tank" ID="tank"><ExternalInterface Name="In" ID="tank-in" /></InternalElement>
                <InternalElement Name="Tank" ID="tank2" />
                <InternalElement Name="" ID="nameless" />
                <InternalLink Name="Broken" RefPartnerSideA="tank-in" RefPartnerSideB="gone" />
              </InstanceHierarchy>
            </CAEXFile>
            """);
        var validator = new CAEXValidator(document.CAEXFile, new HashSet<(XElement, string)>());
        validator.CreateValidationResults(ValidatorService.Register().ValidateAll(document, null, false).ToList());

        Assert.True(validator.CanRepair);
        // the groups that the repair goes through: the pump's missing ID, the broken link and the missing meta information (a warning)
        var repaired = new[] { validator.ClassPathResults, validator.IDReferenceResults, validator.IDResults, validator.MetaResults,
            validator.PathReferenceResults, validator.AliasReferenceResults, validator.NameReferenceResults }.SelectMany(g => g).ToList();
        Assert.Equal(3, repaired.Count);
        Assert.All(repaired, r => Assert.True(r.CanRepair));
        // left as they are: the twin name, the empty name and the missing external file
        Assert.Equal(3, validator.NameResults.Count + validator.FileReferenceResults.Count);
        Assert.DoesNotContain(validator.NameResults.Concat(validator.FileReferenceResults), r => r.CanRepair);
    }

    [Fact]
    public void AnIDThatOnlyANewMajorVersionMayChangeStaysAfterTheGridValidatesAgain()
    {
        var document = CAEXDocument.LoadFromString(
            """
            <CAEXFile FileName="versions.aml" SchemaVersion="3.0" xmlns="http://www.dke.de/CAEX">
              <SystemUnitClassLib Name="Lib">
                <SystemUnitClass Name="PumpOld" ID="id-old"><Version>1.0.0</Version></SystemUnitClass>
                <SystemUnitClass Name="Pump" ID="id-pump">
                  <Version>1.0.1</Version>
                  <Revision><RevisionDate>2024-01-01T00:00:00</RevisionDate><OldVersion>Lib/PumpOld</OldVersion><AuthorName>me</AuthorName></Revision>
                </SystemUnitClass>
              </SystemUnitClassLib>
            </CAEXFile>
            """);
        var pump = (CAEXObject)document.FindByID("id-pump");
        var header = new CAEXObjectHeaderEditor(pump, new HashSet<(XElement, string)>(), null);
        // off the change event before the change: the handlers of its lists ask the main view model
        header.Dispose();

        header.ID = "id-new";
        // the grid validates after the change and again when it shows the restored value
        Assert.Equal("", header["ID"]);
        Assert.NotEqual("", header["ID"]);
        Assert.Equal("id-pump", pump.ID);
    }
}
