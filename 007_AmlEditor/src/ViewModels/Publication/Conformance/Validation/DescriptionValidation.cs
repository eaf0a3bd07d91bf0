/*
 * Reports objects enumerated by CAEXFile that lack a description, as repairable issues. Nothing is
 * checked for non-CAEX files or when the library server configuration is not a file server; then
 * Errors stays empty and the check counts as valid.
 */
using System.Collections.Generic;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Editor.ViewModels.Publication.Conformance.Repair;
using Aml.Editor.ViewModels.LibraryServer;

namespace Aml.Editor.ViewModels.Publication.Conformance.Validation
{
    class DescriptionValidation : ConformanceCheck
    {
        #region Constructor

        public DescriptionValidation(DocumentTypeViewModel documentType)
            : base(documentType)
        {
        }

        #endregion

        #region Internal Methods

        internal override void Validate(IAMLFile document)
        {
            // A fresh list per call keeps repeated runs from accumulating issues.
            Errors = new List<ReviewIssue>();

            var caexDocument = document as CAEXDocument;
            if (caexDocument == null) return;

            // Validate if the description is set, only valid for library with an AML File Server connection instead of filesystem
            if (AMLLibraryServerConfiguration.IsAMLFileServer)
            {
                // Each enumerated object yields at most one issue, named by its Name.
                foreach (var caexObject in caexDocument.CAEXFile)
                {
                    // Whitespace-only descriptions count as missing.
                    if (string.IsNullOrWhiteSpace(caexObject.Description))
                    {
                        Errors.Add(new MissingDescriptionIssue(caexObject)
                        {
                            Description =
                                $"{caexObject.Name} has no description.",
                            ReviewResult = AMLLibraryServerConfiguration.IsAMLFileServer
                                ? ReviewResultEnum.Error
                                : ReviewResultEnum.Hint,
                            HasRepairMethod = true,
                            Category = "Modeling of Libraries, Classes and Types"
                        });
                    }
                }
            }


        }

        #endregion

    }
}
