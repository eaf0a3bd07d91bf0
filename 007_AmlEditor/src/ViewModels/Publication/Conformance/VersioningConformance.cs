/*
 * Runs the versioning category through VersioningValidation, adding its issues to the review
 * protocol, then a Verified summary when none carried the invalid flag. IsValid is set to true
 * before the check because AddIssues never raises it again, and CheckCompleted signals listeners
 * once the protocol is final.
 */
using Aml.Engine.AmlObjects;
using Aml.Editor.ViewModels.Publication.Conformance.Validation;

namespace Aml.Editor.ViewModels.Publication.Conformance
{
    public class VersioningConformance : ConformanceViewModel
    {
        public VersioningConformance(string name) : base(name) { }

        public VersioningConformance() : this("Versioning of Classes and Libraries"){ }
        
        public override void CheckConformance(IAMLFile file, DocumentTypeViewModel documentType)
        {
            IsValid = true;

            Validate(file, new VersioningValidation(documentType), "Versioning of Classes and Libraries");


            // Add a successful review issue only if no invalid issues have been detected
            if (IsValid)
                ReviewProtokoll.AddIssue(new ReviewIssue
                {
                    Category = "Versioning of Classes and Libraries", 
                    Description = "All versioning requirements for libraries and classes are fulfilled!", 
                    ReviewResult = ReviewResultEnum.Verified,
                });

            RaiseCheckCompleted();
        }
    }
}
