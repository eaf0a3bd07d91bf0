using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Aml.Editor.Util;
using Aml.Engine.AmlObjects.Extensions;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Services;
using Aml.Engine.Xml.Extensions;
using Aml.Toolkit.ViewModel;

namespace Aml.Editor.ViewModels.CAEXEditors
{
    /// <summary>
    /// Provides restriction methods
    /// </summary>
    public static class Restrictions
    {
        #region Restriction Methods
        #region Frame
        /// <summary>
        /// Restriction method for the <see cref="FrameAttribute"/>.
        /// </summary>
        /// <param name="cAEXObject">the caex object</param>
        /// <returns>True if <see cref="AMLFrame"/> can be added to the <see cref="CAEXObject"/> otherwise False.</returns>
        internal static bool CanAddAMLFrame(CAEXWrapper cAEXObject)
        {
            // With no open document, nothing can be edited.
            if (MainViewModel.Instance.CAEXDocument == null) return false;
            if (cAEXObject is IObjectWithAttributes attributes)
            {
                //1. Only one AMLFrame attribute per object allowed
                if (attributes.FrameAttribute() != null) return false;
                // Attribute-specific exclusions. Frame attributes and list attributes cannot hold
                // a frame of their own.
                if (attributes is AttributeType attributeType)
                {
                    // Do not allow ITF.Attribute elements, only the CAEX ones
                    if (FrameAttributeType.IsFrameAttribute(attributeType)) return false;
                    if (ListAttribute.IsListAttribute(attributeType)) return false;
                }


                // 2. Only one AMLFrame attribute per instance-tree allowed
                if (new CAEXEnumerable<CAEXBasicObject>(cAEXObject.Node.Ancestors()).FirstOrDefault(o => o is not AttributeType) is IObjectWithAttributes parent && parent.FrameAttribute() != null)
                {
                    return false;
                }

            }
            return true;
        }
        #endregion

        #region Mirror
        internal static bool CanAddMirror(ICAEXWrapper source, ICAEXWrapper target)
        {
            // a content element can not have a mirror
            if (target is CAEXBasicObject cAEXBaseObject && cAEXBaseObject.ChangeMode == ChangeMode.Import) return false;

            if (MainViewModel.Instance.CAEXDocument == null)
            {
                return false;
            }

            // When the source is a mirror, the target must not lie inside its master or inside any
            // master further up the mirror chain. Otherwise the mirror would end up below what it
            // reflects.
            if (source is IMirror mirrorSource && mirrorSource.IsMirror && mirrorSource.Master != null)
            {
                if (TargetContainsMaster(mirrorSource.Master, target))
                {
                    return false;
                }
            }
            else if (((CAEXWrapper)source).Descendants(target.GetType()).Any(o => o is IMirror mirror && MasterContainsTarget(mirror.Master, target)))
            {
                return false;
            }

            // A mirror must stay within the class that holds its master. The same rule is repeated
            // below for interfaces and attributes.
            if (source is InternalElementType ie && ie.IsMirror && !ContainingClassesAreEqual(source, target))
            {
                return false;
            }

            if (source is ExternalInterfaceType ei && ei.IsMirror && !ContainingClassesAreEqual(source, target))
            {
                return false;
            }

            if (source is AttributeType at && at.IsMirror && !ContainingClassesAreEqual(source, target))
            {
                return false;
            }

            return true;
        }

        internal static bool TargetContainsMaster(ICAEXWrapper master, ICAEXWrapper target)
        {
            // Walks the master chain. A mirror of a mirror is checked against every master in turn
            // until one contains the target or the chain ends.
            while (true)
            {
                if (target == null || master == null)
                {
                    return false;
                }

                if (master.Equals(target) || target.Node.Ancestors().Contains(master.Node))
                {
                    return true;
                }

                // See if the target is contained in the master, while the master has a master itself
                if (master is IMirror mirroredMaster && mirroredMaster.Master != null)
                {
                    master = mirroredMaster.Master;
                    continue;
                }

                return false;
            }
        }

