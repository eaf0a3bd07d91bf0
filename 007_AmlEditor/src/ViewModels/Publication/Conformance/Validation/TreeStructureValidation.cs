/*
 * Checks the class trees of role, interface, system unit and attribute type libraries for missing
 * descriptions and missing type or base-class references. Validate hands each library's top-level
 * classes to CheckClassTree. CheckClassTree checks each class, descends into internal elements and
 * external interfaces through the two recursive helpers, and then recurses into classes nested
 * under it. Class findings are warnings on an AML file server and errors otherwise, while findings
 * on instances and on nesting are hints.
 */
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Editor.ViewModels.Publication.Conformance.Repair;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Aml.Editor.ViewModels.Publication.Conformance.Validation
{
    /// <summary>
    /// Checks the structure for ordinary errors.
    /// </summary>
    class TreeStructureValidation : ConformanceCheck
    {
        public TreeStructureValidation(DocumentTypeViewModel documentType) : base(documentType)
        {
        }

        /// <summary>
        /// Errors is replaced on each run. Only children with the library kind's element name start
        /// a tree, so instance hierarchies and other kinds are not checked.
        /// </summary>
        internal override void Validate(IAMLFile document)
        {
            Errors = new List<ReviewIssue>();
            if (document is not CAEXDocument caexDocument)

                return;

            foreach (var library in caexDocument.CAEXFile)
            {
                switch (library)
                {
                    case SystemUnitClassLibType _:
                        CheckClassTree(((CAEXWrapper)library).CAEXChildren("SystemUnitClass").OfType<IClassWithBaseClassReference<SystemUnitFamilyType>>(),
                            "SystemUnitClass");
                        continue;
                    case RoleClassLibType _:
                        CheckClassTree(((CAEXWrapper)library).CAEXChildren("RoleClass").OfType<IClassWithBaseClassReference<RoleFamilyType>>(),
                            "RoleClass");
                        continue;
                    case InterfaceClassLibType _:
                        CheckClassTree(((CAEXWrapper)library).CAEXChildren("InterfaceClass").OfType<IClassWithBaseClassReference<InterfaceFamilyType>>(),
                            "InterfaceClass");
                        continue;
                    case AttributeTypeLibType _:
                        CheckClassTree(((CAEXWrapper)library).CAEXChildren("AttributeType").OfType<IClassWithBaseClassReference<AttributeFamilyType>>(),
                            "AttributeType");
                        continue;
                }
            }
        }

        /// <summary>
        /// Walks internal elements depth-first. Each one without role references and without a
        /// system unit class gets a hint, and its nested internal elements and external interfaces
        /// are checked the same way.
        /// </summary>
        private void CheckInternalElementTypeReference(IInternalElementContainer elementContainer)
        {
            // check internal elements without references to types
            foreach (var internalElement in elementContainer.InternalElement)
            {
                // check for internal element without types or roles
                if (!internalElement.RoleReferences.Any() && internalElement.SystemUnitClass == null)
                {
                    Errors.Add(new InternalElementReviewIssue
                    {
                        Description = "InternalElement '" + internalElement.GetFullNodePath() + "' has no type reference.",
                        ReviewResult = ReviewResultEnum.Hint,
                        HasRepairMethod = false,
                        IsInstance = true,
                        Category = "Modeling of Libraries, Classes and Types",
                    });
                }

                CheckInternalElementTypeReference(internalElement);
                CheckExternalInterfaceTypeReference(internalElement);
            }
        }

        /// <summary>
        /// Recurses into interfaces nested in interfaces, so an interface at any depth without a
        /// RefBaseClassPath gets a hint; whitespace counts as missing.
        /// </summary>
        private void CheckExternalInterfaceTypeReference(IObjectWithExternalInterface iInterface)
        {
            // check external interfaces without references to types
            foreach (var iInterfaceExternalInterface in iInterface.ExternalInterface)
            {
                if (string.IsNullOrWhiteSpace(iInterfaceExternalInterface.RefBaseClassPath))
                {
                    // should have a reference to an base class
                    Errors.Add(new ExternalInterfaceReviewIssue
                    {
                        Description = "ExternalInterface: '" + iInterfaceExternalInterface.GetFullNodePath() + "' has no reference to an interface class.",
                        ReviewResult = ReviewResultEnum.Hint,
                        HasRepairMethod = false,
                        IsInstance = true,
                        Category = "Modeling of Libraries, Classes and Types"
                    });
                }

                CheckExternalInterfaceTypeReference(iInterfaceExternalInterface);
            }
        }

        /// <summary>
        /// className is the CAEX element name of the kind and is used both to pick rules and to
        /// find nested classes. Each class is checked before its nested classes are walked, so
        /// issues appear parent first.
        /// </summary>
        private void CheckClassTree<T>(IEnumerable<IClassWithBaseClassReference<T>> classes, string className) where T : CAEXObject
        {
            foreach (var iClass in classes)
            {
                // A missing description is the only repairable finding here, and a whitespace-only
                // description counts as missing.
                if (string.IsNullOrWhiteSpace(iClass.Description))
                {
                    Errors.Add(new MissingDescriptionIssue(iClass as CAEXBasicObject)
                    {
                        Description = "'" + iClass.CAEXPath() + "' has no description.",
                        ReviewResult = AMLLibraryServerConfiguration.IsAMLFileServer ? ReviewResultEnum.Warning : ReviewResultEnum.Error,
                        HasRepairMethod = true,
                        Category = "Modeling of Libraries, Classes and Types"
                    });
                }
                // The base-class reference is required only for role and interface classes, except
                // for the one class of each kind with exactly the name listed. System unit classes
                // and attribute types never get this issue.
                if ((className == "RoleClass" && iClass.Name != "QuaviFenBaseRole") ||
                    (className == "InterfaceClass" && iClass.Name != "QuaviFenBaseInterface"))
                {
                    if (string.IsNullOrWhiteSpace(iClass.RefBaseClassPath))
                    {
                        // it should have a reference to an base class
                        Errors.Add(new ReviewIssue
                        {
                            Description = "'" + iClass.CAEXPath() + "' has no reference to a base class.",
                            ReviewResult = AMLLibraryServerConfiguration.IsAMLFileServer ? ReviewResultEnum.Warning : ReviewResultEnum.Error,
                            HasRepairMethod = false,
                            Category = "Modeling of Libraries, Classes and Types"
                        });
                    }
                }

                // A system unit class needs a role reference or a base class, and its internal
                // elements are checked even when this issue was raised.
                if (iClass is SystemUnitFamilyType suf)
                {
                    // check for internal element without types or roles
                    if (!suf.RoleReferences.Any() && suf.BaseClass == null)
                    {
                        Errors.Add(new ReviewIssue
                        {
                            Description = "'" + iClass.CAEXPath() + "' has no type reference.",
                            ReviewResult = AMLLibraryServerConfiguration.IsAMLFileServer ? ReviewResultEnum.Warning : ReviewResultEnum.Error,
                            HasRepairMethod = false,
                            Category = "Modeling of Libraries, Classes and Types"
                        });
                    }
                    CheckInternalElementTypeReference(suf);
                }

                // Classes that can carry external interfaces have those interfaces checked
                // recursively as well.
                if (iClass is IClassWithExternalInterface cwei)
                {
                    CheckExternalInterfaceTypeReference(cwei);
                }
                // check recursively those without derived class
                // get all wrappers that are derived from this one
                var subClasses = iClass.CAEXChildren(className).OfType<IClassWithBaseClassReference<T>>().ToList();

                foreach (var derivedClass in subClasses)
                {
                    // A nested class that derives from the class it is nested in gets a hint, e.g.
                    // 'Pump' inside 'Device' with 'Device' as its base class. It is still checked
                    // by the recursive call below.
                    if (derivedClass.BaseClass == iClass)
                    {
                        Errors.Add(new ReviewIssue()
                        {
                            Description = $"'{derivedClass.Name}' is derived from its parent '{iClass.Name}'. It is recommended to model classes preferably in libraries as a flat list structure.",
                            ReviewResult = ReviewResultEnum.Hint,
                            Category = "Structuring Libraries"
                        });
                    }
                }

                // The recursion ends at classes that have no nested classes with the same element
                // name.
                CheckClassTree(subClasses, className);
            }
        }
    }
}
