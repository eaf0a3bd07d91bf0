/*
 * Groups the model parts that belong to one CAEX version string, with a selection flag for the
 * view.
 */
using System.Collections.Generic;

namespace Aml.Editor.ViewModels.Configuration
{
    public class VersionedPart
    {
        public VersionedPart(string version, List<ModelPart> parts)
        {
            this.CAEXVersion = version;
            this.ModelParts = parts;
        }

        public string CAEXVersion { get; set; }

        public bool IsSelected { get; set; }

        public List<ModelPart> ModelParts { get; set; }
    }
}
