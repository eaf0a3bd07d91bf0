// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Files;
using Aml.Engine.Services.Interfaces;
using Aml.Engine.Services.Model;

namespace Aml.Engine.Services.Interfaces
{
    /// <summary>
    /// A transformation that reports its steps as messages, errors among them.
    /// </summary>
    public interface IAMLEditionTransform
    {
        bool IsError(string message);
    }
}

namespace Aml.Engine.Services.AMLTransformer
{
    /// <summary>
    /// Raises a document to another AutomationML edition: a copy of it in CAEX 3.0, with the
    /// AutomationML version of the edition, whose external references name the libraries of the
    /// edition that the library server holds (found by their file names with the new edition).
    /// Each step is reported; a reference whose library the server lacks is an error.
    /// </summary>
    public class AMLEditionTransformer : IAMLEditionTransform
    {
        private const string ErrorMark = "Error: ";

        public static AMLEditionTransformer Register()
        {
            var service = new AMLEditionTransformer();
            ServiceLocator.Register(service);
            return service;
        }

        public static void UnRegister() => ServiceLocator.UnRegister<AMLEditionTransformer>();

        public bool IsError(string message) => message?.StartsWith(ErrorMark, StringComparison.Ordinal) == true;

        /// <summary>
        /// The document in the edition, or the document itself when it cannot be raised (it has the
        /// edition already, or the edition is none in particular).
        /// </summary>
        public CAEXDocument TransformToEdition(IAMLLibraryService libraryService, CAEXDocument document, AMLEditionEnum edition, Action<IAMLEditionTransform, string> protocol)
        {
            var editionString = edition.AMLEditionString();
            if (document == null || string.IsNullOrEmpty(editionString)) return document;
            var version = editionString.Substring("AMLEd".Length) + (edition == AMLEditionEnum.Edition2 ? ".10" : ".0");
            if (new AMLFile(document.CAEXFile.Node).AutomationMLVersion == version) return document;
            var raised = document.Schema == CAEXDocument.CAEXSchema.CAEX3_0
                ? CAEXDocument.LoadFromString(document.SaveToString(false))
                : (ServiceLocator.GetService<ISchemaTransform>() ?? new CAEXSchemaTransformer()).TransformTo(document, CAEXDocument.CAEXSchema.CAEX3_0);
            raised.FilePath = document.FilePath;
            protocol?.Invoke(this, $"CAEX {raised.SchemaVersionString} document of AutomationML {version}");
            var file = raised.CAEXFile.Node;
            file.Elements(file.Name.Namespace + "SuperiorStandardVersion").Where(e => e.Value.StartsWith("AutomationML")).Remove();
            Schema.AMLSchemaManager.AddChild(file, new XElement(file.Name.Namespace + "SuperiorStandardVersion", "AutomationML " + version));
            foreach (var reference in raised.CAEXFile.ExternalReference.Where(r => !r.IsVersionReference).ToList())
            {
                var model = new AMLFileMetaModel(reference.Path);
                if (!model.IsConsistent || model.Edition == editionString) continue;
                model.Edition = editionString;
                var name = model.FileNameFromParts + Path.GetExtension(reference.Path);
                var path = reference.Path.Substring(0, reference.Path.Length - Path.GetFileName(reference.Path).Length) + name;
                // Waited for on the pool, so that the service's awaits need not resume on the caller's (the window's) thread.
                using var stream = libraryService == null ? null : Task.Run(() => libraryService.GetStreamAsync(path)).GetAwaiter().GetResult();
                if (stream == null)
                {
                    protocol?.Invoke(this, $"{ErrorMark}the library server holds no '{name}' for the external reference '{reference.Alias}'.");
                    continue;
                }
                reference.Path = path;
                protocol?.Invoke(this, $"External reference '{reference.Alias}' names '{name}'.");
            }
            return raised;
        }
    }
}
