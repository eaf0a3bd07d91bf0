/*
 * Compares each library in a document with its published versions through
 * PublishedLibraryViewModel and reports versioning errors. Libraries that are not listed are
 * skipped. A listed library is flagged when it reuses a published version and the signature record
 * marks it as not verified, or when its version is older than the most recent published one. It is
 * also flagged when a reference to the old version is missing, or when the old version has no
 * Revision pointing to the new one. Only when an old library version exists are its family classes
 * checked for Revision links in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Services.Model;
using Aml.Editor.ViewModels.LibraryServer.AMLLibraryServerConfiguration;
using Aml.Editor.ViewModels.Publication.Conformance.Repair;

namespace Aml.Editor.ViewModels.Publication.Conformance.Validation
{
    class VersionReferenceValidation : ConformanceCheck
    {
        internal override void Validate(IAMLFile document)
        {
            // Rebuilt on each run; a document that is not a CAEX document gives no issues.
            this.Errors = new List<ReviewIssue>();
            if (!(document is CAEXDocument caexDocument))
                return;
            // Used only for its Version alias name, which serves as the second way to match a
            // Revision's NewVersion reference below.
            var amlFileModel = new AMLFileModel(caexDocument.CAEXFile.FileName, default(AMLFileContentType));
            
            foreach (var library in caexDocument.CAEXFile)
            {
                var pLibVM = new PublishedLibraryViewModel(library);
                // Libraries the published-library model does not list have no published history to
                // compare with.
                if (!pLibVM.IsListed)
                {
                    continue;
                }
                if (pLibVM.IdenticalVersion != null)
                {
                    // An issue arises only when a signature record exists and says the library is
                    // not verified; with no record, the reused version is not reported.
                    var verifiedLibrary = MainViewModel.Instance.LibrarySignature.VerifiedLibrary(caexDocument, library.Name, library.TagName);
                    if (verifiedLibrary != null && !verifiedLibrary.Verified)
                    {
                        this.Errors.Add(new ReviewIssue()
                            {
                                Category = "Versioning of Classes and Libraries",
                                Description = $"Version {library.Version} of '{library.Name}' has been published before.",
                                HasRepairMethod = false,
                                ReviewResult = ReviewResultEnum.Error
                            });
                    }

                }

                // A related published version exists, but this library does not define a newer
                // version than it.
                if (pLibVM.RelatedVersionFound && !pLibVM.IsNewVersionDefined)
                {
                    Errors.Add(new VersionFormatIssue(library)
                    {
                        Category = "Versioning of Classes and Libraries",
                        Description = $"Version {library.Version} of '{library.Name}' is before the most recent published version {pLibVM.PublishedOldVersion.Version}.",
                        HasRepairMethod = true,
                        ReviewResult = ReviewResultEnum.Error
                    });
                }

                if (pLibVM.OldLibraryVersion == null)
                {
                    // if the library has been published before, there has to be a reference to the old version in the new version
                    if (pLibVM.PublishedOldVersion != null)
                    {
                        Errors.Add(new VersionRelationIssue(library, pLibVM.PublishedOldVersion)
                        {
                            Category = "Versioning of Classes and Libraries",
                            Description = $"'{library.Name}' has been published before. A reference to old version {pLibVM.PublishedOldVersion.Version} is missing in '{library.Name}'.",
                            HasRepairMethod = true,
                            ReviewResult = ReviewResultEnum.Error
                        });
                    }
                }
                else
                {
                    // if there is an old version, is there a Revision element with a NewVersion element containing a reference
                    // (MatchAlias, see IEC PAS 63474) to the new version? If not this is an issue which should be corrected for the new version!
                    if (pLibVM.OldLibraryVersion.Revision.FirstOrDefault(r => library.Equals(r.NewVersionObject)) == null)
                    {
                        // Falls back to alias matching when no Revision resolves directly to this
                        // library object; the issue is added only if both matches fail.
                        var versionAlias = amlFileModel.Version.VersionAliasName();
                        if (pLibVM.OldLibraryVersion.Revision.FirstOrDefault(r => r.NewVersion.AliasFromReference(library.CAEXSchema()) == versionAlias) == null)
                        {
                            Errors.Add(new VersionRelationIssue(library, pLibVM.PublishedOldVersion)
                            {
                                Category = "Versioning of Classes and Libraries",
                                Description = $"A reference to new version {library.Version} is missing in the previous version {pLibVM.PublishedOldVersion.Version} of '{library.Name}'.",
                                HasRepairMethod = true,
                                ReviewResult = ReviewResultEnum.Error
                            });
                        }
                    }

                    // Class-level checks need the old library, so they run only in this branch.
                    ValidateClassVersions(library, pLibVM.OldLibraryVersion);
                }
            }
        }

        /// <summary>
        /// Picks the family type that matches the library kind. Any other kind, such as an instance
        /// hierarchy, matches no case and is not checked.
        /// </summary>
        private void ValidateClassVersions(CAEXObject library, CAEXObject oldLibraryVersion)
        {
            switch (library)
            {
                case RoleClassLibType rClib:
                    foreach (var rF in rClib.Descendants<RoleFamilyType>())
                        CheckVersionRelation(rF, oldLibraryVersion);
                    break;
                case InterfaceClassLibType iClib:
                    foreach (var iF in iClib.Descendants<InterfaceFamilyType>())
                        CheckVersionRelation(iF, oldLibraryVersion);
                    break;
                case AttributeTypeLibType aClib:
                    foreach (var aF in aClib.Descendants<AttributeFamilyType>())
                        CheckVersionRelation(aF, oldLibraryVersion);
                    break;
                case SystemUnitClassLibType sClib:
                    foreach (var sF in sClib.Descendants<SystemUnitFamilyType>())
                        CheckVersionRelation(sF, oldLibraryVersion);
                    break;
            }
        }

        private void CheckVersionRelation(CAEXObject item, CAEXObject oldLibraryVersion)
        {
            // The same path is looked up in the old library's document, so a class is paired with
            // its old version only if its path is unchanged.
            var path = item.CAEXPath();

            var oldItem = oldLibraryVersion.CAEXDocument.FindByPath(path);
            // A class not found in the old version is new and needs no relation.
            if (oldItem != null)
            {
                // Versions are compared as plain strings, so any textual difference counts as a
                // new version.
                if (item.Version != oldItem.Version)
                {
                    // CAEXFamily must contain at least one Revision element defining the relation between
                    // old version and new version
                    var newVersionRevision = oldItem.Revision.FirstOrDefault(r => !string.IsNullOrEmpty(r.NewVersion) && r.NewVersion.EndsWith(path));
                    // Both directions must exist: for path "Lib/Pump", the old class needs a
                    // Revision whose NewVersion ends with "Lib/Pump", and the new class needs one
                    // whose OldVersion ends with it.
                    var oldVersionRevision = item.Revision.FirstOrDefault(r => !string.IsNullOrEmpty(r.OldVersion) && r.OldVersion.EndsWith(path));
                    // One issue is reported whichever direction is missing, and it carries both
                    // classes for the repair.
                    if (newVersionRevision == null || oldVersionRevision == null)
                    {
                        Errors.Add(new ClassVersionRelationIssue(item, oldItem)
                        {
                            Category = "Versioning of Classes and Libraries",
                            Description = "New version of " + path + " is not related to previous version.",
                            HasRepairMethod = true,
                            ReviewResult = ReviewResultEnum.Error
                        });
                    }
                }
            }
        }
    }
}
