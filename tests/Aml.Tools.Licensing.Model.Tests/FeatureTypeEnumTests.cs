/*
 * Checks that the type converter of FeatureTypeEnum shows a feature by its description text and
 * parses that same text back to the enum value.
 */
using System.ComponentModel;
using Aml.Tools.Licensing.Model;

namespace Aml.Tools.Licensing.Model.Tests
{
    public class FeatureTypeEnumTests
    {
        [Fact]
        public void FeatureIsShownAndParsedByItsDescription()
        {
            var converter = TypeDescriptor.GetConverter(typeof(FeatureTypeEnum));

            Assert.Equal("Allow publication on AML server", converter.ConvertToString(FeatureTypeEnum.AllowAMLServerPublication));
            Assert.Equal(FeatureTypeEnum.MaxClassesCount, converter.ConvertFromString("Maximal number of classes and types in a document"));
        }
    }
}
