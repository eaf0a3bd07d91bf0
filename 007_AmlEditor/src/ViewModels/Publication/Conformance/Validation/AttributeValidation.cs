/*
 * Checks attribute modelling in a CAEX document's libraries. Validate walks the objects enumerated
 * by CAEXFile: attribute type libraries have every AttributeFamilyType checked for data type, unit
 * and ID, while role, interface and system unit class libraries in the CAEX 3.0 schema have every
 * nested AttributeType checked for a type reference. Findings collect in Errors as Hint or Error
 * issues, several carrying a repair issue subclass.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Editor.ViewModels.Publication.Conformance.Repair;
using Aml.Editor.ViewModels.PropertyEditor;

namespace Aml.Editor.ViewModels.Publication.Conformance.Validation
{
    class AttributeValidation : ConformanceCheck
    {
        #region Constructor

        public AttributeValidation(DocumentTypeViewModel documentType)
            : base(documentType)
        {
        }

        #endregion

        #region Internal Methods

        internal override void Validate(IAMLFile document)
        {
            // Errors is replaced on every call, so running the same instance twice does not
            // duplicate issues.
            Errors = new List<ReviewIssue>();

            var caexDocument = document as CAEXDocument;
            // Any other IAMLFile leaves Errors empty, which counts as valid.
            if (caexDocument == null) return;

            foreach (var caexObject in caexDocument.CAEXFile)
            {
                // A continue inside the switch moves to the next object; a break falls through to
                // the type reference loop below.
                switch (caexObject)
                {
                    case SystemUnitClassLibType _:
                        // Class libraries in older schema versions are skipped; only CAEX 3.0 gets
                        // its attributes checked for type references.
                        if (caexObject.CAEXSchema() != CAEXDocument.CAEXSchema.CAEX3_0) continue;
                        break;
                    case RoleClassLibType _:
                        if (caexObject.CAEXSchema() != CAEXDocument.CAEXSchema.CAEX3_0) continue;
                        break;
                    case InterfaceClassLibType _:
                        if (caexObject.CAEXSchema() != CAEXDocument.CAEXSchema.CAEX3_0) continue;
                        break;
                    case AttributeTypeLibType _:
                        // Attribute type libraries get only these family checks, never the
                        // reference check.
                        foreach (var attributeFamilyType in caexObject.Descendants<AttributeFamilyType>())
                        {
                            CheckAttributeType(attributeFamilyType);
                        }
                        continue;
                    // Any other object kind is not examined.
                    default:
                        continue;
                }

                foreach (var attributeType in caexObject.Descendants<AttributeType>())
                {
                    CheckAttributeTypeReference(attributeType);
                }
            }
        }
        private void CheckAttributeType(AttributeFamilyType attribute)
        {
            // Only a flat attribute without a data type gets this hint; one with child attributes
            // may omit it.
            if (string.IsNullOrWhiteSpace(attribute.AttributeDataType) && attribute.Attribute.Count == 0)
            {
                Errors.Add(new ReviewIssue
                {
                    Description = $"Attribute Type '{attribute.Name}' should have an assigned DataType.",
                    ReviewResult = ReviewResultEnum.Hint,
                    HasRepairMethod = false,
                    Category = "Modeling of Libraries, Classes and Types"
                });
            }
            else if(!string.IsNullOrWhiteSpace(attribute.AttributeDataType))
            {
                // Only the out flag is used, to decide whether the data type string is recognised.
                AttributeReader.GetEnumValueFromDescription<AttributeDataTypeEnum>(attribute.AttributeDataType, out var isDataType);
                if (!isDataType)
                {
                    Errors.Add(new ReviewIssue
                    {
                        Description = $"AttributeDataType '{attribute.AttributeDataType}' of '{attribute.Name}' is invalid.",
                        ReviewResult = ReviewResultEnum.Error,
                        HasRepairMethod = false,
                        Category = "Modeling of Libraries, Classes and Types"
                    });
                }
            }

            // These checks run independently, so one attribute can collect several issues: a
            // string attribute with a unit and no ID yields two Error issues.
            if (attribute.Attribute.Count > 0 || attribute.IsStringDataType())
            {
                // The test is against null, not whitespace, so an empty Unit string also triggers
                // this error, unlike the numeric check below.
                if (attribute.Unit != null)
                {
                    var structured = attribute.IsStringDataType() ? "is defined as string" : "is structured";
                    Errors.Add(new AttributeUnitNullIssue(attribute)
                    {
                        Description = $"Attribute Type '{attribute.Name}' {structured} and should not have an assigned Unit.",
                        ReviewResult = ReviewResultEnum.Error,
                        HasRepairMethod = true,
                        Category = "Modeling of Libraries, Classes and Types"
                    });
                }
            }

            // Numeric attributes with a null, empty or whitespace Unit get a repairable hint.
            if (attribute.IsNumericDataType() && string.IsNullOrWhiteSpace(attribute.Unit))
            {
                Errors.Add(new EditUnitNumericsIssue(attribute)
                {
                    Description = $"Attribute Type '{attribute.Name}' is numeric and should have a specified Unit.",
                    ReviewResult = ReviewResultEnum.Hint,
                    HasRepairMethod = true,
                    Category = "Modeling of Libraries, Classes and Types"
                });
            }

            if (string.IsNullOrWhiteSpace(attribute.ID))
            {
                Errors.Add(new MissingIDIssue(attribute)
                {
                    Description = $"Attribute Type '{attribute.Name}' should have a unique ID.",
                    ReviewResult = ReviewResultEnum.Error,
                    HasRepairMethod = true,
                    Category = "Modeling of Libraries, Classes and Types"
                });
            }
        }

        private void CheckAttributeTypeReference(AttributeType attribute)
        {
            // Skipped when any enclosing attribute has a reference; ancestors are tested with
            // IsNullOrEmpty, so a whitespace-only reference there still suppresses the hint.
            if (attribute.Ancestors<AttributeType>().Any(a => !string.IsNullOrEmpty(a.RefAttributeType))) return;

            // Reported as an instance hint with no repair offered.
            if (string.IsNullOrWhiteSpace(attribute.RefAttributeType))
            {
                Errors.Add(new AttributeReviewIssue()
                {
                    Description = $"Attribute '{attribute.GetFullNodePath()}' has no type reference.",
                    ReviewResult = ReviewResultEnum.Hint,
                    HasRepairMethod = false,
                    IsInstance = true,
                    Category = "Modeling of Libraries, Classes and Types"
                });
            }
        }
        #endregion

    }
    
}
