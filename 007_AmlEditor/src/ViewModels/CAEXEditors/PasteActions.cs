/*
 * Decides which paste or drag-and-drop operations are offered when one CAEX element is dropped
 * onto another, and runs the operation the user picks. A static table maps each (source tag,
 * target tag) pair to a list of prototype PasteAction entries. GetActions copies the entry for one
 * drop, removes the options that Restrictions rejects for the concrete objects, and gives the
 * remaining options default names, dialogs and flags. Each option's Paste delegate is one of the
 * static methods here; it receives the source wrapper, the target tree node and the action whose
 * Option carries the user's edited name, uniqueness choice and dialog results. Several of these
 * methods wrap their edits in MainViewModel transactions and in a suspend/resume of the
 * unique-name service.
 */
using Aml.Editor;
using Aml.Editor.IPC;
using Aml.Editor.Util;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Editor.ViewModels.EditorViewModels;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.AmlObjects;
using Aml.Engine.AmlObjects.Extensions;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Resources.Files;
using Aml.Engine.Services;
using Aml.Engine.Services.Interfaces;
using Aml.Engine.Xml.Extensions;
using Aml.Toolkit.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Threading;

namespace Aml.Editor.ViewModels.CAEXEditors
{
    /// <summary>
    /// Holds only static state and static methods. The lookup tables are filled once by the static
    /// constructor and then read by GetActions and AddAdditionalInformation.
    /// </summary>
    public class PasteActions
    {
        #region Actions

        /// <summary>
        /// These names are shown as option captions. AML_ACTION is also the transaction name used
        /// by CreateAMLobject.
        /// </summary>
        internal const string AML_ACTION = "Create AML object";
        internal const string CREATE_INTERNALELEMENT_ACTION = "Create InternalElement";
        internal const string CREATE_SYSTEMUNITCLASS_ACTION = "Create SystemUnitClass";
        internal const string COPY_ACTION = "Add a copy";
        internal const string SEMANTIC_REFERENCE_ACTION = "Add semantic reference";
        internal const string DERIVE_ACTION = "Append derivation";
        internal const string CREATE_VERSION_ACTION = "Create new version";
        internal const string MIRROR_ACTION = "Add a mirror";
        internal const string MOVE_ACTION = "Move";
        #endregion Actions

        /// <summary>
        /// Both paths are passed to ClassIsDerivedFrom in GetActions. A role derived from the group
        /// role keeps its create option on group targets, and a role derived from the facet role is
        /// only offered on SystemUnitClass targets.
        /// </summary>
        private const string GROUP_ROLE_CLASS = "AutomationMLBaseRoleClassLib/AutomationMLBaseRole/Group";
        private const string FACET_ROLE_CLASS = "AutomationMLBaseRoleClassLib/AutomationMLBaseRole/Facet";

        /// <summary>
        /// Filled only while MoveSourceToTarget runs. That method creates the list, subscribes the
        /// handler that adds to it, unsubscribes, processes the entries and then sets the list back
        /// to null.
        /// </summary>
        private static List<UpdateEventArgs> ReferenceUpdates;

        /// <summary>
        /// Repeated Add calls with the same key make the NameValueCollection indexer return the
        /// values joined by commas. "RoleClass" therefore yields
        /// "RoleRequirements,SupportedRoleClass", which GetActions splits on ',' to test each
        /// possible instance tag.
        /// </summary>
        public static NameValueCollection ClassInstanceRelations { get; }
        /// <summary>
        /// Keys are (source TagName, target TagName). For example, dragging a SystemUnitClass onto
        /// an InternalElement looks up ("SystemUnitClass", "InternalElement").
        /// </summary>
        public static Dictionary<(string, string), PasteActionList> ElementPasteActions { get; }
        /// <summary>
        /// Kept outside the drop table and exposed publicly. Its delegate turns the option's edited
        /// name into an "AMLID:" semantic reference on the target attribute type.
        /// </summary>
        public static PasteAction SemanticReferenceAction { get; }

        /// <summary>
        /// Every table entry takes Copy() of the prototype actions declared below. Without the copies,
        /// entries would share one option view model, and an edit made for one drop would leak into
        /// the others.
        /// </summary>
        static PasteActions()
        {
            ClassInstanceRelations = new NameValueCollection();
            ElementPasteActions = new Dictionary<(string, string), PasteActionList>();

            // Prototype actions. An option with HasEditableName lets the user type a name for the
            // object that will be created; move, mapping, role and replace options keep existing
            // names.
            var moveAction = new PasteAction { Option = new PasteOptionViewModel { Name = MOVE_ACTION }, Paste = MoveSourceToTarget};
            var copyAction = new PasteAction { Option = new PasteOptionViewModel { Name = COPY_ACTION, HasEditableName = true }, Paste = CopySourceToTarget };
            SemanticReferenceAction = new PasteAction { Option = new PasteOptionViewModel { Name = SEMANTIC_REFERENCE_ACTION, HasEditableName = false }, Paste = AddSemanticReference};
            var mirrorAction = new PasteAction { Option = new PasteOptionViewModel { Name = MIRROR_ACTION, HasEditableName = true }, Paste = MirrorSourceOnTarget };
            var assignReferenceAction = new PasteAction { Option = new PasteOptionViewModel { Name = "Assign reference" }, Paste = AddReferenceToSource };
            var addMappingAction = new PasteAction { Option = new PasteOptionViewModel { Name = "Add mapping" }, Paste = CreateMappingReference };
            var addRoleAction = new PasteAction { Option = new PasteOptionViewModel { Name = "Add role" }, Paste = CreateInstanceFromSource };
            var replaceWithInstanceAction = new PasteAction { Option = new PasteOptionViewModel { Name = "Replace with new instance" }, Paste = ReplaceTargetWithSourceInstance };

            var createInternalLinkAction = new PasteAction { Option = new PasteOptionViewModel { Name = "Create InternalLink", HasEditableName = true }, Paste = CreateInternalLink};

            // These three prototypes share the caption "Add instance" and the
            // CreateInstanceFromSource delegate. GetActions tells actions apart by their delegate,
            // so all three are filtered the same way.
            var addInterfaceInstanceAction = new PasteAction { Option = new PasteOptionViewModel { Name = "Add instance", HasEditableName = true }, Paste = CreateInstanceFromSource };
            var addAttributeInstanceAction = new PasteAction { Option = new PasteOptionViewModel { Name = "Add instance", HasEditableName = true }, Paste = CreateInstanceFromSource };
            var addSystemUnitInstanceAction = new PasteAction { Option = new PasteOptionViewModel { Name = "Add instance", HasEditableName = true }, Paste = CreateInstanceFromSource };
            // Not editable because UpdateAMLInstance changes an existing instance and creates no
            // new name.
            var updateInstanceAction = new PasteAction { Option = new PasteOptionViewModel { Name = "Update instance", HasEditableName = false }, Paste = UpdateAMLInstance };
            var createAmlObjectAction = new PasteAction { Option = new PasteOptionViewModel { Name = AML_ACTION, HasEditableName = true }, Paste = CreateAMLobject };
            var createInternalElementAction = new PasteAction { Option = new PasteOptionViewModel { Name = CREATE_INTERNALELEMENT_ACTION, HasEditableName = true }, Paste = CreateInternalElementWithRoleRequirement };
            var createSystemUnitClassAction = new PasteAction { Option = new PasteOptionViewModel { Name = CREATE_SYSTEMUNITCLASS_ACTION, HasEditableName = true }, Paste = CreateAMLobject };
            var generateSystemUnitClassAction = new PasteAction { Option = new PasteOptionViewModel { Name = "Generate SystemUnitClass", HasEditableName = true }, Paste = CreateSystemUnitClass };
            var generateAttributeTypeAction = new PasteAction { Option = new PasteOptionViewModel { Name = "Generate AttributeType", HasEditableName = true }, Paste = CreateAttributeType };

            // IsRevision marks this option as the versioning one. GetActions gives it a
            // VersionEditViewModel whose NewVersion is later written by CreateVersionFromClass.
            var createVersionAction = new PasteAction { Option = new PasteOptionViewModel { Name = CREATE_VERSION_ACTION, HasEditableName = true, IsRevision = true }, Paste = CreateVersionFromClass };
            var deriveAction = new PasteAction { Option = new PasteOptionViewModel { Name = DERIVE_ACTION, HasEditableName = true }, Paste = CreateDerivedClass};

            // Maps class tags to the tags of their instances. RoleClass gets two entries because
            // it can be referenced both as a role requirement and as a supported role class.
            ClassInstanceRelations.Add("SystemUnitClass", "InternalElement");
            ClassInstanceRelations.Add("InterfaceClass", "ExternalInterface");
            ClassInstanceRelations.Add("RoleClass", "RoleRequirements");
            ClassInstanceRelations.Add("RoleClass", "SupportedRoleClass");
            ClassInstanceRelations.Add("AttributeType", "Attribute");

            // Dropping an InternalElement on an InstanceHierarchy offers move, copy and mirror.
            // GetActions may still remove any of them for the concrete pair.
            ElementPasteActions.Add(("InternalElement", "InstanceHierarchy"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy(),
                        mirrorAction.Copy()
                    },
                    1));

            // The three mapping entries let an Attribute or ExternalInterface dropped onto a name
            // or ID mapping node be handled by CreateMappingReference.
            ElementPasteActions.Add(("Attribute", "AttributeNameMapping"),
                new(
                    new List<PasteAction>
                    {
                        addMappingAction.Copy()
                    }));

            ElementPasteActions.Add(("ExternalInterface", "InterfaceNameMapping"),
                new(
                    new List<PasteAction>
                    {
                        addMappingAction.Copy()
                    }));

            ElementPasteActions.Add(("ExternalInterface", "InterfaceIDMapping"),
                new(
                    new List<PasteAction>
                    {
                        addMappingAction.Copy()
                    }));

            // A RoleClass dropped on an existing RoleRequirements can replace it or, when it is
            // the requirement's own role, update it. GetActions removes the update option for any
            // other role.
            ElementPasteActions.Add(("RoleClass", "RoleRequirements"),
                new(
                    new List<PasteAction>
                    {
                        replaceWithInstanceAction.Copy(),
                        updateInstanceAction.Copy()
                    }));

            ElementPasteActions.Add(("RoleClass", "SupportedRoleClass"),
                new(
                    new List<PasteAction>
                    {
                        replaceWithInstanceAction.Copy()
                    }));

            // An InterfaceClass on an ExternalInterface offers a new instance, replacing the
            // interface, setting it as the interface's base class, or updating the interface from
            // its class.
            ElementPasteActions.Add(("InterfaceClass", "ExternalInterface"),
                new(
                    new List<PasteAction>
                    {
                        addInterfaceInstanceAction.Copy(),
                        replaceWithInstanceAction.Copy(),
                        assignReferenceAction.Copy(),
                        updateInstanceAction.Copy()
                    }));

            // Dropping an InternalElement into a SystemUnitClassLib only offers turning it into a
            // new SystemUnitClass template.
            ElementPasteActions.Add(("InternalElement", "SystemUnitClassLib"),
                new(
                    new List<PasteAction>
                    {
                        generateSystemUnitClassAction.Copy(),
                    }));

            ElementPasteActions.Add(("SystemUnitClass", "InstanceHierarchy"),
                new(
                    new List<PasteAction>
                    {
                        addSystemUnitInstanceAction.Copy(),
                    }));

