/*
 * Base for a single validation: Validate fills Errors, and IsValid turns false once any issue
 * carries the invalid flag.
 */
using System.Linq;
using Aml.Engine.AmlObjects;
using System.Collections.Generic;

namespace Aml.Editor.ViewModels.Publication.Conformance.Validation
{
    abstract class ConformanceCheck
    {
        internal List<ReviewIssue> Errors;

        protected ConformanceCheck(DocumentTypeViewModel documentType)
        {
            DocumentType = documentType;
        }

        protected DocumentTypeViewModel DocumentType { get; }

        /// <summary>
        /// Errors is null until Validate runs, so reading IsValid earlier throws.
        /// </summary>
        internal bool IsValid => !Errors.Any(e => e.IsInvalid);

        internal abstract void Validate(IAMLFile document);
    }
}
