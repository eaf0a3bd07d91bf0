/*
 * Reports libraries in the document that are already published and must be referenced externally
 * instead. Two independent checks run on each top-level library. A public library is an error only
 * when the selected document type is Example, while an already published library version is an
 * error for every document type. One library can therefore yield two issues.
 */
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;

namespace Aml.Editor.ViewModels.Publication.Conformance.Validation
{
    /// <summary>
    /// Checks the document for already published or known libraries. This is not allowed.
    /// </summary>
    class NoIncludedPublicLibraries : ConformanceCheck
    {
        /// <summary>
        /// Create a new check that valides the AML document for will the no public library defined checking.
        /// </summary>
        public NoIncludedPublicLibraries(DocumentTypeViewModel documentType) : base(documentType)
        {
        }

        /// <summary>
        /// Errors is replaced on each run, and a non-CAEX document leaves it empty.
        /// </summary>
        internal override void Validate(IAMLFile document)
        {
            Errors = [];
            if (document is not CAEXDocument caexDocument)

                return;

            foreach (var library in caexDocument.CAEXFile)
            {
                if (AMLLibraryServerConfiguration.ReadOnlyServer.IsPublicLibrary(library) && DocumentType.SelectedDocumentType == DocumentTypeEnum.Example)
                {
                    Errors.Add(new ReviewIssue
                    {
                        Description = "Library " + library.Name + " is a published library. It must be integrated via an external reference. Use the outsource method.",
                        ReviewResult = ReviewResultEnum.Error,
                        Category = "Structuring Libraries"
                    });
                }

                // The second check ignores the selected document type and applies to every
                // library.
                if (AMLLibraryServerConfiguration.IsPublicLibraryVersion(library, out _, true))
                {
                    Errors.Add(new ReviewIssue
                    {
                        Description = $"Version {library.Version} of library {library.Name} is already published. It must be integrated via an external reference. Use the outsource method.",
                        ReviewResult = ReviewResultEnum.Error,
                        Category = "Structuring Libraries"
                    });
                }
            }
        }
    }
}