            // The same four class options (move, copy, derive, new version) are repeated for each
            // class kind dropped into its own library kind.
            ElementPasteActions.Add(("SystemUnitClass", "SystemUnitClassLib"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy(),
                        deriveAction.Copy(),
                        createVersionAction.Copy()
                    },
                    1));

            ElementPasteActions.Add(("RoleClass", "RoleClassLib"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy(),
                        deriveAction.Copy(),
                        createVersionAction.Copy()
                    },
                    1));
            // A RoleClass dropped into a SystemUnitClassLib or InstanceHierarchy offers only
            // CreateAMLobject, which creates a SystemUnitClass or InternalElement that carries the
            // role.
            ElementPasteActions.Add(("RoleClass", "SystemUnitClassLib"),
                new(
                    new List<PasteAction>
                    {
                        createAmlObjectAction.Copy()
                    }));
            ElementPasteActions.Add(("RoleClass", "InstanceHierarchy"),
                new(
                    new List<PasteAction>
                    {
                        createAmlObjectAction.Copy()
                    }));

            ElementPasteActions.Add(("AttributeType", "AttributeTypeLib"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy(),
                        deriveAction.Copy(),
                        createVersionAction.Copy()
                    },
                    1));

            ElementPasteActions.Add(("AttributeType", "Attribute"),
                new(
                    new List<PasteAction>
                    {
                        addAttributeInstanceAction.Copy(),
                        replaceWithInstanceAction.Copy(),
                        assignReferenceAction.Copy(),
                        updateInstanceAction.Copy()
                    }));

            // An Attribute dropped on an AttributeType can also be turned into a new AttributeType
            // through generateAttributeTypeAction.
            ElementPasteActions.Add(("Attribute", "AttributeType"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy(),
                        generateAttributeTypeAction.Copy()
                    },
                    1));
            ElementPasteActions.Add(("Attribute", "AttributeTypeLib"),
                new(
                    new List<PasteAction>
                    {
                        generateAttributeTypeAction.Copy()
                    }));
            ElementPasteActions.Add(("Attribute", "Attribute"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy()
                    },
                    1));
            ElementPasteActions.Add(("Attribute", "InternalElement"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy(),
                        mirrorAction.Copy()
                    },
                    1));
            ElementPasteActions.Add(("Attribute", "SystemUnitClass"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy()
                    },
                    1));
            ElementPasteActions.Add(("Attribute", "RoleClass"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy()
                    },
                    1));
            ElementPasteActions.Add(("Attribute", "InterfaceClass"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy()
                    },
                    1));
            // These two entries are built with the single-action constructor taking copyAction,
            // and a collection initializer then adds a move and a copy through Add.
            ElementPasteActions.Add(("Attribute", "ExternalInterface"),
                new(copyAction)
                {
                    moveAction.Copy(),
                    copyAction.Copy()
                });
            ElementPasteActions.Add(("Attribute", "RoleRequirements"),
                new(copyAction)
                {
                    moveAction.Copy(),
                    copyAction.Copy()
                });

            ElementPasteActions.Add(("InterfaceClass", "InterfaceClassLib"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy(),
                        deriveAction.Copy(),
                        createVersionAction.Copy()
                    },
                    1));

            ElementPasteActions.Add(("InternalElement", "InternalElement"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy(),
                        mirrorAction.Copy()
                    },
                    1));

            // Dropping one ExternalInterface on another puts CreateInternalLink first. That option
            // is the only one GetActions may move into the not-allowed list together with a
            // reason.
            ElementPasteActions.Add(("ExternalInterface", "ExternalInterface"),
                new(
                    new List<PasteAction>
                    {
                        createInternalLinkAction.Copy(),
                        moveAction.Copy(),
                        copyAction.Copy(),
                        mirrorAction.Copy()
                    }));
            ElementPasteActions.Add(("ExternalInterface", "InternalElement"),
                new(
                new List<PasteAction>
                {
                        moveAction.Copy(),
                        copyAction.Copy(),
                        mirrorAction.Copy()
                }, 1));

            ElementPasteActions.Add(("ExternalInterface", "RoleRequirements"),
                new(
                    new List<PasteAction>
                    {
                        copyAction.Copy()
                    }));

            ElementPasteActions.Add(("ExternalInterface", "SystemUnitClass"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy(),
                        mirrorAction.Copy()
                    },
                    1));
            ElementPasteActions.Add(("ExternalInterface", "RoleClass"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy(),
                        mirrorAction.Copy()
                    },
                    1));

            // Role references (SupportedRoleClass, RoleRequirements) can be moved or copied
            // between elements that hold role references.
            ElementPasteActions.Add(("SupportedRoleClass", "SystemUnitClass"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy()
                    },
                    1));
            ElementPasteActions.Add(("SupportedRoleClass", "InternalElement"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy()
                    },
                    1));

            ElementPasteActions.Add(("RoleRequirements", "InternalElement"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy()
                    },
                    1));

            ElementPasteActions.Add(("InternalElement", "SystemUnitClass"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy(),
                        mirrorAction.Copy(),
                        generateSystemUnitClassAction.Copy()
                    },
                    1));

            // When a whole library or instance hierarchy is dropped on a CAEXFile node, the
            // options are copying it and creating a new version of it.
            var interfaceClassLibToFile = new PasteActionList(new List<PasteAction>
                    {
                        copyAction.Copy(),
                        createVersionAction.Copy()
                    }, 1);
            // The second entry, the new-version action, is marked as an optional extension for
            // library-to-file drops. The lists below repeat this for each library kind.
            interfaceClassLibToFile[1].Option.IsOptionalExtension = true;
            ElementPasteActions.Add(("InterfaceClassLib", "CAEXFile"), interfaceClassLibToFile);

            var systemUnitClassLibToFile = new PasteActionList(new List<PasteAction>
                    {
                        copyAction.Copy(),
                        createVersionAction.Copy()
                    }, 1);
            systemUnitClassLibToFile[1].Option.IsOptionalExtension = true;
            ElementPasteActions.Add(("SystemUnitClassLib", "CAEXFile"), systemUnitClassLibToFile);

            var attributeTypeLibToFile = new PasteActionList(new List<PasteAction>
                    {
                        copyAction.Copy(),
                        createVersionAction.Copy()
                    }, 1);
            attributeTypeLibToFile[1].Option.IsOptionalExtension = true;
            ElementPasteActions.Add(("AttributeTypeLib", "CAEXFile"), attributeTypeLibToFile);

            var instanceHierarchyToFile = new PasteActionList(new List<PasteAction>
                    {
                        copyAction.Copy(),
                        createVersionAction.Copy()
                    }, 1);
            instanceHierarchyToFile[1].Option.IsOptionalExtension = true;
            ElementPasteActions.Add(("InstanceHierarchy", "CAEXFile"), instanceHierarchyToFile);

            var roleClassLibToFile = new PasteActionList(new List<PasteAction>
                    {
                        copyAction.Copy(),
                        createVersionAction.Copy()
                    }, 1);
            roleClassLibToFile[1].Option.IsOptionalExtension = true;
            ElementPasteActions.Add(("RoleClassLib", "CAEXFile"), roleClassLibToFile);

            // Dropping a class on a class of the same kind offers six options, including making
            // the target derive from the source (assign reference) and inserting an instance.
            ElementPasteActions.Add(("SystemUnitClass", "SystemUnitClass"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy(),
                        assignReferenceAction.Copy(),
                        addSystemUnitInstanceAction.Copy(),
                        deriveAction.Copy(),
                        createVersionAction.Copy()
                    },
                    2));
            ElementPasteActions.Add(("RoleClass", "RoleClass"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy(),
                        assignReferenceAction.Copy(),
                        deriveAction.Copy(),
                        createVersionAction.Copy()
                    },
                    2));

            ElementPasteActions.Add(("AttributeType", "AttributeType"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy(),
                        assignReferenceAction.Copy(),
                        addAttributeInstanceAction.Copy(),
                        deriveAction.Copy(),
                        createVersionAction.Copy()
                    },
                    2));
            // An AttributeType dropped on any element that owns attributes only offers adding an
            // attribute instance of it.
            ElementPasteActions.Add(("AttributeType", "SystemUnitClass"),
                new(
                    new List<PasteAction>
                    {
                        addAttributeInstanceAction.Copy()
                    }));
            ElementPasteActions.Add(("AttributeType", "InternalElement"),
                new(
                    new List<PasteAction>
                    {
                        addAttributeInstanceAction.Copy()
                    }));
            ElementPasteActions.Add(("AttributeType", "RoleClass"),
                new(
                    new List<PasteAction>
                    {
                        addAttributeInstanceAction.Copy()
                    }));
            ElementPasteActions.Add(("AttributeType", "InterfaceClass"),
                new(
                    new List<PasteAction>
                    {
                        addAttributeInstanceAction.Copy()
                    }));
            ElementPasteActions.Add(("AttributeType", "ExternalInterface"),
                new(
                    new List<PasteAction>
                    {
                        addAttributeInstanceAction.Copy()
                    }));
            ElementPasteActions.Add(("AttributeType", "RoleRequirements"),
                new(
                    new List<PasteAction>
                    {
                        addAttributeInstanceAction.Copy()
                    }));
            ElementPasteActions.Add(("InterfaceClass", "InterfaceClass"),
                new(
                    new List<PasteAction>
                    {
                        moveAction.Copy(),
                        copyAction.Copy(),
                        assignReferenceAction.Copy(),
                        addInterfaceInstanceAction.Copy(),
                        deriveAction.Copy(),
                        createVersionAction.Copy()
                    },
                    2));

            // A SystemUnitClass dropped on an InternalElement can add a child instance, replace
            // the element, make it reference the class, or update it when it already references
            // this class.
            ElementPasteActions.Add(("SystemUnitClass", "InternalElement"),
                new(
                    new List<PasteAction>
                    {
                        addSystemUnitInstanceAction.Copy(),
                        replaceWithInstanceAction.Copy(),
                        assignReferenceAction.Copy(),
                        updateInstanceAction.Copy()
                    }));
            // A RoleClass on an InternalElement can be added as a role or, through
            // CreateAMLobject, used to create a new element. AddAdditionalInformation adds
            // warnings to the "Add role" option.
            ElementPasteActions.Add(("RoleClass", "InternalElement"),
                new(
                    new List<PasteAction>
                    {
                        addRoleAction.Copy(),
                        createAmlObjectAction.Copy()
                    }));
            // On a SystemUnitClass a RoleClass can be added as a supported role, create a child
            // InternalElement with that role, or create a SystemUnitClass.
            ElementPasteActions.Add(("RoleClass", "SystemUnitClass"),
                new(
                    new List<PasteAction>
                    {
                        addRoleAction.Copy(),
                        createInternalElementAction.Copy(),
                        createSystemUnitClassAction.Copy()
                    }));
            ElementPasteActions.Add(("InterfaceClass", "InternalElement"),
                new(
                    new List<PasteAction>
                    {
                        addInterfaceInstanceAction.Copy()
                    }));
            ElementPasteActions.Add(("InterfaceClass", "RoleClass"),
                new(
                    new List<PasteAction>
                    {
                        addInterfaceInstanceAction.Copy()
                    }));
            ElementPasteActions.Add(("InterfaceClass", "SystemUnitClass"),
                new(
                    new List<PasteAction>
                    {
                        addInterfaceInstanceAction.Copy()
                    }));

            ElementPasteActions.Add(("ExternalInterface", "InterfaceClass"),
            new(
                new List<PasteAction>
                {
                        copyAction.Copy(),
                        moveAction.Copy()
                }));
            // MappingObject entries allow copying or moving mappings between role references and
            // elements.
            ElementPasteActions.Add(("MappingObject", "RoleRequirements"),
            new(
                new List<PasteAction>
                {
                        copyAction.Copy(),
                        moveAction.Copy()
                }));
            ElementPasteActions.Add(("MappingObject", "InternalElement"),
            new(
                new List<PasteAction>
                {
                        copyAction.Copy(),
                        moveAction.Copy()
                }));

            ElementPasteActions.Add(("MappingObject", "SupportedRoleClass"),
            new(
                new List<PasteAction>
                {
                        copyAction.Copy(),
                        moveAction.Copy()
                }));

            ElementPasteActions.Add(("AttributeNameMapping", "MappingObject"),
            new(
                new List<PasteAction>
                {
                        copyAction.Copy(),
                        moveAction.Copy()
                }));

            ElementPasteActions.Add(("InterfaceIDMapping", "MappingObject"),
            new(
                new List<PasteAction>
                {
                        copyAction.Copy(),
                        moveAction.Copy()
                }));

            ElementPasteActions.Add(("InterfaceNameMapping", "MappingObject"),
            new(
                new List<PasteAction>
                {
                        copyAction.Copy(),
                        moveAction.Copy()
                }));
        }

        /// <summary>
        /// Attaches a warning text to the "Add role" option (the one whose delegate is
        /// CreateInstanceFromSource) when a RoleClass drop would duplicate or supersede an existing
        /// role reference. The text is cleared first, so each call reflects only the current
        /// target.
        /// </summary>
        internal static void AddAdditionalInformation(CAEXWrapper source, CAEXWrapper target, PasteActionList allowedOptions)
        {
            // The null-conditional check also returns early for a null source.
            if (source?.TagName != "RoleClass") return;
            var replacable = source as RoleFamilyType;
            var action = allowedOptions.FirstOrDefault(o => o.Paste == CreateInstanceFromSource);
            if (action == null) return;
            action.Option.AdditionalInformation = "";
            // Target kinds other than InternalElement and SystemUnitClass keep the cleared, empty
            // text.
            switch (target)
            {
                // For instances, the direct-reference check runs before the generic-base check, so
                // an exact duplicate gets the duplicate warning rather than the generic one.
                case InternalElementType ie:
                    if (ie.HasRoleClassReference(replacable, false))
                    {
                        var text = new System.Text.StringBuilder();
                        text.AppendLine("The selected RoleClass is already assigned to this element.");
                        text.AppendLine("When a new assignment is made, there is a multiple reference to the same role.");
                        action.Option.AdditionalInformation = text.ToString();
                        return;
                    }
                    if (ie.HasGenericRoleClassReference(replacable))
                    {
                        var text = new System.Text.StringBuilder();
                        text.AppendLine("A generic base RoleClass from the selected RoleClass is already assigned to this element.");
                        text.AppendLine("The already assigned generic RoleClass will be obsolete if you assign a more specific RoleClass.");
                        action.Option.AdditionalInformation = text.ToString();
                        return;
                    }
                    break;
                // For classes the order is reversed: a generic base role is reported before an
                // exact reference, and an exact reference here is described as coming from an
                // inherited base class.
                case SystemUnitFamilyType suc:
                    if (suc.HasGenericRoleClassReference(replacable))
                    {
                        var text = new System.Text.StringBuilder();
                        text.AppendLine("A generic base RoleClass from the selected RoleClass is already assigned to this element.");
                        text.AppendLine("The already assigned generic RoleClass will be obsolete if you assign a more specific RoleClass.");
                        action.Option.AdditionalInformation = text.ToString();
                        return;
                    }
                    if (suc.HasRoleClassReference(replacable, false))
                    {
                        var text = new System.Text.StringBuilder();
                        text.AppendLine("The selected RoleClass is already assigned to an inherited base class.");
                        text.AppendLine("It is not needed to assign this RoleClass to the derived class too.");
                        action.Option.AdditionalInformation = text.ToString();
                        return;
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Removes a mirror option unless source and target sit in equal containing classes and
        /// equal library types, and unless the source is itself a mirror with a master.
        /// </summary>
        internal static void CheckValidMirror(CAEXWrapper sourceCAEX, CAEXWrapper targetCAEX, PasteActionList allowedOptions, PasteAction action)
        {
            if (!Restrictions.ContainingClassesAreEqual(sourceCAEX, targetCAEX))
            {
                allowedOptions.Remove(action);
                return;
            }
            if (!Restrictions.ContainingLibraryTypesAreEqual(sourceCAEX, targetCAEX))
            {
                allowedOptions.Remove(action);
                return;
            }
            switch (sourceCAEX)
            {
                // && binds tighter than ||, so the guard reads (IsMirror and Master set) or
                // (AttributeType in a CAEX 2.15 document). Because the case pattern is IMirror,
                // the second part only applies to attribute types that implement IMirror.
                case IMirror m when m.IsMirror && m.Master != null || sourceCAEX is AttributeType && sourceCAEX.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15:
                    allowedOptions.Remove(action);
                    break;
            }
        }

        /// <summary>
        /// Builds the list of options for one drop and filters it by type-specific rules.
        /// notAllowedActions only ever receives internal-link options that Restrictions rejected,
        /// with their reason in AdditionalInformation.
        /// </summary>
        internal static PasteActionList GetActions(CAEXWrapper caexObject, AMLNodeViewModel sourceNode, AMLNodeViewModel targetNode, out PasteActionList notAllowedActions)
        {
            // A drop from a tree node uses that node's object; otherwise the CAEX object passed in
            // directly, for example from the clipboard, is used.
            var sourceCAEX = sourceNode?.CAEXObject ?? caexObject;
            notAllowedActions = new PasteActionList(Enumerable.Empty<PasteAction>());
            // A missing target and a drop onto itself both return a list built from a null action,
            // while an unknown tag pair returns an empty list.
            if (targetNode == null) return new PasteActionList((PasteAction)null);

            // Library tree nodes can have no object of their own, so the object of the library's
            // root node is used instead.
            var targetCAEX = targetNode.CAEXObject ?? (targetNode as AMLLibraryViewModel)?.Root.CAEXObject;
            if (targetCAEX == sourceCAEX) return new PasteActionList((PasteAction)null);

            var key = (sourceCAEX.TagName, targetCAEX.TagName);
            if (!ElementPasteActions.TryGetValue(key, out var list)) return new PasteActionList(Enumerable.Empty<PasteAction>());
            // Each option is copied again so that the removals, dialogs and names set below change
            // only this drop's list and not the static table.
            PasteActionList actions = new(list.Select(o => o.Copy()));
            // The default is the table option marked IsSelected, or else the table's
            // DefaultAction. Its index in the table picks the matching copy, since the copies are
            // different objects; an index that matches nothing yields null through
            // ElementAtOrDefault.
            actions.DefaultAction = actions.ElementAtOrDefault(list.IndexOf(list.FirstOrDefault(o => o.Option.IsSelected) ?? list.DefaultAction));
            // Iterates over a snapshot because options are removed from actions inside the loop.
            foreach (var action in actions.ToList())
            {
                if (action.Paste == CreateDerivedClass) 
                {
                    action.Option.HasEditableName = true;
                    continue; 
                }

                // Updating an instance only makes sense when the target already references this
                // exact source class. Every other target drops the option.
                if (action.Paste == UpdateAMLInstance)
                {
                    switch (targetCAEX)
                    {
                        case InternalElementType ie when sourceCAEX.Equals(ie.Reference):
                        case ExternalInterfaceType i when sourceCAEX.Equals(i.Reference):
                        case AttributeType a when sourceCAEX.Equals(a.Reference):
                        case RoleRequirementsType rr when sourceCAEX.Equals(rr.RoleClass):
                            continue;
                        default:
                            actions.Remove(action);
                            continue;
                    }
                }
                // Instance creation is kept when at least one instance tag of the source can be
                // added. For a RoleClass onto an InternalElement, the option stays if either a
                // RoleRequirements or a SupportedRoleClass is allowed.
                if (action.Paste == CreateInstanceFromSource || action.Paste == ReplaceInstance)
                {
                    // Every table entry that uses these delegates has a source tag that is a key
                    // of ClassInstanceRelations, so the lookup returns the comma-joined instance
                    // tags.
                    var instanceInfo = ClassInstanceRelations[sourceCAEX.TagName].Split(',');
                    if (instanceInfo.All(name => !Restrictions.CanAddNewObject(sourceCAEX, targetCAEX, name, targetNode.Parent?.CAEXObject, null, AMLConfig.ResolveExternals)))
                    {
                        actions.Remove(action);
                    }
                    else
                    {
                        // AutomationML 2, 7.3.4
                        // System unit class can contain only one role reference to each generalization class of this role.
                        if (sourceCAEX is RoleFamilyType && action.Paste == ReplaceInstance && targetCAEX is SystemUnitClassType suc && suc.RoleReferences.Count() > 1)
                        {
                            actions.Remove(action);
                        } 
                        else if (sourceCAEX is RoleFamilyType roleClass)
                        {
                            // A SystemUnitClass that already lists this exact role as supported
                            // role class loses the option, so the same role is not added twice.
                            if(targetCAEX is SystemUnitFamilyType suClass && suClass.SupportedRoleClass.Any(r => r.RoleClass == roleClass))
                            {
                                actions.Remove(action);
                            } 
                            else if (targetCAEX is SystemUnitClassType sucTarget)
                            {
                                // The role dialog lets the user pick which role attributes and
                                // interfaces to copy; CreateInstanceFromSource and
                                // ProcessSupportedRoleClass read these choices later.
                                action.Option.OptionalDialog = new PasteRoleClassDialogViewModel(action.Option, roleClass, sucTarget, true);
                            }
                        } 
                        else if (sourceCAEX is SystemUnitFamilyType sufElement && targetCAEX is IInternalElementContainer && InstanciateRolereferenceDialogViewModel.ShowInstanciateRolereferenceDialog(sufElement))
                        {
                            action.Option.OptionalDialog = new InstanciateRolereferenceDialogViewModel(sufElement);
                        }
                    }
                    // In a CAEX 3 document a new InternalElement can optionally get a unique name,
                    // so the uniqueness choice is offered.
                    if (instanceInfo.Contains("InternalElement") && MainViewModel.Instance.DocumentExists_CAEX3)
                    {
                        action.Option.IsOptionalUnique = true;
                    }
                }
                else if (action.Paste == CopySourceToTarget)
                {
                    // The copy is proposed with the source's own name; the user may edit it
                    // because copyAction has an editable name.
                    action.Option.DefaultName = sourceCAEX.Name();
                    if (!Restrictions.CanAddNewObject(sourceCAEX, targetCAEX, sourceCAEX.TagName, targetNode.Parent?.CAEXObject, null, AMLConfig.ResolveExternals))
                    {
                        actions.Remove(action);
                    }
                    else if (!Restrictions.CanAddMirror(sourceCAEX, targetCAEX))
                    {
                        actions.Remove(action);
                    } 
                    else
                    {
                        if (sourceCAEX.TagName == "InternalElement" && MainViewModel.Instance.DocumentExists_CAEX3)
                        {
                            action.Option.IsOptionalUnique = true;
                        }
                        // The include-subclasses dialog appears when a class is copied next to
                        // another class of the same wrapper type or into its own library kind, for
                        // example a SystemUnitFamilyType into a SystemUnitClassLib.
                        if (sourceCAEX is IClassWithBaseClassReference classRef && (sourceCAEX.GetType() == targetCAEX.GetType() || IsLibrary(targetCAEX, sourceCAEX)))
                        {
                            action.Option.OptionalDialog = new PasteAnyClassDialogViewModel(action.Option, classRef);
                        }
                    }
                }
                else if (action.Paste == CreateAMLobject)
                {
                    // Example: a RoleClass on an InstanceHierarchy gives "InternalElement", and on
                    // a SystemUnitClassLib gives "SystemUnitClass"; other targets fall back to the
                    // source tag.
                    var objectTag = AMLObjectInstance(targetCAEX.TagName, sourceCAEX.TagName);
                    if (objectTag == "InternalElement" && MainViewModel.Instance.DocumentExists_CAEX3)
                    {
                        action.Option.IsOptionalUnique = true;
                    }
                    // When grouping into an AML group, a group element or a role derived from the
                    // group role skips the dialog and restriction checks below and always keeps
                    // the option.
                    if (targetCAEX is InternalElementType ie && ie.IsAMLGroup())
                    {
                        if (sourceCAEX is InternalElementType sourceIE && sourceIE.IsAMLGroup()) continue;
                        if (sourceCAEX is RoleFamilyType sourceRF && sourceRF.ClassIsDerivedFrom(GROUP_ROLE_CLASS) == true) continue;
                    }
                    if(sourceCAEX is RoleFamilyType role)
                    {
                        // For library or hierarchy targets the dialog is given a freshly created
                        // placeholder object of the kind that will be built, because no real
                        // object exists yet.
                        action.Option.OptionalDialog = targetCAEX switch
                        {
                            SystemUnitClassType suc => new PasteRoleClassDialogViewModel(action.Option, role, suc),
                            InstanceHierarchyType ih => new PasteRoleClassDialogViewModel(action.Option, role, ih.CAEXDocument.Create<InternalElementType>()),
                            SystemUnitClassLibType suclib => new PasteRoleClassDialogViewModel(action.Option, role, suclib.CAEXDocument.Create<SystemUnitFamilyType>()),
                            _ => action.Option.OptionalDialog,
                        };
                    }
                    if (!Restrictions.CanAddNewObject(sourceCAEX, targetCAEX, objectTag, targetNode.Parent?.CAEXObject, null, AMLConfig.ResolveExternals))
                    {
                        actions.Remove(action);
                    } 
                    else
                    {
                        // Facet roles are only allowed to create objects under a SystemUnitClass
                        // target.
                        if (sourceCAEX is RoleFamilyType sourceRF)
                        {
                            if (sourceRF.ClassIsDerivedFrom(FACET_ROLE_CLASS) == true && targetCAEX is not SystemUnitClassType)
                            {
                                actions.Remove(action);
                            }
                        }
                    }
                }
                else if (action.Paste == CreateInternalElementWithRoleRequirement)
                {
                    var objectTag = AMLObjectInstance(targetCAEX.TagName, sourceCAEX.TagName);
                    if (objectTag == "InternalElement" && MainViewModel.Instance.DocumentExists_CAEX3)
                    {
                        action.Option.IsOptionalUnique = true;
                    }

                    if (targetCAEX is InternalElementType ie && ie.IsAMLGroup())
                    {
                        if (sourceCAEX is InternalElementType sourceIE && sourceIE.IsAMLGroup()) continue;
                        if (sourceCAEX is RoleFamilyType sourceRF && sourceRF.ClassIsDerivedFrom(GROUP_ROLE_CLASS) == true) continue;
                    }
                    if (!Restrictions.CanAddNewObject(sourceCAEX, targetCAEX, objectTag, targetNode.Parent?.CAEXObject, null, AMLConfig.ResolveExternals))
                    {
                        actions.Remove(action);
                    }
                    else
                    {
                        if (sourceCAEX is RoleFamilyType sourceRF)
                        {
                            if(targetCAEX is SystemUnitFamilyType suf)
                            {
                                // The dialog is given an instance created from the target class,
                                // with the flag set to true.
                                action.Option.OptionalDialog = new PasteRoleClassDialogViewModel(action.Option, sourceRF, suf.CreateClassInstance(targetCAEX.CAEXDocument), true);
                            } 
                            else if (sourceRF.ClassIsDerivedFrom(FACET_ROLE_CLASS) == true)
                            {
                                if (targetCAEX is not SystemUnitClassType)
                                {
                                    actions.Remove(action);
                                }
                            }
                        }
                    }
                }
                else if (action.Paste == MirrorSourceOnTarget)
                {
                    // A mirror that cannot be added normally is still allowed into an AML group
                    // target, as long as no group member already mirrors this master ID.
                    if (!Restrictions.CanAddNewObject(sourceCAEX, targetCAEX, sourceCAEX.TagName, targetNode.Parent?.CAEXObject, null, AMLConfig.ResolveExternals))
                    {
                        var group = new AMLGroup(targetCAEX.Node);
                        if(sourceCAEX is InternalElementType master && master != null && group.IsGroup && group.InternalElement.All(mi => mi.MasterID != master.ID))
                        {
                            CheckValidMirror(sourceCAEX, targetCAEX, actions, action);
                        }
                        else
                        {
                            actions.Remove(action);
                        }
                    }
                    else
                    {
                        CheckValidMirror(sourceCAEX, targetCAEX, actions, action);
                    }
                    if (sourceCAEX.TagName == "InternalElement" && MainViewModel.Instance.DocumentExists_CAEX3)
                    {
                        action.Option.IsOptionalUnique = true;
                    }
                }
                else if (action.Paste == CreateInternalLink)
                {
                    // A rejected link is not silently dropped: it moves to notAllowedActions and
                    // carries the restriction's reason text, so the caller can show why linking is
                    // refused.
                    if (!Restrictions.CanLinkInterfaces(sourceCAEX, targetCAEX, out var info, false))
                    {
                        actions.Remove(action);
                        notAllowedActions.Add(action);
                        action.Option.AdditionalInformation = info;
                        continue;
                    }
                    // The text is cleared for allowed links so a reason from an earlier check is
                    // not shown.
                    action.Option.AdditionalInformation = "";
                }
                else if (action.Paste == MoveSourceToTarget)
                {
                    // The source's parent is passed as well because a move detaches the source
                    // from its current container.
                    if (!Restrictions.CanMove(sourceCAEX, targetCAEX, targetNode.Parent?.CAEXObject, sourceNode?.Parent?.CAEXObject, AMLConfig.ResolveExternals))
                    {
                        actions.Remove(action);
                    }
                }
                else if(action.Paste == AddReferenceToSource)
                {
                    if(!Restrictions.CanAddReferenceToSource(sourceCAEX, targetCAEX))
                    {
                        actions.Remove(action);
                    }
                }
                else if (action.Paste == CreateVersionFromClass)
                {
                    _ = (sourceCAEX as CAEXBasicObject)?.Version;
                    // The version editor starts from the source object, and the new version keeps
                    // the source's name by default.
                    action.Option.EditedVersion = new Aml.Editor.ViewModels.Dialogs.VersionEditViewModel(sourceCAEX as CAEXObject);
                    action.Option.DefaultName = (sourceCAEX as CAEXObject)?.Name;
                }
                else if (action.Paste == CreateMappingReference)
                {
                    if(!Restrictions.CanAddMapping(sourceCAEX, targetCAEX))
                    {
                        actions.Remove(action);
                    }
                }
            }
            return actions;
        }

        /// <summary>
        /// True when the target is the library kind that holds the source's class kind. For
        /// example, a RoleFamilyType source and a RoleClassLibType target give true, while a
        /// RoleFamilyType and a SystemUnitClassLibType give false.
        /// </summary>
        private static bool IsLibrary(CAEXWrapper targetCAEX, CAEXWrapper sourceCAEX)
        {
            return targetCAEX switch
            {
                SystemUnitClassLibType => sourceCAEX is SystemUnitFamilyType,
                InterfaceClassLibType => sourceCAEX is InterfaceFamilyType,
                RoleClassLibType => sourceCAEX is RoleFamilyType,
                AttributeTypeLibType => sourceCAEX is AttributeFamilyType,
                _ => false,
            };
        }

        /// <summary>
        /// Adds a dropped role attribute or interface to an attribute or interface mapping element,
        /// but only when the mapping element sits inside a MappingType.
        /// </summary>
        private static void CreateMappingReference(CAEXWrapper source, AMLNodeViewModel target, PasteAction action)
        {
            // source is attribute or externalinterface
            var caexSource = source as CAEXObject;
            // target is mapping
            var caexTarget = target.CAEXNode.CreateCAEXWrapper() as CAEXBasicObject;
            if (caexSource == null || caexTarget == null) return;
            // If the source already appears on the system unit class side of the mapping, it
            // becomes that side's element; if it is on the role side, it becomes the role element;
            // otherwise a new role element is added when Restrictions allows it.
            switch (caexTarget)
            {
                case MappingElementType<AttributeType> attributeMapping when caexTarget.CAEXParent is MappingType:
                    if (!(caexSource is AttributeType a)) break;
                    if (attributeMapping.SystemUnitClassMappingElements.Any(r => r.Attribute != null && r.Attribute.Equals(caexSource)))
                    {
                        attributeMapping.SystemUnitClassElement = a;
                    }
                    else if (attributeMapping.RoleClassMappingElements().Any(r => r.Attribute != null && r.Attribute.Equals(caexSource)))
                    {
                        attributeMapping.RoleClassElement = a;
                    } else
                    {
                        if (!Restrictions.CanAddRoleAttributeToAttributeTypeMapping(caexSource, caexTarget)) break;
                        attributeMapping.AddRoleClassElement(a);
                    }
                    break;
                case MappingElementType<ExternalInterfaceType> interfaceMapping when caexTarget.CAEXParent is MappingType:
                    if (!(caexSource is ExternalInterfaceType i)) break;
                    if (interfaceMapping.SystemUnitClassMappingElements.Any(r => r.Interface != null && r.Interface.Equals(caexSource)))
                    {
                        interfaceMapping.SystemUnitClassElement = i;
                    }
                    else if (interfaceMapping.RoleClassMappingElements().Any(r => r.Interface != null && r.Interface.Equals(caexSource)))
                    {
                        interfaceMapping.RoleClassElement = i;
                    }
                    else
                    {
                        if (!Restrictions.CanAddRoleInterfaceToInterfaceTypeMapping(caexSource, caexTarget)) break;
                        interfaceMapping.AddRoleClassElement(i);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Makes the target derive from or instantiate the source by writing the source's path into
        /// the target's base class, base system unit or attribute type reference.
        /// </summary>
        internal static void AddReferenceToSource(CAEXWrapper source, AMLNodeViewModel target, PasteAction action = null)
        {
            var caexSource = source as CAEXObject;
            var caexTarget = target.CAEXNode.CreateCAEXWrapper() as CAEXBasicObject;
            if (caexSource == null || caexTarget == null) return;
            // A source from an external document is written as alias@path, so the reference can be
            // resolved through the external reference alias.
            var path = MainViewModel.ReferenceResolverService.IsExternal(MainViewModel.Instance.CAEXDocument, caexSource.Node, out var alias, out _) ? alias + "@" + caexSource.CAEXPath() : caexSource.CAEXPath();
            switch (caexTarget)
            {
                case SystemUnitFamilyType suc:
                    suc.RefBaseClassPath = path;
                    break;
                case InterfaceFamilyType ic:
                    ic.RefBaseClassPath = path;
                    break;
                case RoleFamilyType rc:
                    rc.RefBaseClassPath = path;
                    break;
                case AttributeFamilyType at:
                    at.RefAttributeType = path;
                    break;
                case InternalElementType ie:
                    ie.RefBaseSystemUnitPath = path;
                    break;
                case ExternalInterfaceType ei:
                    ei.RefBaseClassPath = path;
                    break;
                case AttributeType at:
                    at.RefAttributeType = path;
                    break;
                default:
                    break;
            }
            // The cast gives null for targets that are not IClassWithBaseClassReference, and
            // CheckPathReference returns at once in that case.
            CheckPathReference(caexTarget as IClassWithBaseClassReference, caexSource);
        }

        /// <summary>
        /// Chooses the tag of the object CreateAMLobject will build for a target: hierarchy or
        /// element targets get an InternalElement, class library or class targets a
        /// SystemUnitClass.
        /// </summary>
        private static string AMLObjectInstance(string targetTag, string sourceTag)
        {
            return targetTag switch
            {
                "InstanceHierarchy" or "InternalElement" => "InternalElement",
                "SystemUnitClassLib" or "SystemUnitClass" => "SystemUnitClass",
                _ => sourceTag,
            };
        }

        /// <summary>
        /// Repoints CAEX path references inside a copied object that still name the original
        /// object. Each reference's path is rewritten so that the segment naming the original gets
        /// the copy's name instead.
        /// </summary>
        internal static void ChangeReferences(CAEXObject copiedObject, CAEXBasicObject originalObject)
        {
            foreach (var refGroup in ServiceLocator.QueryService.AllElementsWithCAEXPathReference(copiedObject))
            {
                var subPath = refGroup.Key.PathNameArray(originalObject.CAEXSchema());
                var root = originalObject.CAEXDocument.FindByPath(refGroup.Key, true);
                foreach (var reference in refGroup)
                {
                    CAEXObject current = root;
                    // Walks from the last path segment upward, starting at the element the path
                    // resolves to. For example, with key "Lib/A/B", original A and copy "A_1": i=2
                    // matches B and moves to A, i=1 matches the original, so the value becomes
                    // "Lib/A_1/B".
                    for (var i = subPath.Length - 1; i >= 0; i--)
                    {
                        // A segment whose name does not match the current element is skipped
                        // without moving up, so the walk only advances on matching names.
                        if (current?.Name != subPath[i]) continue;
                        if (current == originalObject)
                        {
                            string[] newValue = subPath.ToArray();
                            newValue[i] = copiedObject.Name;
                            reference.SetValue(newValue.CAEXPath(originalObject.CAEXSchema()));
                            break;
                        }
                        current = current?.CAEXParent as CAEXObject;
                    }
                }
            }
        }

        /// <summary>
        /// The semantic reference value is "AMLID:" followed by the option's edited name and is
        /// stored on the target attribute type inside its own transaction.
        /// </summary>
        private static void AddSemanticReference(CAEXWrapper source, AMLNodeViewModel target, PasteAction action)
        {
            MainViewModel.BeginTransaction("Add Semantic Reference");
            (target.CAEXObject as AttributeTypeType).New_RefSemantic("AMLID:" + action.Option.EditedName);
            MainViewModel.EndTransaction();
        }

        /// <summary>
        /// Imports a copy of the source under the target; the target may be a library tree whose
        /// root object stands in for the node.
        /// </summary>
        private static void CopySourceToTarget(CAEXWrapper source, AMLNodeViewModel target, PasteAction action)
        {
            var caexSource = source as CAEXBasicObject;
            var caexTarget = (target.CAEXObject ?? (target as AMLTreeViewModel)?.Root.CAEXObject) as CAEXBasicObject;
            if (caexSource == null || caexTarget == null) return;
            // Libraries are always copied with their content; classes include subclasses only when
            // the copy dialog's checkbox was ticked.
            var includeSubclass = (action.Option.OptionalDialog as PasteAnyClassDialogViewModel)?.IncludeSubclass == true || source is ICAEXLibrary;
            string editedName = null;
            // Only named objects (CAEXObject) take the edited name; any other object keeps what
            // Import gives it.
            if (!string.IsNullOrEmpty(action.Option.EditedName) && caexSource is CAEXObject)
            {
                editedName = action.Option.EditedName;
            }
            // The unique-name service is suspended when the user did not ask for unique names, and
            // it is resumed after the import. The static UniqueName flag is set only around the
            // import and then reset to false.
            if (!action.Option.MakeUnique)
            {
                MainViewModel.UniqueNameService.Suspend();
            }
            NamedElementSequence.UniqueName = action.Option.MakeUnique;
            caexTarget.Import(caexSource, editedName, includeSubclass);
            MainViewModel.UniqueNameService.Resume();
            NamedElementSequence.UniqueName = false;
        }

        /// <summary>
        /// Creates a new SystemUnitClass or InternalElement for a role drop and attaches the role.
        /// Only RoleClass sources produce an object; for any other source nothing is inserted.
        /// </summary>
        private static void CreateAMLobject(CAEXWrapper source, AMLNodeViewModel target, PasteAction action)
        {
            var caexSource = source as CAEXBasicObject;
            var caexTarget = target.CAEXNode.CreateCAEXWrapper() as CAEXBasicObject;
            CAEXObject caexNew = null;
            if (caexSource == null || caexTarget == null) return;
            switch (caexTarget)
            {
                case SystemUnitFamilyType or SystemUnitClassLibType:
                    caexNew = caexTarget.CAEXDocument().Create<SystemUnitFamilyType>();
                    break;
                case InternalElementType or InstanceHierarchyType:
                    caexNew = caexTarget.CAEXDocument().Create<InternalElementType>();
                    break;
            }
            // The edited name is applied before insertion, so unique naming, if enabled, acts on
            // the user's name.
            if (caexNew != null && !string.IsNullOrEmpty(action.Option.EditedName))
            {
                caexNew.Name = action.Option.EditedName;
            }
            switch (caexNew)
            {
                case InternalElementType ie:
                    switch (caexSource)
                    {
                        case RoleFamilyType rfSource:
                            {
                                MainViewModel.BeginTransaction(AML_ACTION);
                                if (!action.Option.MakeUnique)
                                {
                                    MainViewModel.UniqueNameService.Suspend();
                                }
                                NamedElementSequence.UniqueName = action.Option.MakeUnique;
                                // The role requirement is built from the source role and placed
                                // inside the new element before the element is inserted into the
                                // target.
                                var role = rfSource.CreateClassInstance(caexTarget.CAEXDocument);
                                caexNew.Insert(role, true);
                                caexTarget.Insert(caexNew);
                                // Role attributes and interfaces are copied onto the element only
                                // if the dialog asked for a role requirement.
                                var addRoleRequirements = (action.Option.OptionalDialog as PasteRoleClassDialogViewModel);
                                if (addRoleRequirements is not null
                                    && addRoleRequirements.AddRoleRequirement)
                                {
                                    ProcessRoleRequirements(ie, role, addRoleRequirements);
                                }
                                MainViewModel.UniqueNameService.Resume();
                                NamedElementSequence.UniqueName = false;
                                MainViewModel.EndTransaction();
                                break;
                            }
                        default:
                            break;
                    }
                    break;
                case SystemUnitFamilyType suc:
                    switch (caexSource)
                    {
                        case RoleFamilyType role:
                            {
                                MainViewModel.BeginTransaction(AML_ACTION);
                                if (!action.Option.MakeUnique)
                                {
                                    MainViewModel.UniqueNameService.Suspend();
                                }
                                NamedElementSequence.UniqueName = action.Option.MakeUnique;
                                // The new class gets the role as a supported role class. The
                                // dialog's attribute and interface choices are then applied to the
                                // class.
                                suc.SupportedRoleClass.Append().RoleClass = role;
                                caexTarget.Insert(suc);
                                if (action.Option.OptionalDialog is PasteRoleClassDialogViewModel rod)
                                {
                                    ProcessSupportedRoleClass(suc, rod);
                                }
                                MainViewModel.UniqueNameService.Resume();
                                NamedElementSequence.UniqueName = false;
                                MainViewModel.EndTransaction();
                                break;
                            }
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Turns a dropped Attribute into a new AttributeType and inserts it under the target. If
        /// the source is not an attribute, family is null and the insert call receives null.
        /// </summary>
        private static void CreateAttributeType(CAEXWrapper source, AMLNodeViewModel target, PasteAction action)
        {
            var attribute = source as AttributeType;
            var caexTarget = target.CAEXNode.CreateCAEXWrapper() as CAEXBasicObject;
            var family = attribute?.CreateAttributeType();
            if (!string.IsNullOrEmpty(action.Option.EditedName) && family != null)
            {
                family.Name = action.Option.EditedName;
            }
            MainViewModel.BeginTransaction("Create AttributeType from Attribute");
            caexTarget?.Insert(family, true);
            MainViewModel.EndTransaction();
        }

        private static void ReplaceInstance(CAEXWrapper source, AMLNodeViewModel target, PasteAction action)
        {
        }

        /// <summary>
        /// Refreshes an instance from its class, repeating the same reference check GetActions used
        /// to offer this option, so nothing changes if the target no longer references the source.
        /// </summary>
        private static void UpdateAMLInstance(CAEXWrapper source, AMLNodeViewModel target, PasteAction action)
        {
            var instance = target?.CAEXObject as IInstance;
            if (instance == null) return;
            switch (instance)
            {
                case InternalElementType ie when source.Equals(ie.Reference):
                case AttributeType at when source.Equals(at.Reference):
                case ExternalInterfaceType ei when source.Equals(ei.Reference):
                case RoleRequirementsType rr when source.Equals(rr.RoleClass):
                    MainViewModel.BeginTransaction("Update Instance");
                    instance.UpdateInstance();
                    MainViewModel.EndTransaction();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Adds an instance of the dropped class to the target. A RoleClass gets special handling:
        /// it can become a supported role with dialog choices, or replace a generic role on a
        /// class.
        /// </summary>
        private static void CreateInstanceFromSource(CAEXWrapper source, AMLNodeViewModel target, PasteAction action)
        {
            var caexTarget = target.CAEXObject as CAEXBasicObject;
            var instantiable = source as IInstantiable;
            if (instantiable == null || caexTarget == null) return;
            if (instantiable.TagName == "RoleClass")
            {
                if(caexTarget is InternalElementType ie)
                {
                    // The role is added as a supported role class only when the dialog asks for
                    // it; otherwise the code below creates a RoleRequirements instance.
                    if (action.Option.OptionalDialog is PasteRoleClassDialogViewModel rod && rod.AddSupportedRoleClass)
                    {
                        ie.AddRoleClassReference(instantiable as RoleFamilyType, rod.AddSupportedRoleClass);
                        ProcessSupportedRoleClass(ie, rod);
                        return;
                    }
                } else if (caexTarget is SystemUnitFamilyType suf)
                {
                    var role = instantiable as RoleFamilyType;
                    // A class that already has a more generic base role gets that reference
                    // replaced by the more specific role instead of receiving a second one.
                    if (suf.HasGenericRoleClassReference(role))
                    {
                        suf.ReplaceRoleClassReference(role);
                        ProcessSupportedRoleClass(suf, (action.Option.OptionalDialog as PasteRoleClassDialogViewModel));
                        return;
                    }
                    else
                    {
                        suf.SupportedRoleClass.Append().RoleClass = role;
                        ProcessSupportedRoleClass(suf, (action.Option.OptionalDialog as PasteRoleClassDialogViewModel));
                        return;
                    }
                }
            }
            var instance = instantiable.CreateClassInstance(caexTarget.CAEXDocument);
            if (!string.IsNullOrEmpty(action.Option.EditedName) && instance is CAEXObject caexObject)
            {
                caexObject.Name = action.Option.EditedName;
            }
            if (!action.Option.MakeUnique)
            {
                MainViewModel.UniqueNameService.Suspend();
            }
            NamedElementSequence.UniqueName = action.Option.MakeUnique;
            // For a SystemUnitClass dropped as a new InternalElement, the role reference dialog is
            // applied to the new element before it is inserted.
            if (instantiable is SystemUnitFamilyType && instance is InternalElementType suc)
            {
                if (action.Option.OptionalDialog is InstanciateRolereferenceDialogViewModel ir)
                {
                    ProcessSupportedRoleClass(suc, ir);
                }
            }
            caexTarget.Insert(instance);
            // A new role requirement is given the dialog's attribute and interface choices after
            // insertion, because ProcessRoleRequirements works on the requirement's children and
            // on its parent element.
            if (instance is RoleRequirementsType rr)
            {
                ProcessRoleRequirements(caexTarget as InternalElementType, rr, action.Option.OptionalDialog as PasteRoleClassDialogViewModel);
            }
            MainViewModel.UniqueNameService.Resume();
            NamedElementSequence.UniqueName = false;
        }

        /// <summary>
        /// Applies the role reference dialog to an element created from a class. Supported roles
        /// that are not in the dialog are removed, and roles marked UseRoleRequirement are turned
        /// into role requirements.
        /// </summary>
        private static void ProcessSupportedRoleClass(InternalElementType ielement, InstanciateRolereferenceDialogViewModel ir)
        {
            // Iterates over a snapshot because references are removed inside the loop.
            foreach (var roleReference in ((SystemUnitClassType)ielement).SupportedRoleClass.ToList())
            {
                var option = ir.RoleReferences.FirstOrDefault(rr => rr.RoleClassName.Equals(roleReference.RefRoleClassPath));
                if (option == null)
                {
                    roleReference.Remove();
                }
                if (option != null && option.UseRoleRequirement)
                {
                    MappingType mappingObject = null;
                    // An existing mapping object is kept before the reference is removed; in CAEX
                    // 2.15 it is put back on the element, since that schema keeps mappings at
                    // element level.
                    if (roleReference.MappingObject != null && roleReference.MappingObject.Exists)
                    {
                        mappingObject = roleReference.MappingObject;
                    }
                    roleReference.Remove();
                    var reference = ielement.AddRoleClassReference(option.RoleClassName, true);
                    if (mappingObject != null && reference.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15)
                    {
                        ielement.Insert(mappingObject, true); 
                    }
                }
            }

            // Processing move of Mapping from SupportedRoleClass to RoleRequirements.
            if (ielement.MappingObject == null || !ielement.MappingObject.Exists) return;
            // Name mappings of supported roles that still carry a mapping are moved onto the
            // element's mapping. The per-role mapping is then deleted.
            foreach (var roleReference in ((SystemUnitClassType)ielement).SupportedRoleClass.Where(
                src => src.MappingObject != null && src.MappingObject.Exists).Select(s => s))
            {
                MoveAttributeNameMapping(ielement, roleReference);
                MoveInterfaceNameMapping(ielement, roleReference);
                roleReference.MappingObject.Remove();
            }
        }
        /// <summary>
        /// Copies each role interface named in the mapping into the element's first role
        /// requirement, renamed to "RoleName.InterfaceName", and copies the mapping so that it
        /// points to that new name.
        /// </summary>
        private static void MoveInterfaceNameMapping(InternalElementType ielement, SupportedRoleClassType roleReference)
        {
            if (roleReference.RoleClass == null) return;
            var requirements = ielement.RoleRequirements.FirstOrDefault();
            if (requirements == null) return;

            var roleInterfaces = roleReference.RoleClass.GetDerivedInterfaces(true);
            foreach (var interfaceMapping in roleReference.MappingObject.InterfaceNameMapping)
            {
                // Mappings whose role interface is missing or does not belong to the role,
                // including inherited interfaces, are skipped.
                if (interfaceMapping.RoleInterface == null || !roleInterfaces.Contains(interfaceMapping.RoleInterface)) continue;
                var interfaceObject = requirements.ExternalInterface.Insert(interfaceMapping.RoleInterface);
                interfaceObject.Name = roleReference.RoleClass.Name + "." + interfaceMapping.RoleInterfaceName;
                // The new name is written only if the mapping was actually inserted, because
                // Last() is taken to be that inserted entry.
                if (ielement.MappingObject.Insert(interfaceMapping))
                {
                    ielement.MappingObject.InterfaceNameMapping.Last().RoleInterfaceName = interfaceObject.Name;
                }
            }
        }
        /// <summary>
        /// Does the same as MoveInterfaceNameMapping for attributes: the copy is named
        /// "RoleName.AttributeName" and the element's attribute mapping is pointed at it.
        /// </summary>
        private static void MoveAttributeNameMapping(InternalElementType ielement, SupportedRoleClassType roleReference)
        {
            if (roleReference.RoleClass == null) return;
            var requirements = ielement.RoleRequirements.FirstOrDefault();
            if (requirements == null) return;

            var roleAttributes = roleReference.RoleClass.GetDerivedAttributes(true);
            foreach (var attributeMapping in roleReference.MappingObject.AttributeNameMapping)
            {
                if (!roleAttributes.Contains(attributeMapping.RoleAttribute)) continue;
                var attributeObject = requirements.Attribute.Insert(attributeMapping.RoleAttribute);
                attributeObject.Name = roleReference.RoleClass.Name + "." + attributeMapping.RoleAttribute.Name;
                if (ielement.MappingObject.Insert(attributeMapping))
                {
                    ielement.MappingObject.AttributeNameMapping.Last().RoleAttributeName = attributeObject.Name;
                }
            }
        }

        /// <summary>
        /// Adds a new child InternalElement to a SystemUnitClass and gives it the dropped role,
        /// either as a role requirement or as a supported role class. Any other source or target
        /// does nothing.
        /// </summary>
        internal static void CreateInternalElementWithRoleRequirement(CAEXWrapper source, AMLNodeViewModel target, PasteAction action)
        {
            var caexTarget = target.CAEXNode.CreateCAEXWrapper() as CAEXBasicObject;
            var instantiable = source as IInstantiable;
            if (instantiable == null || caexTarget == null)  return;
            if (instantiable.TagName != "RoleClass")  return;

            if (caexTarget is not SystemUnitFamilyType suf) return;

            MainViewModel.BeginTransaction("Create InternalElement with Role");
            if (!action.Option.MakeUnique)
            {
                MainViewModel.UniqueNameService.Suspend();
            }
            NamedElementSequence.UniqueName = action.Option.MakeUnique;
            var role = instantiable as RoleFamilyType;
            // Both branches give the edited name: when it equals the default name, the default is
            // the same string.
            string newname = action.Option.DefaultName == action.Option.EditedName ? action.Option.DefaultName : action.Option.EditedName;
            var ielement = suf.InternalElement.Append(newname);

            bool isRoleRequirement = true;
            IObjectWithRoleReference reference;
            // Without a dialog, or when the dialog does not ask for a role requirement, the role
            // is attached as a supported role class.
            if (action.Option.OptionalDialog is PasteRoleClassDialogViewModel ro && ro.AddRoleRequirement)
            {
                isRoleRequirement = ro.AddRoleRequirement;
                if (isRoleRequirement)
                {
                    reference = role?.CreateClassInstance(caexTarget.CAEXDocument);
                    if (reference != null)
                    {
                        ielement.Insert(reference as RoleRequirementsType, true);
                    }
                } else {
                    reference = ielement.AddRoleClassReference(role, true, true);
                }
            }
            else
            {
                isRoleRequirement = false;
                reference = ielement.AddRoleClassReference(role, false, true);
            }
            // Without a role dialog there are no attribute or interface choices to apply, so the
            // unique-name state and the transaction are closed here.
            if (action.Option.OptionalDialog is not PasteRoleClassDialogViewModel rod)
            {
                MainViewModel.UniqueNameService.Resume();
                NamedElementSequence.UniqueName = false;
                MainViewModel.EndTransaction();
                return;
            }
            if(isRoleRequirement)
            {
                ProcessRoleRequirements(ielement, reference as RoleRequirementsType, rod);
            } 
            else
            {
                ProcessSupportedRoleClass(ielement, rod);
            }
            MainViewModel.UniqueNameService.Resume();
            NamedElementSequence.UniqueName = false;
            MainViewModel.EndTransaction();
        }

        /// <summary>
        /// Creates an InternalLink between two different interfaces. The name falls back to "Link"
        /// only when EditedName is null; an empty name is passed on unchanged.
        /// </summary>
        private static void CreateInternalLink(CAEXWrapper source, AMLNodeViewModel target, PasteAction action)
        {
            var caexSource = source as ExternalInterfaceType;
            var caexTarget = target.CAEXNode.CreateCAEXWrapper() as ExternalInterfaceType;
            if (caexSource == null || caexTarget == null || caexSource == caexTarget) return;
            if (!action.Option.MakeUnique)
            {
                MainViewModel.UniqueNameService.Suspend();
            }
            NamedElementSequence.UniqueName = action.Option.MakeUnique;
            InternalLinkType.New_InternalLink(caexSource, caexTarget, action.Option.EditedName ?? "Link");
            MainViewModel.UniqueNameService.Resume();
            NamedElementSequence.UniqueName = false;
        }

        /// <summary>
        /// Turns a dropped InternalElement into a SystemUnitClass template and inserts it under the
        /// target within one transaction.
        /// </summary>
        private static void CreateSystemUnitClass(CAEXWrapper source, AMLNodeViewModel target, PasteAction action)
        {
            var internalElement = source as InternalElementType;
            var caexTarget = target.CAEXNode.CreateCAEXWrapper() as CAEXBasicObject;
            var suc = internalElement?.CreateSystemUnitClass();
            if (!string.IsNullOrEmpty(action.Option.EditedName) && suc != null)
            {
                suc.Name = action.Option.EditedName;
            }
            MainViewModel.BeginTransaction("Create SystemUnitClass from InternalElement");
            caexTarget?.Insert(suc, true);
            MainViewModel.EndTransaction();
        }

        /// <summary>
        /// Appends a new class to the target container that inherits from the source, with a fresh
        /// GUID and an optional edited name. The first container interface the target matches
        /// decides the class kind, and a source of another kind adds nothing.
        /// </summary>
        private static void CreateDerivedClass(CAEXWrapper source, AMLNodeViewModel target, PasteAction action)
        {
            void ChangeName(CAEXObject caexObject)
            {
                if (!string.IsNullOrEmpty(action.Option.EditedName))
                {
                    caexObject.Name = action.Option.EditedName;
                }
            }
            var source1 = source as CAEXObject;
            var target1 = target.CAEXObject as CAEXObject;
            MainViewModel.BeginTransaction("Create Derivation");
            if (!action.Option.MakeUnique)
            {
                MainViewModel.UniqueNameService.Suspend();
            }
            NamedElementSequence.UniqueName = action.Option.MakeUnique;

            switch (target1)
            {
                case ISystemUnitClassContainer container:
                    if (source1 is SystemUnitFamilyType sufSource)
                    {
                        var sufTarget = container.SystemUnitClass.Append();
                        sufTarget.BaseClass = sufSource;
                        sufTarget.ID = CAEXObject.NewGUID;
                        CheckPathReference(sufTarget, sufSource);
                        ChangeName(sufTarget);
                    }
                    break;
                case IAttributeTypeContainer container:
                    if (source1 is AttributeFamilyType attSource)
                    {
                        var attTarget = container.AttributeType.Append();
                        attTarget.BaseClass = attSource;
                        attTarget.ID = CAEXObject.NewGUID;
                        // Derived attribute types also take over the source's data type.
                        attTarget.AttributeDataType = attSource.AttributeDataType;
                        CheckPathReference(attTarget, attSource);
                        ChangeName(attTarget);
                    }
                    break;
                case IRoleClassContainer container:
                    if (source1 is RoleFamilyType roleSource)
                    {
                        var roleTarge = container.RoleClass.Append();
                        roleTarge.BaseClass = roleSource;
                        roleTarge.ID = CAEXObject.NewGUID;
                        CheckPathReference(roleTarge, roleSource);
                        ChangeName(roleTarge);
                    }
                    break;
                case IInterfaceClassContainer container:
                    if (source1 is InterfaceFamilyType interSource)
                    {
                        var interTarget = container.InterfaceClass.Append();
                        interTarget.BaseClass = interSource;
                        interTarget.ID = CAEXObject.NewGUID;
                        CheckPathReference(interTarget, interSource);
                        ChangeName(interTarget);
                    }
                    break;
            }

            MainViewModel.UniqueNameService.Resume();
            NamedElementSequence.UniqueName = false;
            MainViewModel.EndTransaction();

        }

        /// <summary>
        /// Adds the alias of an external source to an unresolvable base class reference and warns if the reference stays invalid.
        /// </summary>
        /// <param name="amlObject">The object to check the reference of.</param>
        /// <param name="caexSource">The base class the reference points to.</param>
        private static void CheckPathReference(IClassWithBaseClassReference amlObject, CAEXObject caexSource)
        {
            if (amlObject == null) return;
            // A reference that resolves needs no change.
            var target = amlObject.CAEXDocument().FindByPath(amlObject.RefBaseClassPath, true);
            if (target != null) return;
            string alias;
            // For an external source whose reference has no alias yet, the alias is prefixed and
            // the lookup is tried again; a reference that already carries an alias is left as it
            // is.
            if (ServiceLocator.ExternalReferenceResolverService?.IsExternal(MainViewModel.Instance.CAEXDocument, caexSource.Node, out alias, out _) == true)
            {
                var aliasFromReference = CAEXPathBuilder.AliasFromReference(amlObject.RefBaseClassPath, amlObject.CAEXSchema());
                if (string.IsNullOrEmpty(aliasFromReference))
                {
                    amlObject.RefBaseClassPath = ClassReferenceWithAlias.ClassReference(amlObject.RefBaseClassPath, alias);
                    target = amlObject.CAEXDocument().FindByPath(amlObject.RefBaseClassPath, true);
                }
            }
            if (target == null)
            {
                MessageBox.Show("Failed to create a valid base class referenc", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Creates a new version of a class or library: either a copy in the target or, when source
        /// and target are the same object, the object itself. The new version gets the edited
        /// version number, its old revisions are removed, and revision entries connect the old and
        /// the new version.
        /// </summary>
        private static void CreateVersionFromClass(CAEXWrapper source, AMLNodeViewModel target, PasteAction action)
        {
            // Copy version, delete following revisions, add new revision and select new version
            var caexSource = source as CAEXObject;
            string externalAlias = string.Empty;
            if (caexSource == null) return;
            var caexTarget = (target.CAEXObject ?? (target as AMLTreeViewModel)?.Root.CAEXObject) as CAEXBasicObject;
            var isExternal = MainViewModel.ReferenceResolverService.IsExternal(MainViewModel.Instance.CAEXDocument, caexSource.Node, out var aliasSource, out _);
            var sourcePath = caexSource.CAEXPath();
            var targetPath = (caexTarget as CAEXObject)?.CAEXPath();
            if (isExternal)
            {
                // When the source is external and the open file is "newfile.aml", the source
                // document is saved under a file name built from its name and the new version. A
                // failed save aborts before any transaction is opened.
                if (MainViewModel.Instance.FilePath == "newfile.aml")
                {
                    var model = new AMLFileMetaModel(caexSource.CAEXFile().FileName);
                    model.Version = action.Option.EditedVersion.NewVersion;
                    if (!MainViewModel.Instance.SaveAMLFile(model.FileNameFromParts + ".aml", caexSource.CAEXDocument, null))
                    {
                        return;
                    }
                    externalAlias = model.AliasNameFromParts;
                }
                // An external source is edited in its own document, so the transaction is opened
                // on that document.
                MainViewModel.BeginTransaction("Create Version", caexSource.CAEXDocument);
            } else
            {
                MainViewModel.BeginTransaction("Create Version");
            }

            CAEXObject newObject;
            if(sourcePath == targetPath)
            {
                // Create new Version for Source or Target, Target is parent in that case (Source === Target)
                newObject = caexTarget as CAEXObject;
            } else
            {
                // Add the New Version to Target
                newObject = caexTarget?.Import(caexSource, action.Option.EditedName, true) as CAEXObject;
            }
            
            // A failed import still closes the transaction that was opened above.
            if(newObject == null)
            {
                MainViewModel.EndTransaction();
                return;
            }
            
            newObject.Version = action.Option.EditedVersion.NewVersion;
            // The new version starts with a clean history: each revision copied from the source is
            // removed, and one revision for now and the current user is added.
            newObject.Descendants<RevisionType>().ToList().ForEach(r => r.Remove());
            var newRev = newObject.New_Revision(DateTime.Now, Environment.UserName);
            
            // The source is marked with a revision that points to the new version, unless the
            // source is external and the option is the optional extension.
            if (!isExternal || !action.Option.IsExtension)
            {
                if(isExternal)
                {
                    // The external library refers back to the working file through a relative
                    // "../filename" path, and the reference is added only if no existing one uses
                    // that exact path.
                    var pathFromExternal = @"../" + System.IO.Path.GetFileName(MainViewModel.Instance.FilePath);
                    if (caexSource.CAEXDocument.CAEXFile.ExternalReference.All(e => e.Path != pathFromExternal))
                    {
                        var reference = caexSource.CAEXDocument.CAEXFile.ExternalReference.Append(new[]
                        {
                            ("Alias", (object)externalAlias),
                            ("Path", pathFromExternal)
                        });
                        reference.MakeVersionReference();
                        externalAlias = reference.Alias;
                    }
                    else
                    {
                        externalAlias = caexSource.CAEXDocument.CAEXFile.ExternalReference.FirstOrDefault(e => e.PathAreEqual(pathFromExternal))?.Alias;
                    }

                    if (newObject is IClassWithBaseClassReference)
                    {
                        // A copied class in the working file gets a new ID, so it can be told
                        // apart from the class in the external library.
                        newObject.AssignNewGuidAsID(false);
                    }
                }
                // Without an alias the new version is recorded by its CAEX path; with one, by its
                // external path through that alias.
                caexSource.New_Revision(DateTime.Now, Environment.UserName).NewVersion = string.IsNullOrEmpty(externalAlias) ? newObject.CAEXPath() : newObject.ExternalPath(externalAlias);
            }
            if(isExternal)
            {
                newRev.OldVersion = $"{aliasSource}@{caexSource.CAEXPath()}";
            } else
            {
                newRev.OldVersion = caexSource.CAEXPath();
            }
            MainViewModel.EndTransaction();
            if (isExternal)
            {
                // Library signatures are updated asynchronously on the current dispatcher after
                // the transaction has been closed.
                Dispatcher.CurrentDispatcher.InvokeAsync(async () => await MainViewModel.Instance.UpdateLibrarySignaturesAsync(newRev.CAEXDocument, true));
            }
        }

        /// <summary>
        /// Inserts a mirror of the source under the target, using the edited name when one is
        /// given. Sources that are not IMirror are ignored.
        /// </summary>
        private static void MirrorSourceOnTarget(CAEXWrapper source, AMLNodeViewModel target, PasteAction action)
        {
            var caexSource = source as CAEXBasicObject;
            var caexTarget = target.CAEXObject as CAEXObject ?? (target as AMLTreeViewModel)?.Root.CAEXObject as CAEXObject;
            if (caexTarget == null) return;
            if (!(caexSource is IMirror mirrorSource)) return;
            var copy = mirrorSource.CreateMirror();
            if (!string.IsNullOrEmpty(action.Option.EditedName))
            {
                copy.Name = action.Option.EditedName;
            }
            if (!action.Option.MakeUnique)
            {
                MainViewModel.UniqueNameService.Suspend();
            }
            NamedElementSequence.UniqueName = action.Option.MakeUnique;
            caexTarget?.Insert(copy);
            MainViewModel.UniqueNameService.Resume();
            NamedElementSequence.UniqueName = false;
        }

        /// <summary>
        /// Moves the source under the target within one document and repairs the references that
        /// the auto-update service reported while the move ran.
        /// </summary>
        private static void MoveSourceToTarget(CAEXWrapper source, AMLNodeViewModel target, PasteAction action)
        {
            var caexSource = source as CAEXBasicObject;
            var caexTarget = target.CAEXNode.CreateCAEXWrapper() as CAEXBasicObject;
            if (caexSource == null || caexTarget == null) return;
            // no move within different documents
            if (caexSource.Node.Document != caexTarget.Node.Document) return;
            // use this only for cut & copy within the same document
            var oldPath = (caexSource as CAEXObject)?.CAEXPath();
            var newPath = "";

            // The handler is subscribed before the removal and insertion, and unsubscribed right
            // after, so only updates caused by this move are collected.
            ServiceLocator.AutoUpdateService.ReferenceUpdated += AutoUpdateServiceReferenceUpdated;
            ReferenceUpdates = new List<UpdateEventArgs>();
            // Classes, master objects, interfaces and other objects are all removed, taken out of
            // the library tree and re-inserted. Only master objects also suspend unique naming, so
            // the moved master keeps its name.
            if (caexSource.Node.IsCAEXClass(true))
            {
                caexSource.Remove();
                RemoveLibItem(target, caexSource);
                caexTarget.Insert(caexSource);
                newPath = (caexSource as CAEXObject)?.CAEXPath();
            }
            else
            {
                switch (caexSource)
                {
                    case IMirror m when m.IsMaster:
                        MainViewModel.UniqueNameService.Suspend();
                        caexSource.Remove();
                        RemoveLibItem(target, caexSource);
                        caexTarget.Insert(caexSource);
                        newPath = (caexSource as CAEXObject)?.CAEXPath();
                        MainViewModel.UniqueNameService.Resume();
                        NamedElementSequence.UniqueName = false;
                        break;
                    case ExternalInterfaceType ei:
                        caexSource.Remove();
                        RemoveLibItem(target, caexSource);
                        caexTarget.Insert(caexSource);
                        newPath = (caexSource as CAEXObject)?.CAEXPath();
                        break;
                    default:
                        caexSource.Remove();
                        RemoveLibItem(target, caexSource);
                        caexTarget.Insert(caexSource);
                        newPath = (caexSource as CAEXObject)?.CAEXPath();
                        break;
                }
            }
            ServiceLocator.AutoUpdateService.ReferenceUpdated -= AutoUpdateServiceReferenceUpdated;
            foreach (var u in ReferenceUpdates.Where(u => u.CaexReference != null))
            {
                // A reference to the moved class gets the class's new path.
                if (u.ReferencedElement == caexSource.Node && caexSource.Node.IsCAEXClass(false) && u.CaexReference.ReferenceAttributeName.IsClassReference())
                {
                    u.CaexReference.SetValue(newPath);
                }
                else if (u.CaexReference.ReferenceAttributeName.IsInternalLinkAttribute())
                {
                    // Internal link ends are stored as paths in CAEX 2.15 and as interface IDs in
                    // later schemas, so they are rewritten in the matching form.
                    if (caexTarget.CAEXDocument.Schema == CAEXDocument.CAEXSchema.CAEX2_15)
                    {
                        if (u.ReferencedElement != null && u.ReferencedElement.IsExternalInterface())
                        {
                            var ei = u.ReferencedElement.CreateCAEXWrapper() as ExternalInterfaceType;
                            var path = (ei.AssociatedObject as SystemUnitClassType).InternalLinkReferencePath(ei);
                            u.CaexReference.SetValue(path);
                        }
                    }
                    else
                    {
                        var ei = u.ReferencedElement.CreateCAEXWrapper() as ExternalInterfaceType;
                        u.CaexReference.SetValue(ei.ID);
                    }
                }
                else if (caexSource is AttributeType && u.CaexReference.ReferenceAttributeName == nameof(AttributeType.RefAttributeType) && !string.IsNullOrEmpty(u.OldValue))
                {
                    // Attribute type references are updated by text replacement. For example, an
                    // old value "Lib/A/Len" with oldPath "Lib/A" and newPath "Lib2/A" becomes
                    // "Lib2/A/Len".
                    var updatedValue = u.OldValue.Replace(oldPath, newPath);
                    u.CaexReference.SetValue(updatedValue);
                }
            }
            ReferenceUpdates = null;
        }

        private static void AutoUpdateServiceReferenceUpdated(object sender, UpdateEventArgs e)
        {
            ReferenceUpdates.Add(e);
        }

        /// <summary>
        /// Removes also library item from tree, if Action with cut was selected 
        /// </summary>
        /// <param name="target">Targeted tree item</param>
        /// <param name="caexSource">Node from library, that represent the cut object</param>
        private static void RemoveLibItem(AMLNodeViewModel target, CAEXBasicObject caexSource)
        {
            // Only library trees track an ActionSource node that has to be removed from the view
            // after a cut.
            if (target.Tree is AMLLibraryViewModel libModel)
            {
                if (libModel.ActionSource?.CAEXObject == caexSource)
                {
                    libModel.ActionSource.RemoveNode();
                }
            }
        }

        /// <summary>
        /// True when this node or any visible descendant is a class-reference node whose links are
        /// shown.
        /// </summary>
        private static bool SourceHasOpenLinks(AMLNodeViewModel node)
        {
            return node is AMLNodeWithClassReference n && n.ShowLinks
                ? true
                : node.VisibleChildren.Any(c => SourceHasOpenLinks(c));
        }

        /// <summary>
        /// Resets expand to null and lets ExpandAllInternalLinks set it only when the cut source
        /// node still has visible links.
        /// </summary>
        private static void CloseNode(AMLNodeViewModel target, CAEXBasicObject caexSource, ref bool? expand)
        {
            expand = null;
            if (target.Tree is AMLLibraryViewModel libModel)
            {
                if (libModel.ActionSource?.CAEXObject == caexSource && SourceHasOpenLinks(libModel.ActionSource))
                {
                    libModel.ExpandAllInternalLinks(libModel.ActionSource, ref expand);
                }
            }
        }

        private static void RefreshInternalLinks(AMLNodeViewModel target, bool? expandLinks)
        {
            if (expandLinks == true && target.Tree is AMLLibraryViewModel libModel)
            {
                // The re-expansion is queued at ApplicationIdle priority so it runs after pending
                // layout. The links adorner is then re-measured.
                libModel.Tree?.View?.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() => {
                    bool? tmp = false;
                    libModel.ExpandAllInternalLinks(target, ref tmp);
                    libModel.Tree.AmlTreeView.InternalLinksAdorner.InvalidateMeasure();
                }));
            }
        }

        /// <summary>
        /// Applies the dialog's per-attribute and per-interface choices to a new role requirement
        /// and its element. Entries are matched by position, so the dialog lists must be in the
        /// same order as the requirement's children.
        /// </summary>
        private static void ProcessRoleRequirements(InternalElementType ie, RoleRequirementsType rrq, PasteRoleClassDialogViewModel ro)
        {
            if (ie == null) return;
            if (rrq == null) return;
            if (ro == null) return;
            var attributes = rrq.Attribute.ToList();
            for (var i = 0; i < attributes.Count; i++)
            {
                var attType = ro.Attributes[i];
                var sourceAtt = attributes[i];
                // A child without Copy is removed from the requirement; a child with Add is
                // imported into the element, replacing any element child with the same name.
                if (!attType.Copy)
                {
                    sourceAtt.Remove();
                }
                if (attType.Add)
                {
                    ie.Attribute[attType.CAEXObject.Name]?.Remove();
                    ie.Import((attType.CAEXObject as AttributeType), null, false);
                }
            }
            var interfaces = rrq.ExternalInterface.ToList();
            for (var i = 0; i < interfaces.Count; i++)
            {
                var extType = ro.ExternalInterfaces[i];
                var sourceExt = interfaces[i];
                if (!extType.Copy)
                {
                    sourceExt.Remove();
                }
                if (extType.Add)
                {
                    ie.ExternalInterface[extType.CAEXObject.Name]?.Remove();
                    ie.Import((extType.CAEXObject as ExternalInterfaceType), null, false);
                }
            }
        }
        /// <summary>
        /// For a class, only the Add choices matter: each selected role attribute or interface is
        /// imported into the class, replacing a child with the same name.
        /// </summary>
        private static void ProcessSupportedRoleClass(SystemUnitClassType suc, PasteRoleClassDialogViewModel ro)
        {
            if (suc == null) return;
            if (ro == null) return;
            for (var i = 0; i < ro.Attributes.Count; i++)
            {
                var attType = ro.Attributes[i];
                if (attType.Add)
                {
                    suc.Attribute[attType.CAEXObject.Name]?.Remove();
                    suc.Import((attType.CAEXObject as AttributeType), null, false);
                }
            }
            for (var i = 0; i < ro.ExternalInterfaces.Count; i++)
            {
                var extType = ro.ExternalInterfaces[i];
                if (extType.Add)
                {
                    suc.ExternalInterface[extType.CAEXObject.Name]?.Remove();
                    suc.Import((extType.CAEXObject as ExternalInterfaceType), null, false);
                }
            }
        }

        /// <summary>
        /// Replaces the target with a new instance of the dropped class at the same position.
        /// InternalElement, Attribute and ExternalInterface targets keep their names, and supported
        /// role classes are repointed instead.
        /// </summary>
        private static void ReplaceTargetWithSourceInstance(CAEXWrapper source, AMLNodeViewModel target, PasteAction action)
        {
            var caexTarget = target.CAEXNode?.CreateCAEXWrapper() as CAEXBasicObject;
            var instantiable = source as IInstantiable;
            if (instantiable == null || caexTarget == null)
            {
                return;
            }
            switch (caexTarget)
            {
                case RoleRequirementsType rr:
                    var ielement = rr.GetParent<InternalElementType>();
                    if (ielement == null) return;
                    var index = ielement.RoleRequirements.IndexOf(rr);
                    ielement.RoleRequirements.InsertAt(index, (RoleRequirementsType)instantiable.CreateClassInstance(caexTarget.CAEXDocument));
                    rr.Remove();
                    break;
                case SupportedRoleClassType br:
                    br.RoleClass = (RoleFamilyType)instantiable;
                    break;
                case InternalElementType ie:
                    var ielementContainer = ie.GetParent<IInternalElementContainer>();
                    if (ielementContainer == null) return;
                    index = ielementContainer.InternalElement.IndexOf(ie);
                    var instance = (InternalElementType)instantiable.CreateClassInstance(caexTarget.CAEXDocument);
                    instance.Name = ie.Name;
                    ie.Remove();
                    ielementContainer.InternalElement.InsertAt(index, instance);
                    break;
                case AttributeType a:
                    var a2container = a.GetParent<IObjectWithAttributes>();
                    if (a2container == null) return;
                    index = a2container.Attribute.IndexOf(a);
                    var i1 = (AttributeType)instantiable.CreateClassInstance(caexTarget.CAEXDocument);
                    i1.Name = a.Name;
                    a.Remove();
                    a2container.Attribute.InsertAt(index, i1);
                    break;
                case ExternalInterfaceType ie:
                    var e2container = ie.GetParent<IObjectWithExternalInterface>();
                    if (e2container == null) return;
                    index = e2container.ExternalInterface.IndexOf(ie);
                    var ei = (ExternalInterfaceType)instantiable.CreateClassInstance(caexTarget.CAEXDocument);
                    ei.Name = ie.Name;
                    // Links to the old interface and to its nested interfaces are collected before
                    // removal, because the replacement is a different object.
                    var links1 = ie.InternalLinksToInterface().ToList();
                    var links2 = ie.Descendants<ExternalInterfaceType>().SelectMany(de => de.InternalLinksToInterface()).ToList();
                    ie.Remove();
                    var newInterface = e2container.ExternalInterface.InsertAt(index, ei);
                    // A link whose end became null after the removal is connected to the new
                    // interface; links to nested interfaces cannot be reconnected this way.
                    foreach (var link in links1)
                    {
                        if(link.AInterface == null)
                        {
                            link.AInterface = newInterface;
                        }
                        else if (link.BInterface == null)
                        {
                            link.BInterface = newInterface;
                        }
                    }
                    // If any nested link is still broken, the link repair window opens for the
                    // affected classes, and the new interface is selected and expanded.
                    if(links2.Any(il => il.AInterface == null || il.BInterface == null))
                    {
                        // show wizzard to fix broken link
                        var window = new EditBrokenLinks(new LinkRepairViewModel(links2.Select(d => d.CAEXParent).OfType<SystemUnitClassType>().Distinct().ToList(), MainViewModel.Instance));
                        window.Owner = MainViewModel.Instance.View;
                        var item = MainViewModel.Instance.Select(ei, false, true, true, true);
                        item?.ExpandAllCommand.Execute(null);
                        window.Show();
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