        internal static bool MasterContainsTarget(ICAEXWrapper master, ICAEXWrapper target)
        {
            if (target == null || master == null)
            {
                return false;
            }

            return master.Equals(target) || target.Node.Ancestors().Contains(master.Node);
        }
        #endregion

        #region Multiple
        /// <summary>
        /// Restriction for multiple
        /// </summary>
        /// <param name="caex">The AMLWrapper that wants to add a new object.</param>
        /// <param name="name">Name of the new object</param>
        /// <param name="command">Execution Command to enable or disable</param>
        /// <returns>returns true if multiple is supported</returns>
        internal static bool CanAddMultiple(CAEXWrapper caex, string name, AMLNodeCommand command)
        {
            if (MainViewModel.Instance.CAEXDocument == null)
            {
                return false;
            }

            if (caex is CAEXBasicObject cAEXBaseObject && cAEXBaseObject.ChangeMode == ChangeMode.Import) return false;

            // Maps command names onto the CAEX element they create. Groups, ports and facets are
            // internal elements, and list types are attributes. The schema is then queried with
            // the element name, not the command name.
            var tempName = name switch
            {
                "+AML+InternalElement" or "Group" or "Port" or "Facet" => "InternalElement",
                "ListType" => "Attribute",
                "+AML+ExternalInterface" => "ExternalInterface",
                _ => name,
            };
            // Each call enables the command first, so a command left disabled by an earlier target
            // becomes usable again when this one passes.
            if (command != null)
            {
                command.IsEnabled = true;
            }

            var childElementName = MainViewModel.Instance.CAEXDocument.XName(tempName);
            if (!caex.AMLSchemaManager().IsParent(caex.Node, tempName))
            {
                // The schema does not list InternalLink under ExternalInterface, but this editor
                // still allows it there.
                if (name == "InternalLink" && caex is ExternalInterfaceType)
                {
                    // Allow InternalLinks for External Interfaces
                    return true;
                }
                if (command != null)
                {
                    command.IsEnabled = false;
                }
                return false;
            }

            var childElements = caex.Node.Element(childElementName);

            // A new child is allowed when none exists yet, or when the schema permits more than
            // one. For example, a MaxOccurence of 1 with one child already present disables the
            // command.
            if (childElements == null || caex.AMLSchemaManager().MaxOccurence(caex.Node.Name.LocalName, tempName) > 1)
            {
                return true;
            }

            if (command != null)
            {
                command.IsEnabled = false;
            }
            return false;
        }
        #endregion

