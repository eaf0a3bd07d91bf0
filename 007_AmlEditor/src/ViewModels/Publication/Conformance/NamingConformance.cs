/*
 * Runs the naming category through a single NameValidation, adding its issues to the review
 * protocol and, if none carries the invalid flag, a Verified summary. IsValid is reset to true
 * first because AddIssues can only lower it, and CheckCompleted fires once the protocol is
 * complete.
 */
using Aml.Engine.AmlObjects;
using Aml.Editor.ViewModels.Publication.Conformance.Validation;

namespace Aml.Editor.ViewModels.Publication.Conformance
{
    public class NamingConformance : ConformanceViewModel
    {
        public NamingConformance(string name) : base(name) { }

        public NamingConformance() : this("Naming of Libraries and Classes"){ }
        
        public override void CheckConformance(IAMLFile file, DocumentTypeViewModel documentType)
        {
            IsValid = true;

            Validate(file, new NameValidation(documentType), "Naming of Libraries and Classes");

            // Add a successful review issue only if no invalid issues have been detected
            if (IsValid)
                ReviewProtokoll.AddIssue(new ReviewIssue
                {
                    Category = "Naming of Libraries and Classes", 
                    Description = "All necessary naming recommendations for libraries, classes and attribute types for publication are conformant!", 
                    ReviewResult = ReviewResultEnum.Verified,
                });

            RaiseCheckCompleted();
        }
    }
}
