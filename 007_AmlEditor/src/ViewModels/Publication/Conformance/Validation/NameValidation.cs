/*
 * Checks the naming of libraries and of the classes inside them, and collects review issues.
 * Validate walks the top-level libraries, skipping instance hierarchies and any library the file
 * server reports as public. For each library, GetLibraryNamingIssue tries the extension rules of
 * GetExtensionNamingIssue first. It falls back to the Prefix_Domain_Type rules of
 * GetLibraryNameIssue only when the library is not an accepted extension. Class names are then
 * checked according to the library kind, and each issue keeps its object so a repair can rename
 * it.
 */
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Editor.ViewModels.Publication.Conformance.Repair;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aml.Editor.ViewModels.Publication.Conformance.Validation
{
    /// <summary>
    /// Checks the naming of the document like libraries, objects in the documents.
    /// </summary>
    class NameValidation : ConformanceCheck
    {
        /// <summary>
        /// Create a new Name Validation.
        /// </summary>
        public NameValidation(DocumentTypeViewModel documentType) : base(documentType)
        {
        }

        /// <summary>
        /// Extracts the domain name from a given library name.
        /// The library name is split at underscores, and the last part of the name is returned, which is typically the domain name.
        /// For example, if the library name is "AML_Automation_Example", the method will return "Example".
        /// </summary>
        /// <param name="libName">The name of the library to extract the domain name from.</param>
        /// <returns>The domain name extracted from the library name.</returns>
        private static string DomainNameFromLibName(string libName)
        {
            // Split keeps empty parts, so 'Lib_' yields an empty result, and a name without '_' is
            // returned whole.
            var tmp = libName.Split('_');
            var domainName = tmp[^1];
            return domainName;
        }

        /// <summary>
        /// Checks if the input string contains valid characters for naming.
        /// The input has to start with a letter; valid characters are letters, digits, “.” and “-”.
        /// </summary>
        internal static bool HasNameValidCharacters(string input)
        {
            // Empty input is rejected before input[0] is read. Digits, '.' and '-' are allowed
            // only after the first character, so '3D-Model' is false while 'Model-3D' is true.
            if (string.IsNullOrEmpty(input) || !char.IsLetter(input[0]))
            {
                return false;
            }
            // Letters are limited to ASCII a–z and A–Z, and '_' or spaces fail, so
            // GetLibraryNameIssue applies this test to each part between underscores.
            return input.All(c => c is >= 'a' and <= 'z' or >= 'A' and <= 'Z' or '.' or '-' || char.IsDigit(c));
        }

        /// <summary>
        /// Returns a message when the library is an extension with a non-conforming name, otherwise
        /// null. isValidExtension becomes true only when the name is accepted as an extension,
        /// which makes GetLibraryNamingIssue skip the ordinary rules. extensionDefinition returns
        /// the expected suffix, or empty when no extension applies, and is handed to the repair
        /// issue.
        /// </summary>
        internal string GetExtensionNamingIssue(CAEXObject library, out string extensionDefinition, out bool isValidExtension)
        {
            isValidExtension = false;
            extensionDefinition = "";
            var extRef = DocumentType.DocumentIdentification.ExtensionReference;
            // Without an extension reference in the document identification, the defaults above
            // stand and the ordinary rules apply.
            if (extRef != null)
            {
                // check the old version first if it exists
                var extension = (library.Extensions().FirstOrDefault(r => r.OldVersion.StartsWith(extRef.Alias)));
                // Only the first extension from Extensions() whose old version starts with the
                // reference alias is used, and its description is the expected suffix.
                if (extension != null)
                {
                    extensionDefinition = extension.Description;
                    extensionDefinition.Replace("Extension", "");
                    var libNameTmp = library.Name.Split('_');
                    var domainName = libNameTmp[^1];

                    // There are three outcomes. A last part longer than the suffix but ending with
                    // it, e.g. 'RoleClassLibRobotics' for 'Robotics', is accepted at once without
                    // the old-version check. A last part not ending with it, e.g. 'RoleClassLib',
                    // returns the error. A last part equal to the suffix goes on to the
                    // old-version check.
                    if (domainName != extensionDefinition)
                    {
                        if (!domainName.EndsWith(extensionDefinition))
                        {
                            return $"The library '{library.Name}' is an extension and its name should end with '{extensionDefinition}'.";
                        }
                        isValidExtension = true;
                        return null;
                    }

                    // check the old version name if it is part of the library name
                    CAEXObject oldVersion = extension.OldVersionObject;
                    // Without an old-version object, isValidExtension stays false and the method
                    // returns null, so the ordinary name rules still run.
                    if (oldVersion != null)
                    {
                        // Replace removes every occurrence of the suffix, and TrimEnd drops the
                        // '_' left behind. For example, 'Prod_Base_RoleClassLib_Robotics' with
                        // 'Robotics' becomes 'Prod_Base_RoleClassLib', which must equal the old
                        // version's name exactly.
                        if (oldVersion.Name != library.Name.Replace(extensionDefinition, "").TrimEnd('_'))
                        {
                            return $"The library '{library.Name}' is an extension and its name should start with '{oldVersion.Name}'.";
                        }
                        isValidExtension = true;
                    }
                }
                // If extension is not set, as an edition may not have a creation and use the extension name as reference
                else if (!string.IsNullOrEmpty(DocumentType.DocumentIdentification.ExtensionDomain))
                {
                    // In this branch a library counts as an extension only when its name literally
                    // ends with 'Extension'; any other library gets null and the ordinary rules.
                    if (!library.Name.EndsWith("Extension"))
                        return null;

                    // The suffix comes from the document's extension domain. The comparison
                    // mirrors the one above but has no old-version check, so a last part equal to
                    // the suffix returns null with isValidExtension false.
                    extensionDefinition = DocumentType.DocumentIdentification.ExtensionDomain;
                    //AML_Examples_ExtendedVersion_ExtendedOriginalExample
                    extensionDefinition.Replace("Extension", "");
                    var libNameTmp = library.Name.Split('_');
                    var domainName = libNameTmp[^1];

                    if (domainName != extensionDefinition)
                    {
                        if (!domainName.EndsWith(extensionDefinition))
                        {
                            return $"The library {library.Name} is probably an extension with a non-compliant name, a name extension with the ending {extensionDefinition} is expected. Version references are also missing.";
                        }
                        isValidExtension = true;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first broken rule of the Prefix_Domain_Type pattern as text, or null when
        /// the name conforms.
        /// </summary>
        internal string GetLibraryNameIssue(CAEXObject library)
        {
            var name = library.Name;
            if (string.IsNullOrWhiteSpace(name))
            {
                return "A library name cannot be empty or whitespace.";
            }
            // Only the first three parts are checked, so 'Prod_Robotics_RoleClassLib_Extra' leaves
            // 'Extra' unchecked. Empty parts from '__' count toward the length and, among the
            // first three, fail the whitespace test.
            var itemsSplit = name.Split('_');
            if (itemsSplit.Length < 3)
            {
                return "The library name '" + name +
                        "' should contain Prefix, Domain and Type components" +
                        " separated with '_'.";
            }
            // When the read-only server names a producer, the prefix must match it exactly. This
            // test runs before the loop, so a wrong prefix is reported ahead of any empty-part or
            // character problem.
            if (!string.IsNullOrEmpty(AMLLibraryServerConfiguration.ReadOnlyServer.Producer) && itemsSplit[0] != AMLLibraryServerConfiguration.ReadOnlyServer.Producer)
            {
                return $"The library '{name}' should start with the prefix '{AMLLibraryServerConfiguration.ReadOnlyServer.Producer}'";
            }

            for (int i = 0; i < 3; ++i)
            {
                var item = itemsSplit[i];
                if (string.IsNullOrWhiteSpace(item))
                {
                    return "A prefix, domain, type component of the library name '" + name + "' cannot be empty or whitespace.";
                }

                // Part-specific checks come first, and the loop stops at the first failure. Index
                // 1 must pass IsValidDomainName and index 2 must equal the library's tag name,
                // e.g. 'Prod_Robotics_RoleClassLib' for a library whose tag name is
                // 'RoleClassLib'.
                if (i == 1)
                {
                    if (!DocumentType.DocumentIdentification.IsValidDomainName(item))
                    {
                        return "The library '" + name + "' should contain the domain name or subdomain.";
                    }
                }
                else if (i == 2)
                {
                    if (item != library.TagName)
                    {
                        return $"Library '{name}' should end with the corresponding type name '{library.TagName}'";
                    }
                }
                // Character and capitalization rules apply to all three parts, including the
                // producer prefix.
                if (!HasNameValidCharacters(item))
                {
                    return "A prefix, domain, type component of the library name '" + name + "' can only contain letters, numbers or '-'.";
                }

                if (!IsPascalCase(item))
                {
                    return "A prefix, domain, type component of the library name '" + name + "' can only start with capital letters.";
                }
            }
            return null;
        }

        /// <summary>
        /// Errors is replaced on every run, so earlier results never carry over; a document that is
        /// not a CAEXDocument leaves the list empty.
        /// </summary>
        internal override void Validate(IAMLFile document)
        {
            Errors = new List<ReviewIssue>();
            if (document is not CAEXDocument caexDocument)

                return;

            Errors.AddRange(GetLibraryNamingConventionIssues(caexDocument));
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the caller enumerates, as AddRange does. Each
        /// T found by Descendants can yield two hints: one for containing its kind's word and one
        /// for not starting lower case.
        /// </summary>
        internal static IEnumerable<ReviewIssue> CheckCamelCaseForNames<T>(CAEXObject caexObject) where T : CAEXObject
        {
            var classTypes = caexObject.Descendants<T>();
            foreach (var classType in classTypes)
            {
                var typeIncludedIssue = CheckTypeNameIncluded(classType);
                if (typeIncludedIssue != null)
                {
                    yield return typeIncludedIssue;
                }

                if (!IsCamelCase(classType.Name))
                {
                    yield return new RepairNameIssue(classType)
                    {
                        Category = "Naming of Libraries and Classes",
                        Description = $"The '{classType.TagName} {classType.Name}' should start with a lower case letter.",
                        HasRepairMethod = true,
                        ReviewResult = ReviewResultEnum.Hint
                    };
                    continue;
                }
            }
        }

        /// <summary>
        /// Same walk as CheckCamelCaseForNames, but a name not starting upper case is reported as
        /// an Error instead of a Hint.
        /// </summary>
        private static IEnumerable<ReviewIssue> CheckPascalCaseForNames<T>(CAEXObject caexObject) where T : CAEXObject
        {
            var classTypes = caexObject.Descendants<T>();
            foreach (var classType in classTypes)
            {
                var typeIncludedIssue = CheckTypeNameIncluded(classType);
                if (typeIncludedIssue != null)
                {
                    yield return typeIncludedIssue;
                }

                if (!IsPascalCase(classType.Name))
                {
                    yield return new RepairNameIssue(classType)
                    {
                        Category = "Naming of Libraries and Classes",
                        Description = $"The '{classType.TagName} {classType.Name}' should start with a capital letter.",
                        HasRepairMethod = true,
                        ReviewResult = ReviewResultEnum.Error
                    };
                    continue;
                }
            }
        }

        /// <summary>
        /// Performs a case-insensitive substring test for the kind's word anywhere in the name, so
        /// for a role class both 'PumpRole' and 'roleOfPump' return true. A given name is tested
        /// against the kind of classType instead of its current name, and other kinds always return
        /// false.
        /// </summary>
        internal static bool IsTypeNameIncluded(CAEXObject classType, string name = null)
        {
            name ??= classType.Name;

            switch (classType)
            {
                case AttributeFamilyType _:
                    return name.Contains("Attribute", StringComparison.OrdinalIgnoreCase);
                case RoleFamilyType _:
                    return name.Contains("Role", StringComparison.OrdinalIgnoreCase);
                case SystemUnitFamilyType _:
                    return name.Contains("SystemUnit", StringComparison.OrdinalIgnoreCase);
                case InterfaceFamilyType _:
                    return name.Contains("Interface", StringComparison.OrdinalIgnoreCase);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Wraps a positive IsTypeNameIncluded result into a repairable hint; null means no issue
        /// and is skipped by the callers.
        /// </summary>
        private static ReviewIssue CheckTypeNameIncluded<T>(T classType) where T : CAEXObject
        {
            if (IsTypeNameIncluded(classType))
            {
                return new InvalidClassnameIssue(classType)
                {
                    Category = "Naming of Libraries and Classes",
                    Description = $"The {classType.TagName}: '{classType.Name}' should not have the type in its name.",
                    HasRepairMethod = true,
                    ReviewResult = ReviewResultEnum.Hint
                };
            }

            return null;
        }

        /// <summary>
        /// Returns at most one issue per library, chosen in this order: an extension naming error,
        /// then nothing for an accepted extension, then an empty name, then the Prefix_Domain_Type
        /// rules. Every issue returned is a repairable error.
        /// </summary>
        private ReviewIssue GetLibraryNamingIssue(CAEXObject library)
        {
            var name = library.Name;
            var extensionNamingIssue = GetExtensionNamingIssue(library, out var extensionDefinition, out var isValidExtension);
            if (!string.IsNullOrEmpty(extensionNamingIssue))
            {
                return new LibraryNamingIssue(library, DocumentType.DocumentIdentification, extensionDefinition)
                {
                    Category = "Naming of Libraries and Classes",
                    Description = extensionNamingIssue,
                    HasRepairMethod = true,
                    ReviewResult = ReviewResultEnum.Error
                };
            }
            // Accepted extensions must not reach the ordinary rules, where e.g.
            // 'Prod_Base_RoleClassLibRobotics' would fail because its type part is not the tag
            // name.
            if (isValidExtension)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                return new LibraryNamingIssue(library, DocumentType.DocumentIdentification, extensionDefinition)
                {
                    Category = "Naming of Libraries and Classes",
                    Description = "A library name cannot be empty or whitespace.",
                    HasRepairMethod = true,
                    ReviewResult = ReviewResultEnum.Error
                };
            }

            var issue = GetLibraryNameIssue(library);
            if (issue != null)
            {
                return new LibraryNamingIssue(library, DocumentType.DocumentIdentification, extensionDefinition)
                {
                    Category = "Naming of Libraries and Classes",
                    Description = issue,
                    HasRepairMethod = true,
                    ReviewResult = ReviewResultEnum.Error
                };
            }
            return null;
        }

        /// <summary>
        /// Only the first character and the absence of whitespace are tested, so 'flowRate' and
        /// 'flow_rate' pass while 'FlowRate' and 'flow rate' fail. Whitespace is detected with
        /// Markdig's helper here and with char.IsWhiteSpace in IsPascalCase.
        /// </summary>
        internal static bool IsCamelCase(string input)
        {
            if (string.IsNullOrEmpty(input) || !char.IsLower(input[0]) || input.Any(Markdig.Helpers.CharHelper.IsWhitespace))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 'PumpStation' passes, while 'pumpStation' and 'Pump Station' fail; later characters are
        /// not inspected.
        /// </summary>
        internal static bool IsPascalCase(string input)
        {
            if (string.IsNullOrEmpty(input) || !char.IsUpper(input[0]) || input.Any(char.IsWhiteSpace))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A library's naming issue, if any, is added before its class issues, so the list is
        /// grouped by library in document order.
        /// </summary>
        private List<ReviewIssue> GetLibraryNamingConventionIssues(CAEXDocument document)
        {
            List<ReviewIssue> issues = [];
            foreach (var library in document.CAEXFile)
            {
                if (library is InstanceHierarchyType ihType)
                {
                    continue;
                }

                // When no file server is configured the null-conditional gives null, which is not
                // true, so the library is checked.
                if (AMLLibraryServerConfiguration.AMLFileServer?.IsPublicLibrary(library) == true)
                {
                    continue;
                }

                var libraryNamingIssue = GetLibraryNamingIssue(library);
                if (libraryNamingIssue != null)
                {
                    issues.Add(libraryNamingIssue);
                }

                // Attribute types follow the lower-case rule with hints, and role, interface and
                // system unit classes follow the upper-case rule with errors. Other library kinds
                // get only the library name check.
                switch (library)
                {
                    case RoleClassLibType rcLib:
                        issues.AddRange(CheckPascalCaseForNames<RoleFamilyType>(rcLib));
                        continue;
                    case InterfaceClassLibType icLib:
                        issues.AddRange(CheckPascalCaseForNames<InterfaceFamilyType>(icLib));
                        continue;
                    case AttributeTypeLibType atLib:
                        issues.AddRange(CheckCamelCaseForNames<AttributeFamilyType>(atLib));
                        continue;
                    case SystemUnitClassLibType suLib:
                        issues.AddRange(CheckPascalCaseForNames<SystemUnitFamilyType>(suLib));
                        continue;
                    default:
                        continue;
                }
            }
            return issues;
        }
    }
}
