/*
 * Reports library and class versions that are empty or not strict SemVer 2.0. Every top-level
 * library is checked, and an empty library version is an error. Interface, role, system unit and
 * attribute families are checked only after PublishingViewModel.RecommendationsAreReviewd is set,
 * and an empty version on them is only a recommendation. A malformed version is an error at either
 * level. The issues are produced lazily and collected into Errors by Validate.
 */
using System;
using System.Collections.Generic;
using Semver;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using static Aml.Editor.ViewModels.LibraryServer.AMLLibraryServerConfiguration;
using Aml.Editor.ViewModels.Publication.Conformance.Repair;

namespace Aml.Editor.ViewModels.Publication.Conformance.Validation
{
    class VersionFormatValidation : ConformanceCheck
    {
        public VersionFormatValidation(DocumentTypeViewModel documentType) : base(documentType) { }

        internal override void Validate(IAMLFile document)
        {
            // Errors is replaced on every run, so results from an earlier run never remain; a
            // document that is not a CAEX document leaves the list empty.
            this.Errors = new List<ReviewIssue>();
            if (!(document is CAEXDocument caexDocument))
                return;

            Errors.AddRange(GetVersionFormatConventionIssues(caexDocument));
        }

        private IEnumerable<ReviewIssue> GetVersionFormatConventionIssues(CAEXDocument document)
        {
            foreach (var library in document.CAEXFile)
            {
                var issue = GetVersionFormatValidationIssue(library, true);
                if (issue != null)
                    yield return issue;
            }

            // Ends the sequence after the library checks, so class families are checked only once
            // recommendations are reviewed.
            if (!PublishingViewModel.RecommendationsAreReviewd)
                yield break;

            foreach (var iF in document.CAEXFile.Descendants<InterfaceFamilyType>())
            {
                var issue = GetVersionFormatValidationIssue(iF, false);
                if (issue != null)
                    yield return issue;
            }

            foreach (var rF in document.CAEXFile.Descendants<RoleFamilyType>())
            {
                var issue = GetVersionFormatValidationIssue(rF, false);
                if (issue != null)
                    yield return issue;
            }

            foreach (var suF in document.CAEXFile.Descendants<SystemUnitFamilyType>())
            {
                var issue = GetVersionFormatValidationIssue(suF, false);
                if (issue != null)
                    yield return issue;
            }

            foreach (var aF in document.CAEXFile.Descendants<AttributeFamilyType>())
            {
                var issue = GetVersionFormatValidationIssue(aF, false);
                if (issue != null)
                    yield return issue;
            }
        }

        /// <summary>
        /// Returns at most one issue per object. An empty or whitespace version gives a
        /// MissingVersionIssue whose severity follows asError; otherwise an invalid version always
        /// gives an error, and a valid one gives null.
        /// </summary>
        private static ReviewIssue GetVersionFormatValidationIssue(CAEXBasicObject classType, bool asError)
        {
            var version = classType.Version;

            if (string.IsNullOrWhiteSpace(version))
            {
                return new MissingVersionIssue(classType)
                {
                    Category = "Versioning of Classes and Libraries",
                    Description = $"The version for {classType.TagName}: '{classType.Name()}' should not be empty and have a version number conformant to the SemVer 2.0 spec (see https://semver.org).",
                    HasRepairMethod = true,
                    ReviewResult = asError
                        ? ReviewResultEnum.Error
                        : ReviewResultEnum.Recommendation
                };
            }
            if (!IsVersionValid(version))
            {
                return new VersionFormatIssue(classType)
                {
                    Category = "Versioning of Classes and Libraries",
                    Description = $"The version, assigned to {classType.TagName}: '{classType.Name()}' is not conformant to the SemVer 2.0 spec (see https://semver.org).",
                    HasRepairMethod = true,
                    ReviewResult = ReviewResultEnum.Error
                };
            }

            return null;
        }


        /// <summary>
        /// Strict parsing needs the full major.minor.patch form, so "1.2" fails while "1.2.0"
        /// passes; "0.0.0" parses but is still rejected, whereas "0.1.0" is accepted.
        /// </summary>
        internal static bool IsVersionValid(string version)
        {
            if (!SemVersion.TryParse(version, SemVersionStyles.Strict, out SemVersion semVersion))
                return false;
            if (semVersion.Major == 0 && semVersion.Minor == 0 && semVersion.Patch == 0)
                return false;
            return true;
        }
    }
}
