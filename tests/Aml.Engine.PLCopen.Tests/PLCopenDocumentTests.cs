/*
 * Loads one small PLCopen project from a string and checks the engine's views of it. These are the
 * typed wrappers walked from project to POU interface and body, the XElement classification
 * extensions, lookups by globalId, variable listing, ID and reference creation, tag-based
 * wrapping, and a save and load round trip. Load returns a new document on each call, so tests
 * share no mutable state. Find takes the first descendant with the given local name and, if one is
 * given, the given name attribute, ignoring the namespace.
 */
using System.Text;
using System.Xml.Linq;
using Aml.Engine.PLCopen;
using Aml.Engine.PLCopen.Extensions;

namespace Aml.Engine.PLCopen.Tests
{
    public class PLCopenDocumentTests
    {
        /// <summary>
        /// Mixer has an interface with local, input and output variables and two bodies, FBD first
        /// and then SFC. Seq has no interface and only an SFC body, so each classification gets a
        /// positive and a negative case.
        /// </summary>
        private const string Xml = """
            <project xmlns="http://www.plcopen.org/xml/tc6_0201">
              <types>
                <pous>
                  <pou name="Mixer" pouType="functionBlock" globalId="P1">
                    <interface>
                      <localVars><variable name="l" globalId="V3"><type><INT/></type></variable></localVars>
                      <inputVars><variable name="a" globalId="V1"><type><BOOL/></type></variable></inputVars>
                      <outputVars><variable name="q" globalId="V2"><type><BOOL/></type></variable></outputVars>
                    </interface>
                    <body><FBD><block/></FBD></body>
                    <body><SFC/></body>
                  </pou>
                  <pou name="Seq" pouType="program">
                    <body><SFC><step name="Init"/><transition name="T"/><selectionDivergence/></SFC></body>
                  </pou>
                </pous>
              </types>
            </project>
            """;

