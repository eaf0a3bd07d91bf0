/*
 * Loads a PLCopen project from a uniquely named temporary file. It checks that a reference URI
 * created on one of its nodes is the file's full path followed by # and the given id.
 */
using Aml.Engine.PLCopen.Extensions;

namespace Aml.Engine.PLCopen.Tests
{
    public class ReferenceAddressTests
    {
        [Fact]
        public void TheReferenceAddressOfANodeNamesItsFile()
        {
            var file = Path.Combine(Path.GetTempPath(), $"plcopen-{Guid.NewGuid():N}.xml");
            File.WriteAllText(file, """<project xmlns="http://www.plcopen.org/xml/tc6_0201"><types><pous><pou name="P" globalId="P1"/></pous></types></project>""");

            var pou = PLCopenDocument.LoadFromFile(file).Root.FindPOUWithId("P1");

            Assert.Equal(file + "#P1", pou.CreateRefUri("P1"));
            File.Delete(file);
        }
    }
}
