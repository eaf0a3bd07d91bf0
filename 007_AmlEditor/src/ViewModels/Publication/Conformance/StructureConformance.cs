/*
 * Runs the library structuring category: NoReferenceToLocals, NoIncludedPublicLibraries and
 * TreeStructureValidation run in that order, each adding its issues to the protocol. A failing
 * check does not stop later ones, so all findings are listed, and the Verified summary appears
 * only if none was invalid.
 */
using Aml.Engine.AmlObjects;
using Aml.Editor.ViewModels.Publication.Conformance.Validation;

namespace Aml.Editor.ViewModels.Publication.Conformance
{
    public class StructureConformance : ConformanceViewModel
    {
        public StructureConformance(string name) : base(name) { }

        public StructureConformance() : this("Structuring Libraries") { }
        
        public override void CheckConformance(IAMLFile file, DocumentTypeViewModel documentType)
        {
            // Needed because AddIssues only ever clears IsValid.
            IsValid = true;

            Validate(file, new NoReferenceToLocals(documentType), "Structuring Libraries");
            Validate(file, new NoIncludedPublicLibraries(documentType), "Structuring Libraries");
            Validate(file, new TreeStructureValidation(documentType), "Structuring Libraries");

            // Add a successful review issue only if no invalid issues have been detected
            if (IsValid)
                ReviewProtokoll.AddIssue(new ReviewIssue
                {
                    Category = "Structuring Libraries", 
                    Description = "All requirements for structuring libraries for publication are fulfilled!", 
                    ReviewResult = ReviewResultEnum.Verified,
                });

            RaiseCheckCompleted();
        }
    }
}