        #region New Object
        internal static bool CanAddNewObject(CAEXWrapper sourceCaex, CAEXWrapper targetCaex, string name, CAEXWrapper caexParentInTree, AMLNodeCommand command, bool resolveExternals)
        {
            if (MainViewModel.Instance.CAEXDocument == null || targetCaex.Document == null)
            {
                return false;
            }

            if (targetCaex is CAEXBasicObject cAEXBaseObject && cAEXBaseObject.ChangeMode == ChangeMode.Import) return false;

            // A derived hierarchy does not own the inherited element it shows, so adding under it
            // would change the base class instead.
            if (caexParentInTree is IClassWithBaseClassReference b && b.IsInherited(targetCaex as CAEXBasicObject))
            {
                // Do not allow any addition to base hirarchie element if either the base hirarchie or target object is derived
                return false;
            }

            if (sourceCaex != null && !CanAddMirror(sourceCaex, targetCaex))
            {
                return false;
            }

            if (!CanAddMultiple(targetCaex, name, command))
            {
                return false;
            }

            switch (targetCaex.TagName)
            {
                case "InternalElement":
                    {
                        if (!CanAddToAMLFacet(targetCaex, command))
                        {
                            return false;
                        }
                        if (!CanAddToMirrorIE(targetCaex, command))
                        {
                            return false;
                        }
                        // Group elements only accept attributes and interfaces, whatever the
                        // schema would otherwise allow. This return skips the frame checks below,
                        // which concern only attribute targets.
                        if (new AMLGroup(targetCaex.Node).IsGroup)
                        {
                            // Group internal elements only accept Attributes and ExternalInterfaces directly
                            return name == "Attribute" || name == "ExternalInterface";
                        }

                        break;
                    }
                case "ExternalInterface":
                    {
                        if (!CanAddToAMLFacetChild(targetCaex, command))
                        {
                            return false;
                        }
                        if (!CanAddToMirrorIC(targetCaex, command))
                        {
                            return false;
                        }
                        break;
                    }
                case "Attribute":
                    {
                        if (!CanAddToAMLFacetChild(targetCaex, command))
                        {
                            return false;
                        }
                        break;
                    }
            }

            // An attribute cannot gain child attributes when it, or the attribute holding it, is a
            // frame attribute. This keeps the frame structure fixed.
            if (targetCaex is AttributeType attributeType && name == "Attribute")
            {
                if (FrameAttributeType.IsFrameAttribute(attributeType))
                {
                    return false;
                }

                if (attributeType.CAEXParent is AttributeType caexParent && FrameAttributeType.IsFrameAttribute(caexParent))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region Reference Base Class Path
        internal static bool CanAddReferenceToSource(CAEXWrapper caexSource, CAEXWrapper caexTarget)
        {
            if (MainViewModel.Instance.CAEXDocument == null)
            {
                return false;
            }

            if (caexSource == null || caexTarget == null)
                return false;

            if (caexTarget is IClassWithBaseClassReference targetClassWithBase && caexSource is CAEXObject targetObject)
            {
                // The target already refers to this source as its base class, so adding the
                // reference again would change nothing.
                if (targetClassWithBase.RefBaseClassPath == targetObject.CAEXPath())
                {
                    return false;
                }
            }

            // A source that is not a CAEXObject cannot be a base class, so the reference is
            // refused.
            if (caexSource is not CAEXObject source)
            {
                return false;
            }

            if (caexSource.Equals(caexTarget))
            {
                return false;
            }


            // For family classes, the engine resolves the reference text and must return a
            // non-empty path. Instances only accept a class of the matching library kind: a system
            // unit class for an internal element, an interface class for an interface, an
            // attribute type for an attribute.
            return caexTarget switch
            {
                SystemUnitFamilyType systemUnitFam => !string.IsNullOrEmpty(systemUnitFam.BaseClassReference(source.CAEXPath())),
                InterfaceFamilyType interfaceFam => !string.IsNullOrEmpty(interfaceFam.BaseClassReference(source.CAEXPath())),
                RoleFamilyType roleFamily => !string.IsNullOrEmpty(roleFamily.BaseClassReference(source.CAEXPath())),
                AttributeFamilyType attrFamily => !string.IsNullOrEmpty(attrFamily.BaseClassReference(source.CAEXPath())),
                InternalElementType => source is SystemUnitFamilyType,
                ExternalInterfaceType => source is InterfaceFamilyType,
                AttributeType => source is AttributeFamilyType,
                _ => false
            };
        }
        #endregion

        #region Facet
        /// <summary>
        /// Restriction method for AutomationMLFacets of <see cref="InternalElementType"/>
        /// </summary>
        /// <param name="caex">The AMLWrapper that wants to add a new object.</param>
        /// <param name="command">Execution Command to enable or disable</param>
        /// <returns>True if the <see cref="CAEXObject"/> is not an <see cref="AMLFacet"/> otherwise False.</returns>
        internal static bool CanAddToAMLFacet(CAEXWrapper caex, AMLNodeCommand command)
        {
            if (MainViewModel.Instance.CAEXDocument == null)
            {
                return false;
            }

            // The object is itself a facet, so the command is disabled.
            if (new AMLFacet(caex.Node).IsFacet)
            {
                if (command != null)
                {
                    command.IsEnabled = false;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Restriction method for children of AutomationMLFacets for <see cref="ExternalInterfaceType"/> and <see cref="AttributeType"/>.
        /// </summary>
        /// <param name="caex">The AMLWrapper that wants to add a new object.</param>
        /// <param name="command">Execution Command to enable or disable</param>
        /// <returns>True if the parent of the <see cref="CAEXObject"/> is not an <see cref="AMLFacet"/> otherwise False.</returns>
        internal static bool CanAddToAMLFacetChild(CAEXWrapper caex, AMLNodeCommand command)
        {
            if (MainViewModel.Instance.CAEXDocument == null)
            {
                return false;
            }

            var parent = caex.CAEXParent;
            // The parent is a facet, so its interfaces and attributes are fixed. A null parent
            // passes.
            if (parent != null && new AMLFacet(parent.Node).IsFacet)
            {
                if (command != null)
                {
                    command.IsEnabled = false;
                }
                return false;
            }

            return true;
        }
        #endregion

        #region Mirror Restrictions
        /// <summary>
        /// Restriction method for mirrored ExternalInterface in <see cref="ExternalInterfaceType"/>.
        /// </summary>
        /// <param name="caex">The AMLWrapper that wants to add a new object.</param>
        /// <param name="command">Execution Command to enable or disable</param>
        /// <returns>True if the <see cref="ExternalInterfaceType"/> is not a mirror otherwise False.</returns>
        internal static bool CanAddToMirrorIC(CAEXWrapper caex, AMLNodeCommand command)
        {
            if (MainViewModel.Instance.CAEXDocument == null)
            {
                return false;
            }

            // This wraps the node as an interface just to read its mirror flag. A mirror cannot
            // get its own children.
            if (new ExternalInterfaceType(caex.Node).IsMirror)
            {
                if (command != null)
                {
                    command.IsEnabled = false;
                }
                return false;
            }

            return true;
        }


        /// <summary>
        /// Restriction method for mirrored <see cref="InternalElementType"/>.
        /// </summary>
        /// <param name="caex">The AMLWrapper that wants to add a new object.</param>
        /// <param name="command">Execution Command to enable or disable</param>
        /// <returns>True if the <see cref="InternalElementType"/> is not a mirror otherwise False.</returns>
        internal static bool CanAddToMirrorIE(CAEXWrapper caex, AMLNodeCommand command)
        {
            if (MainViewModel.Instance.CAEXDocument == null)
            {
                return false;
            }

            // A mirrored internal element reflects its master, so children cannot be added to it
            // directly.
            if (new InternalElementType(caex.Node).IsMirror)
            {
                if (command != null)
                {
                    command.IsEnabled = false;
                }
                return false;
            }

            return true;
        }

        #endregion

        #region InternalLink-Restrictions
        /// <summary>
        /// Method to check whether an external interface can be linked to another external interface
        /// or to an InternalElement
        /// </summary>
        /// <param name="source">Source which would be linked to the other one</param>
        /// <param name="target">Target which would be linked to the other one</param>
        /// <param name="information">Returns the information for the user if restricted.</param>
        /// <param name="allowNull">Indicates if source or target can be null</param>
        /// <returns>Boolean value which indicates if it is possible to link interfaces</returns>
        internal static bool CanLinkInterfaces(CAEXWrapper source, CAEXWrapper target, out string information, bool allowNull = false)
        {
            information = "";
            if (MainViewModel.Instance.CAEXDocument == null)
            {
                return false;
            }

            // Both ends are validated before the null check. A null end then passes only when
            // allowNull is set, which clears a link's source or target, and that case returns
            // before any link lookup.
            if (!HasValidExternalInterface(source, ref information, out var aInterface, out var aParentOfA))
            {
                return false;
            }

            if (!HasValidExternalInterface(target, ref information, out var bInterface, out var bParentOfB))
            {
                return false;
            }

            if (source == null || target == null)
            {
                // We are null, so only allow if we are allowed to reset the source or target of the link
                return allowNull;
            }

            if (source.Equals(target))
            {
                return false;
            }

            if (!ContainingClassesAreEqual(source, target))
            {
                information = "An InternalLink can not be created outside class boundaries.";
                return false;
            }

            // The duplicate search runs in the lowest owner common to both interfaces. When that
            // owner cannot be found, it falls back to the owner of the source interface.
            SystemUnitClassType parent;
            if ((parent = aParentOfA.LowestCommonParent(bParentOfB)) == null)
            {
                parent = aParentOfA;
            }

            // A link counts as a duplicate in either direction: A to B, or B to A.
            if (parent!.InternalLink.Any((il) =>
            {
                if (il.AInterface != null && il.AInterface.Equals(aInterface) && il.BInterface != null &&
                    il.BInterface.Equals(bInterface))
                {
                    return true;
                }

                // Also search for the links in the opposite direction.
                if (il.RelatedObjects?.AInterface != null && il.RelatedObjects.AInterface.Equals(bInterface) && il.RelatedObjects?.BInterface != null)
                {
                    return il.RelatedObjects.BInterface.Equals(aInterface);
                }

                return false;
            }))
            {
                information = "InternalLink exists.";
                return false;
            }

            return true;

            bool HasValidExternalInterface(CAEXWrapper caex, ref string message, out ExternalInterfaceType extInterface, out SystemUnitClassType suc)
            {
                extInterface = caex as ExternalInterfaceType;
                // The owner is read before the null check. The conditional access keeps this from
                // throwing when caex is null.
                suc = extInterface?.AssociatedObject as SystemUnitClassType;
                if (caex == null)
                {
                    return allowNull;
                }

                if (extInterface == null)
                {
                    return false;
                }

                if (extInterface.IsMirror)
                {
                    message = "Linking mirror interfaces is not possible.";
                    return false;
                }

                if (suc == null)
                {
                    message = "Only SystemUnitClass and InternalElement objects can be linked.";
                    return false;
                }

                return true;
            }
        }
        #endregion

        #region Move
        /// <summary>
        /// Function to determine whether a CAEXWrapper "source" can moved to another instance of a CAEXWrapper "target"
        /// </summary>
        /// <param name="source">Object that would be moved towards the target</param>
        /// <param name="target">Object that should receive the source object</param>
        /// <param name="targetParent">Funtction arguments for "CanAddNewObject": the direct parent of the target object</param>
        /// <param name="sourceParent">Funtction arguments for "CanAddNewObject": the direct parent of the source object</param>
        /// <param name="resolveExternals">Funtction arguments for "CanAddNewObject": Weather external references should be resolved or not (useful for linking objects for examle)</param>
        internal static bool CanMove(CAEXWrapper source, CAEXWrapper target, CAEXWrapper targetParent, CAEXWrapper sourceParent, bool resolveExternals)
        {
            // Imported content comes from another document, so it cannot be moved.
            if (source is CAEXBasicObject cAEXBaseObject && cAEXBaseObject.ChangeMode == ChangeMode.Import) return false;

            // An element inherited from a base class belongs to that base class, not to this
            // parent.
            if (sourceParent is IClassWithBaseClassReference b && b.IsInherited(source as CAEXBasicObject))
            {
                //If we are derived from the baseclass, we cant move the source
                return false;
            }

            if (MainViewModel.Instance.CAEXDocument == null)
            {
                return false;
            }

            // A move only works between libraries of the same kind, for example an instance
            // hierarchy to an instance hierarchy. Objects with no library are refused.
            if (!ContainingLibraryTypesAreEqual(source, target))
            {
                return false;
            }

            if (source.TagName == "MappingObject")
            {
                return false;
            }

            if (source.Node.IsFacet())
            {
                return false;
            }

            if (source.Node.IsFacetElement())
            {
                return false;
            }

            // The source is already a direct child of the target, so the move would not change
            // anything.
            if (target.Node.Elements().Contains(source.Node))
            {
                return false;
            }

            // Moving an object into one of its own descendants would detach the whole subtree.
            if (target.Node.Ancestors().Contains(source.Node))
            {
                return false;
            }

            if (!CanAddNewObject(source, target, source.TagName, targetParent, null, AMLConfig.ResolveExternals))
            {
                return false;
            }

            if (!CanAddMirror(source, target))
            {
                return false;
            }

            // Moves across documents are refused, because the links and paths are resolved within
            // one document.
            if (source.Document != target.Document)
            {
                return false;
            }

            // Only internal elements and external interfaces carry InternalLinks that a move could
            // break; every other kind of object needs no link check once the rules above pass.
            return source switch
            {
                InternalElementType ie => CanMoveWithInternalLink(QueryResult.InternalLinksToElement(ie), source, target),
                ExternalInterfaceType ei => CanMoveWithInternalLink(QueryResult.InternalLinksToInterface(ei), source, target),
                _ => true,
            };
        }

        #region Library-checks
        /// <summary>
        /// Function to determine whether two CAEXWrappers belong to the same associated class
        /// e.g. determine within the children of the "RoleClassLib Engineering Aspect" whether to objects reference the same
        /// RoleFamilyClass in the children of the "RoleClassLib Nameplate Aspect"
        /// </summary>
        /// <param name="source">The source object</param>
        /// <param name="target">The target object that should receive the source object</param>
        internal static bool ContainingClassesAreEqual(ICAEXWrapper source, ICAEXWrapper target)
        {
            // The nearest enclosing CAEX class, or the object itself if it is one. A source
            // outside any class, such as loose document content, puts no class boundary on the
            // check.
            XElement sourceParentXElement = source.Node.AncestorsAndSelf().FirstOrDefault(a => XmlCAEXSchema.IsCAEXClass(a, validateOnlyName: true));
            if (sourceParentXElement == null)
            {
                return true;
            }

            XElement targetXElement = target.Node.AncestorsAndSelf().FirstOrDefault(a => XmlCAEXSchema.IsCAEXClass(a, validateOnlyName: true));
            // Different instance hierarchies count as the same boundary, so links and mirrors may
            // cross between hierarchies. Between library classes, both sides must share the very
            // same class element.
            return targetXElement != null && (targetXElement.Equals(sourceParentXElement) || (XmlCAEXSchema.IsInstanceHierarchy(targetXElement) && XmlCAEXSchema.IsInstanceHierarchy(sourceParentXElement)));
        }

        /// <summary>
        /// Function to determine whether two currently edited CAEXWrappers have the same type of library elements
        /// e.g. determine whether the InstanceHierarchy (target) and the RoleClassLib Library (source)
        /// are of the same "type" (both base classes of either AMLTypes.systemUnitClassLib or AMLTypes.roleClassLib in this case)
        /// </summary>
        /// <param name="source">object that should be moved towards the target</param>
        /// <param name="target">object that should receive the source object</param>
        internal static bool ContainingLibraryTypesAreEqual(CAEXWrapper source, CAEXWrapper target)
        {
            CAEXObject sourceLib = source.Library();
            CAEXObject targetLib = target.Library();

            // Libraries are compared by element tag only, so any two libraries of the same kind
            // are accepted.
            return sourceLib is not null && targetLib is not null && sourceLib.TagName == targetLib.TagName;
        }
        #endregion

        #region CanMove-InternalLink
        /// <summary>
        /// Function to determine whether a source object can be moved towards a target while
        /// certain internal links are determined
        /// </summary>
        /// <param name="internalLinks">list of internal links on which the source depends</param>
        /// <param name="source">source object</param>
        /// <param name="target">target object</param>
        private static bool CanMoveWithInternalLink(IEnumerable<InternalLinkType> internalLinks, CAEXWrapper source, CAEXWrapper target)
        {
            // For an interface, the links belong to the object that owns it, so that owner is what
            // must stay compatible with the target.
            var parent = source switch
            {
                ExternalInterfaceType ei => ei.AssociatedObject as IInternalElementContainer,
                _ => source as IInternalElementContainer
            };

            if (parent != null)
            {
                if (target is IInternalElementContainer targetComp)
                {
                    /*
                    * internalLinks List encapsuslates below squeme
                    * 
                                   /----------link1-----------------\ /----------link2----------------------\
                                   link1a------------\-----link1b---\  link2a-----\-------link2b------\     
                    * ==SystemUnitClass==============ExternalInterface==SystemUnitClassLib=============Target===
                    */

                    if (parent.Library() != targetComp.Library())
                    {
                        return false;
                    }

                    foreach (InternalLinkType link in internalLinks)
                    {
                        // A link that starts at the moved owner must end inside the same class as
                        // the target. Otherwise the link would cross a class boundary after the
                        // move.
                        if (link.ASystemUnitClass.Equals(parent))
                        {
                            if (ContainingClassesAreEqual(link.BSystemUnitClass, targetComp))
                            {
                                continue;
                            }

                            return false;
                        }

                        // This is the mirror case: a link that ends at the moved owner must start
                        // inside the same class as the target.
                        if (link.BSystemUnitClass.Equals(parent) && !ContainingClassesAreEqual(link.ASystemUnitClass, targetComp))
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            // When neither the source nor its owner holds internal elements, or the target cannot
            // hold them, every link must sit in an element that is the target or one of its
            // ancestors. The move is then allowed only if the links stay visible from the new
            // place. With no links at all, All returns true.
            return internalLinks.All((link) => target.Node.AncestorsAndSelf().Contains(link.Node.Parent));
        }
        #endregion
        #endregion
        #region Mapping Restrictions
        /// <summary>
        /// Restriction method for the <see cref="MappingType"/>.
        /// </summary>
        /// <param name="sourceCAEX">the caex source object</param>
        /// <param name="targetCAEX">the caex target object</param>
        /// <returns>True if <see cref="MappingType"/> can be added to the <see cref="CAEXObject"/> otherwise False.</returns>
        internal static bool CanAddMapping(CAEXWrapper sourceCAEX, CAEXWrapper targetCAEX)
        {
            // Mappings are only added to elements that sit directly under a MappingType. An
            // attribute source or an interface source then decides which mapping rule applies.
            if (targetCAEX.CAEXParent is MappingType)
            {
                switch (sourceCAEX)
                {
                    case AttributeType:
                        {
                            return CanAddMappingToAttributeType(sourceCAEX, targetCAEX);
                        }
                    case ExternalInterfaceType:
                        {
                            return CanAddMappingToExternalInterfaceType(sourceCAEX, targetCAEX);
                        }
                }
            }
            return false;
        }

        /// <summary>
        /// Restriction method for the <see cref="MappingType"/>.
        /// </summary>
        /// <param name="sourceCAEX">the caex source object</param>
        /// <param name="targetCAEX">the caex target object</param>
        /// <returns>True if <see cref="MappingType"/> can be added to the <see cref="ExternalInterfaceType"/> otherwise False.</returns>
        internal static bool CanAddMappingToExternalInterfaceType(CAEXWrapper sourceCAEX, CAEXWrapper targetCAEX)
        {
            // The source may already be mapped to a system unit class element. Otherwise it must
            // be a valid role interface.
            return targetCAEX is MappingElementType<ExternalInterfaceType> tempType && (tempType.SystemUnitClassMappingElements.Any(r => r.Item1 != null && r.Item1.Equals(sourceCAEX)) || CanAddRoleInterfaceToInterfaceTypeMapping(sourceCAEX, tempType));
        }

        /// <summary>
        /// Restriction method for the <see cref="MappingType"/>.
        /// </summary>
        /// <param name="sourceCAEX">the caex source object</param>
        /// <param name="targetCAEX">the caex target object</param>
        /// <returns>True if <see cref="MappingType"/> can be added to the <see cref="AttributeType"/> otherwise False.</returns>
        internal static bool CanAddMappingToAttributeType(CAEXWrapper sourceCAEX, CAEXWrapper targetCAEX)
        {
            // The source may already be mapped to a system unit class element. Otherwise it must
            // be a valid role attribute.
            return targetCAEX is MappingElementType<AttributeType> tempType && (tempType.SystemUnitClassMappingElements.Any(r => r.Item1 != null && r.Item1.Equals(sourceCAEX)) || CanAddRoleAttributeToAttributeTypeMapping(sourceCAEX, tempType));
        }

        /// <summary>
        /// Restriction method for the <see cref="MappingType"/>.
        /// </summary>
        /// <param name="sourceCAEX">the caex source object</param>
        /// <param name="targetCAEX">the caex target object</param>
        /// <returns>
        /// True if <see cref="MappingType"/> can be added to the <see cref="AttributeType"/> and
        /// the <see cref="AttributeType"/> is set in the Role Requirements of the <see cref="IClassWithRoleRequirements"/> otherwise False.
        /// </returns>
        internal static bool CanAddRoleAttributeToAttributeTypeMapping(CAEXWrapper sourceCAEX, CAEXWrapper targetCAEX)
        {
            if (targetCAEX is MappingElementType<AttributeType> tempType)
            {
                // Role-class mapping elements are asked for with true, and a source that already
                // appears there is accepted.
                if (tempType.RoleClassMappingElements(true).Any(r => r.Item1 != null && r.Item1.Equals(sourceCAEX)))
                {
                    return true;
                }

                // Only the first role requirement is consulted. An instance with no role
                // requirements rejects the mapping.
                if (tempType.MappingSystemUnitClass is InternalElementType instance && instance.RoleRequirements.Count > 0)
                {
                    return instance.RoleRequirements[0].IsAssignableRoleClassAttribute(sourceCAEX as AttributeType);
                }
            }

            return false;
        }

        /// <summary>
        /// Restriction method for the <see cref="MappingType"/>.
        /// </summary>
        /// <param name="sourceCAEX">the caex source object</param>
        /// <param name="targetCAEX">the caex target object</param>
        /// <returns>
        /// True if <see cref="MappingType"/> can be added to the <see cref="ExternalInterfaceType"/> and
        /// the <see cref="ExternalInterfaceType"/> is set in the Role Requirements of the <see cref="IClassWithRoleRequirements"/> otherwise False.
        /// </returns>
        internal static bool CanAddRoleInterfaceToInterfaceTypeMapping(CAEXWrapper sourceCAEX, CAEXWrapper targetCAEX)
        {
            if (targetCAEX is MappingElementType<ExternalInterfaceType> tempType)
            {
                if (tempType.RoleClassMappingElements(true).Any(r => r.Item1 != null && r.Item1.Equals(sourceCAEX)))
                {
                    return true;
                }

                // An instance with no role requirements rejects the mapping. Only the first
                // requirement decides whether the interface can be assigned.
                if (tempType.MappingSystemUnitClass is InternalElementType instance)
                {
                    if (instance.RoleRequirements.Count > 0)
                    {
                        return instance.RoleRequirements[0].IsAssignableRoleClassInterface(sourceCAEX as ExternalInterfaceType);
                    }

                    return false;
                }
            }

            return false;
        }
        #endregion
        #endregion
    }
}
