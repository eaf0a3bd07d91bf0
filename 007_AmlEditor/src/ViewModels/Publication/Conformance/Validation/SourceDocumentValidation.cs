/*
 * Checks, and partly repairs, the document's self identification. A missing producer or domain is
 * reported and ends the check. Otherwise, unused meta information is removed, missing source
 * information is reported as a repairable error, and missing extension identification is added
 * without an issue. When IsValid holds at the end, the editor's own meta information is stripped
 * from the CAEX file.
 */
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.Publication.Conformance.Repair;
using Aml.Engine.AmlObjects.Extensions;
using Aml.Engine.CAEX;
using Aml.Engine.AmlObjects;

namespace Aml.Editor.ViewModels.Publication.Conformance.Validation
{
    /// <summary>
    /// Checks the source document.
    /// </summary>
    class SourceDocumentValidation : ConformanceCheck
    {
        public SourceDocumentValidation(DocumentTypeViewModel documentType) : base(documentType)
        {
        }

        internal override void Validate(IAMLFile document)
        {
            Errors = [];
            if (document is not CAEXDocument caexFile)

                return;
            var aFile = caexFile.CAEXFile.AMLFile();
            if (string.IsNullOrEmpty(DocumentType.DocumentIdentification.Producer) ||
                string.IsNullOrEmpty(DocumentType.DocumentIdentification.Domain))
            {
                Errors.Add(new SourceDocumentInformationIssue(caexFile, DocumentType)
                {
                    Category = "Document Self Identification",
                    Description = "No Domain and/or Producer identified",
                    HasRepairMethod = false,
                    ReviewResult = ReviewResultEnum.Error
                });
                // Returning here leaves the document unchanged, because none of the later clean-up
                // or additions run.
                return;
            }
            // Unused meta information is removed before HasSourceInformation is called, so that
            // test sees the cleaned identification.
            DocumentType.DocumentIdentification?.DeleteUnusedMetaInformation();
            if (!DocumentType.DocumentIdentification.HasSourceInformation())
            {
                Errors.Add(new SourceDocumentInformationIssue(caexFile, DocumentType)
                {
                    Category = "Document Self Identification",
                    Description = "No SourceDocumentInformation identified",
                    HasRepairMethod = true,
                    ReviewResult = ReviewResultEnum.Error
                });
            }
            // This step changes the document instead of reporting, so a missing extension
            // identification never appears as an issue.
            if (!DocumentType.DocumentIdentification.HasExtensionInformation())
            {
                // just add the information, as it shall be able to exchange the information with the repository server.
                DocumentType.DocumentIdentification.AddExtensionIdentification();
            }

            // Editor-specific meta information is deleted only when IsValid holds after the checks
            // above.
            if (IsValid)
            {
                MetaDataInformationViewModel.DeleteAmlEditorMetaInformation(caexFile.CAEXFile);
            }
        }
    }
}
