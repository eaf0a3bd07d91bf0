/*
 * Runs the modelling category: DescriptionValidation and then AttributeValidation add their issues
 * to the protocol, and a Verified summary is added only when neither produced an invalid issue.
 * IsValid is reset first because AddIssues only lowers it, and CheckCompleted is raised last,
 * after the protocol holds every issue.
 */
using Aml.Engine.AmlObjects;
using Aml.Editor.ViewModels.Publication.Conformance.Validation;

namespace Aml.Editor.ViewModels.Publication.Conformance
{
    public class ModelConformance : ConformanceViewModel
    {
        public ModelConformance(string name) : base(name) { }

        public ModelConformance() : this("Modeling of Libraries, Classes and Types"){ }
        
        public override void CheckConformance(IAMLFile file, DocumentTypeViewModel documentType)
        {
            IsValid = true;

            Validate(file, new DescriptionValidation(documentType), "Modeling of Libraries, Classes and Types");
            // Runs even when the description check failed, so both sets of issues are listed.
            Validate(file, new AttributeValidation(documentType), "Modeling of Libraries, Classes and Types");


            // Add a successful review issue only if no invalid issues have been detected
            if (IsValid)
                ReviewProtokoll.AddIssue(new ReviewIssue
                {
                   Category = "Modeling of Libraries, Classes and Types", 
                   Description = "All necessary modelling recommendations for libraries, classes and attribute types for publication have been implemented!", 
                   ReviewResult = ReviewResultEnum.Verified,
                });

            RaiseCheckCompleted();
        }
    }
}
