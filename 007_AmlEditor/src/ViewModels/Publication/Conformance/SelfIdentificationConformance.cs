/*
 * Runs the self identification category. SourceDocumentValidation is applied only when Library is
 * the selected document type and the file is a CAEXDocument; otherwise no check runs, IsValid
 * stays true and the Verified summary is added at once. CheckCompleted is raised after the
 * summary.
 */
using Aml.Engine.AmlObjects;
using Aml.Editor.ViewModels.Publication.Conformance.Validation;

namespace Aml.Editor.ViewModels.Publication.Conformance
{
    public class SelfIdentificationConformance : ConformanceViewModel
    {
        public SelfIdentificationConformance(string name) : base(name){ }
        
        public SelfIdentificationConformance() : this("Document Self Identification"){ }

        public override void CheckConformance(IAMLFile file, DocumentTypeViewModel documentType)
        {
            IsValid = true;

            // Document self identification is only required for libraries, not for collections
            if (documentType.SelectedDocumentType == DocumentTypeEnum.Library && file is Aml.Engine.CAEX.CAEXDocument)
            {
                Validate(file, new SourceDocumentValidation(documentType), "Document Self Identification");
            }

            // A LibraryCollection selection, for example, reaches here untouched and is reported
            // as Verified.
            if (IsValid)
                ReviewProtokoll.AddIssue(new ReviewIssue
                {
                    Category = "Document Self Identification", 
                    Description = "All self identification requirements for published documents are fulfilled!", 
                    ReviewResult = ReviewResultEnum.Verified
                });

            RaiseCheckCompleted();
        }
    }
}
