/*
 * Checks the versioning conformance of a CAEX document for publication. Each library, and on the
 * AML file server each role, system unit, interface and attribute class, needs a strict SemVer
 * version other than 0.0.0 that is higher than its linked predecessor. Classes without such an
 * issue are then checked against their backward revisions. Library-level problems found that way
 * are collected per library, at most one of each kind: a missing library backward reference, or a
 * class major bump without a library major bump. They are appended after the direct issues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aml.Editor.ViewModels.Publication.Conformance.Repair;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Resources.Files;

namespace Aml.Editor.ViewModels.Publication.Conformance.Validation;

internal class VersioningValidation : ConformanceCheck
{
    public VersioningValidation(DocumentTypeViewModel documentType) : base(documentType)
    {
    }

    internal override void Validate(Engine.AmlObjects.IAMLFile document)
    {
        // Errors is reset on each run, so a non-CAEX document ends with an empty list.
        Errors = [];
        if (document is not CAEXDocument doc)
        {
            return;
        }

        // GetVersioningIssues is lazy and fills _libraryIssues while it is enumerated; AddRange
        // drains it first, so the next line sees the complete per-library lists.
        Errors.AddRange(GetVersioningIssues(doc));

        // Add the previously found library reference issues
        Errors.AddRange(_libraryIssues.Values.SelectMany(v => v));
    }

    /// <summary>
    /// Maps each library to the library-level issues found for it; it is reset at the start of
    /// every enumeration of GetVersioningIssues.
    /// </summary>
    private Dictionary<CAEXObject, List<ReviewIssue>> _libraryIssues;
    private IEnumerable<ReviewIssue> GetVersioningIssues(CAEXDocument document)
    {
        _libraryIssues = [];
        foreach (CAEXObject library in document.CAEXFile)
        {
            // The entry must exist before any class of this library is checked, because
            // GetLibraryVersionReferenceIssue indexes it directly.
            _libraryIssues[library] = [];
            // Libraries are checked with error severity.
            var issue = GetVersioningValidationIssue(library, true);
            if (issue is not null)
            {
                yield return issue;
            }

            switch (library)
            {
                case RoleClassLibType roleLib:
                    foreach (var roleClass in roleLib.Descendants<RoleFamilyType>())
                    {
                        // Role classes report version problems as warnings. The other class kinds
                        // pass IsAMLFileServer, which is true whenever classes are checked at all,
                        // so their problems are errors.
                        var versionIssue = GetVersioningValidationIssue(roleClass, false);
                        if (versionIssue is not null)
                        {
                            yield return versionIssue;
                            // A class with its own version issue skips the reference check, so it
                            // cannot add library issues.
                            continue;
                        }

                        GetVersionReferenceValidation(roleClass, true);
                    }
                    break;
                case SystemUnitClassLibType systemUnitLib:
                    foreach (var systemUnitClass in systemUnitLib.Descendants<SystemUnitFamilyType>())
                    {
                        var versionIssue = GetVersioningValidationIssue(systemUnitClass, AMLLibraryServerConfiguration.IsAMLFileServer);
                        if (versionIssue is not null)
                        {
                            yield return versionIssue;
                            continue;
                        }

                        GetVersionReferenceValidation(systemUnitClass, true);
                    }
                    break;
                case InterfaceClassLibType interfaceLib:
                    foreach (var interfaceClass in interfaceLib.Descendants<InterfaceFamilyType>())
                    {
                        var versionIssue = GetVersioningValidationIssue(interfaceClass, AMLLibraryServerConfiguration.IsAMLFileServer);
                        if (versionIssue is not null)
                        {
                            yield return versionIssue;
                            continue;
                        }

                        GetVersionReferenceValidation(interfaceClass, true);
                    }
                    break;
                case AttributeTypeLibType attributeLib:
                    foreach (var attributeClass in attributeLib.Descendants<AttributeFamilyType>())
                    {
                        var versionIssue = GetVersioningValidationIssue(attributeClass, AMLLibraryServerConfiguration.IsAMLFileServer);
                        if (versionIssue is not null)
                        {
                            yield return versionIssue;
                            continue;
                        }

                        GetVersionReferenceValidation(attributeClass, true);
                    }
                    break;
            }
        }
    }

    //check library level references
    private void GetVersionReferenceValidation(CAEXBasicObject classType, bool asError)
    {
        // Each backward revision is checked separately; the library-level issues it can raise are
        // deduplicated per library inside the callee.
        foreach (var revision in classType.OldRevisions())
        {
            // don't treat references to a previous library version object as an error
            if (classType is ICAEXLibrary)
            {
                continue;
            }

            GetLibraryVersionReferenceIssue(classType, revision, asError);
        }
    }

    void GetLibraryVersionReferenceIssue(CAEXBasicObject classType, RevisionType oldRevision, bool asError)
    {
        var library = classType.Library();
        var oldClass = oldRevision.OldVersionObject;
        // Revisions without a resolvable old object are ignored, because nothing can be compared.
        if (oldClass == null)
        {
            return;
        }

        // check the library level
        var missing = !_libraryIssues[library].Any(i => i is MissingVersionReferenceIssue);
        // Finds the library's own backward revision that targets the library containing the old
        // class; null means the library has no matching backward link.
        var oldlibrary = library.OldRevisions().FirstOrDefault(r => r.OldVersionObject == oldClass.Library())?.OldVersionObject;
        // Only the first such case per library is recorded, together with the revision that
        // triggered it.
        if (missing && oldlibrary is null)
        {
            _libraryIssues[library].Add(new MissingVersionReferenceIssue(library, oldRevision)
            {
                Category = "Versioning of Classes and Libraries",
                Description = $"The library {library.Name} lacks a backward version reference, although there are classes with backward version references.",
                HasRepairMethod = false,
                ReviewResult = asError ? ReviewResultEnum.Error : ReviewResultEnum.Warning
            });
        }

        // major version change
        if (!_libraryIssues[library].Any(i => i is MissingMajorVersionIssue) 
            && oldlibrary != null
            && classType.SemanticVersion() is {} version 
            && oldClass.SemanticVersion("1.0.0") is {} oldVersion 
            && oldlibrary.SemanticVersion("1.0.0") is { } libOldVersion
            && version.Version.Major > oldVersion.Version.Major 
            && library.SemanticVersion(null) is { } libVersion
            && libOldVersion is { } 
            && libVersion.Version.Major <= libOldVersion.Version.Major)
        {
            // This is reached when the class major version rises while the library major version
            // does not. For example, class 2.0.0 over old 1.4.0 inside library 1.5.0 over old
            // 1.3.0 raises the issue. A missing old class or old library version counts as 1.0.0,
            // and a null library version skips the check.
            _libraryIssues[library].Add(new MissingMajorVersionIssue(classType)
            {
                Category = "Versioning of Classes and Libraries",
                Description = $"The library {library.Name} does not have a new major version number but contains at least one new major version of a class.",
                HasRepairMethod = false,
                ReviewResult = asError ? ReviewResultEnum.Error : ReviewResultEnum.Warning
            });
        }
    }

    
    /// <summary>
    /// Returns at most one issue, for the first rule broken in this order: empty version, invalid
    /// SemVer format, version not above the linked predecessor. Only the empty case uses asError;
    /// the other two are always errors.
    /// </summary>
    private ReviewIssue GetVersioningValidationIssue(CAEXBasicObject classType, bool asError)
    {
        // classes are only checked in case of the file service
        if (!AMLLibraryServerConfiguration.IsAMLFileServer && classType is not ICAEXLibrary)
        {
            return null;
        }

        var version = classType.Version;
        if (string.IsNullOrWhiteSpace(version))
        {
            return new MissingVersionIssue(classType)
            {
                Category = "Versioning of Classes and Libraries",
                Description = $"The version for {classType.TagName}: '{classType.Name()}' should not be empty and have a version number conformant to the SemVer 2.0 spec (see https://semver.org).",
                HasRepairMethod = true,
                ReviewResult = asError ? ReviewResultEnum.Error : ReviewResultEnum.Warning
            };
        }

        if (!IsVersionValid(version))
        {
            return new VersionFormatIssue(classType, null)
            {
                Category = "Versioning of Classes and Libraries",
                Description = $"The version, assigned to {classType.TagName}: '{classType.Name()}' is not conformant to the SemVer 2.0 spec (see https://semver.org).",
                HasRepairMethod = true,
                ReviewResult = ReviewResultEnum.Error
            };
        }

        if (!IsVersionIncreased(classType as CAEXObject, out var previous))
        {
            // previous is passed on so the issue carries the version that must be exceeded.
            return new VersionFormatIssue(classType, previous)
            {
                Category = "Versioning of Classes and Libraries",
                Description = $"The version, assigned to {classType.TagName}: '{classType.Name()}' should be higher than the related previous version {previous}.",
                HasRepairMethod = true,
                ReviewResult = ReviewResultEnum.Error
            };
        }

        return null;
    }

    internal static bool IsVersionValid(string version)
    {
        // Parsing must succeed first. Then 0.0.0 is refused, while 0.0.1 or 1.0.0 passes, since
        // only all three parts being zero fails; Build is the third number here.
        if (!SemanticVersion.TryParseStrict(version, out var semanticVersion))
        {
            return false;
        }

        // Version 0.0.0 is not permitted for publication
        if (semanticVersion.Version.Major is 0 && semanticVersion.Version.Minor is 0 && semanticVersion.Version.Build is 0)
        {
            return false;
        }
        return true;
    }

    internal static bool IsVersionIncreased(CAEXObject classType, out SemanticVersion previous)
    {
        previous = null;
        if (!classType.HasOldVersion())
        {
            return true;
        }

        // Only the first backward revision whose reference alias matches an ExternalReference
        // alias of this document is used.
        var libRef = classType.OldRevisions().FirstOrDefault(r => classType.CAEXDocument.CAEXFile.ExternalReference.Any(e => e.Alias == CAEXPathBuilder.AliasFromReference(r.OldVersion)));
        if (libRef == null)
        {
            // In case the old version is not linked in the document, there is no check possible
            return true;
        }

        var previousVersion = libRef.OldVersionObject?.SemanticVersion();
        var currentVersion = classType.SemanticVersion();
        // When both versions are present, strictly greater is required, so 1.2.0 over 1.2.0 fails.
        if (previousVersion is not null && currentVersion is not null)
        {
            previous = previousVersion;
            return currentVersion > previousVersion;
        }

        // Without a previous version, the check passes only if the current version parses; a
        // missing current version fails.
        return currentVersion is not null;
    }
}