        private static PLCopenDocument Load() => PLCopenDocument.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(Xml)));

        private static XElement Find(PLCopenDocument doc, string localName, string name = null) =>
            doc.Descendants().First(e => e.Name.LocalName == localName && (name == null || (string)e.Attribute("name") == name));

        [Fact]
        public void WalksProjectToPouInterfaceAndBody()
        {
            var doc = Load();

            // Each level is a collection, so two SelectMany calls flatten the project's types into
            // one list of POUs.
            var pous = doc.project.types.SelectMany(t => t.pous).SelectMany(p => p.pou).ToList();

            Assert.Equal(new[] { "Mixer", "Seq" }, pous.Select(p => p.name));
            var mixer = pous[0];
            Assert.Equal("functionBlock", mixer.pouTypeAtt);
            // Exists tells whether the optional child element is present; for Seq, which has no
            // interface, it is false below.
            Assert.True(mixer.interFace.Exists);
            // First picks the first of each repeated child, and the type's Value comes out as
            // BOOL, the name of its empty child element.
            Assert.Equal("BOOL", mixer.interFace.inputVars.First.variable.First.type.Value);
            Assert.True(mixer.body.First.FBD.Exists);
            Assert.False(mixer.body.First.SFC.Exists);
            Assert.False(pous[1].interFace.Exists);
            Assert.Same(doc, (PLCopenDocument)mixer.Node.Document);
        }

        [Fact]
        public void ClassifiesElementsAndThePouLanguageByItsFirstBody()
        {
            var doc = Load();
            var mixer = Find(doc, "pou", "Mixer");
            var seq = Find(doc, "pou", "Seq");

            Assert.True(doc.Root.IsProject());
            // The language is read from the first body only, so Mixer counts as FBD although its
            // second body is SFC.
            Assert.True(mixer.IsFBDPou());
            Assert.False(mixer.IsSFCPou());
            Assert.True(seq.IsSFCPou());
            Assert.False(seq.IsSTPou() || seq.IsILPou() || seq.IsLDPou());
            Assert.False(doc.Root.IsFBDPou());
            // A bare pou element with no body is still a POU, but of no language.
            Assert.True(new XElement("pou").IsPou() && !new XElement("pou").IsSFCPou());
            Assert.True(Find(doc, "variable", "a").IsInputVariable());
            Assert.True(Find(doc, "variable", "q").IsOutputVariable());
            Assert.True(Find(doc, "variable", "l").IsLocalVariable());
            // Variables are classed by the block that holds them, so l, under localVars, is not an
            // input.
            Assert.False(Find(doc, "variable", "l").IsInputVariable());
            // outputVars gives output.
            Assert.Equal("output", Find(doc, "outputVars").VarClassName());
            Assert.True(Find(doc, "step").IsStep() && Find(doc, "transition").IsTransition() && Find(doc, "selectionDivergence").IsSelectionDivergence());
            // Pou walks up from a variable to its enclosing pou; the project root has none and
            // gets null.
            Assert.Equal(mixer, Find(doc, "variable", "a").Pou().Node);
            Assert.Null(doc.Root.Pou());
        }

        [Fact]
        public void FindsPouAndVariableByGlobalId()
        {
            var project = Load().project.Node;

            // Both lookups search below the project by globalId. FindVariableWithId returns null
            // for P1, which belongs to a POU and not to a variable.
            Assert.Equal("Mixer", (string)project.FindPOUWithId("P1").Attribute("name"));
            Assert.Equal("q", (string)project.FindVariableWithId("V2").Attribute("name"));
            Assert.Null(project.FindVariableWithId("P1"));
        }

        [Fact]
        public void ListsVariablesInBlockOrder()
        {
            var mixer = new pouType(Find(Load(), "pou", "Mixer"));

            // Vars lists input, then output, then local variables, although the XML declares
            // localVars first.
            var names = mixer.interFace.Vars().Select(v => v.Node.Attribute("name").Value);

            Assert.Equal(new[] { "a", "q", "l" }, names);
            // An interface wrapping no element and a null interface both give an empty sequence
            // rather than throwing.
            Assert.Empty(new interfaceType(null).Vars());
            Assert.Empty(((interfaceType)null).Vars());
        }

        [Fact]
        public void CreatesGlobalIdAndReferenceUri()
        {
            var id = PLCopenExtensions.CreateGlobalID();

            // An ID is AML_ followed by 32 lowercase hex digits, and two calls give different IDs.
            Assert.Matches("^AML_[0-9a-f]{32}$", id);
            Assert.NotEqual(id, PLCopenExtensions.CreateGlobalID());
            // With a file name the reference is file#id; an element not loaded from a file gives
            // just #id.
            Assert.Equal("plc.xml#" + id, PLCopenExtensions.CreateRefUri(id, "plc.xml"));
            Assert.Equal("#V1", new XElement("variable").CreateRefUri("V1"));
        }

        [Fact]
        public void WrapsAnElementByItsTag()
        {
            var doc = Load();
            var variable = Find(doc, "variable", "a");

            var wrapper = variable.CreatePLCopenWrapper();

            // The wrapper type follows the element's tag: the variable becomes variableType, and
            // its parent and type child are wrapped in the same way.
            Assert.Equal("a", Assert.IsType<variableType>(wrapper).name);
            Assert.IsType<inputVarsType>(wrapper.PLCopenParent);
            Assert.IsType<typeType>(wrapper.PLCopenChild("type"));
            Assert.IsType<pouType>(Find(doc, "pou").CreatePLCopenWrapper());
            Assert.IsType<interfaceType>(Find(doc, "interface").CreatePLCopenWrapper());
            Assert.IsType<bodyType>(Find(doc, "body").CreatePLCopenWrapper());
            Assert.IsType<SFCType>(Find(doc, "SFC").CreatePLCopenWrapper());
            // Asking for a wrapper type that does not match the element's tag gives null.
            Assert.Null(PLCopenExtensions.CreatePLCopenWrapper<stepType>(variable));
            // A tag with no wrapper type, here block, throws ArgumentException.
            Assert.Throws<ArgumentException>(() => Find(doc, "block").CreatePLCopenWrapper());

            ((IIDentifier)wrapper).globalId = "V9";
            Assert.Equal("V9", (string)variable.Attribute("globalId"));
        }

        [Fact]
        public void SavesAndLoadsAgain()
        {
            var doc = Load();
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                doc.SaveToFile(path, true);
                Assert.True(XNode.DeepEquals(doc.Root, PLCopenDocument.LoadFromFile(path).Root));
            }
            finally
            {
                // Deleting in finally removes the temporary file even if an assertion fails.
                File.Delete(path);
            }

            var stream = doc.SaveToStream(false);
            Assert.True(XNode.DeepEquals(doc.Root, PLCopenDocument.LoadFromStream(stream).Root));
        }
    }
}
