/*
 * Drives a WPF tree view model for one kind of CAEX library or instance hierarchy of the open AML
 * document, and builds the command menus shown for its nodes. On every selection change,
 * SelectedElementsChanged rebuilds the selected node's menu and copies it into the root's command
 * list. The menu is built from creator, edit and base commands, inserted at one shared running
 * index and tagged with identifier constants so ClearCommands can strip them again. It also
 * recomputes the list of addible element names. Command handlers read the selection and
 * MainViewModel.Instance's document and services, and most document changes run between
 * BeginTransaction and EndTransaction so they undo as one step. Pastes onto a node, whether from
 * copy, cut, drag-drop, clipboard text or the class catalog, all end in PasteCaexObjectOnTarget,
 * which opens a modeless paste dialog whose target follows the tree selection until the window
 * closes; tree captures render a read-only copy of the tree into a bitmap.
 */
namespace Aml.Editor.ViewModels.TreeViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using System.Xml.Linq;

    using Aml.Editor.Helper;
    using Aml.Editor.Plugin.Contracts;
    using Aml.Editor.Util;
    using Aml.Editor.ViewModels.CAEXEditors;
    using Aml.Editor.ViewModels.Dialogs;
    using Aml.Editor.ViewModels.Dialogs.ClassCatalog;
    using Aml.Editor.ViewModels.LibraryServer;
    using Aml.Editor.ViewModels.PropertyEditor;
    using Aml.Editor.Views.Dialogs;
    using Aml.Engine.AmlObjects;
    using Aml.Engine.AmlObjects.Extensions;
    using Aml.Engine.CAEX;
    using Aml.Engine.CAEX.Commands;
    using Aml.Engine.CAEX.Extensions;
    using Aml.Engine.Resources;
    using Aml.Engine.Resources.Files;
    using Aml.Engine.Services;
    using Aml.Engine.Services.Interfaces;
    using Aml.Engine.XML;
    using Aml.Engine.Xml.Extensions;
    using Aml.Toolkit.View;
    using Aml.Toolkit.ViewModel;

    /// <summary>
    ///   The VM of a tree of nodes that represent an AML Library
    /// </summary>
    /// <seealso cref="AMLTreeViewModel" />
    public class AMLLibraryViewModel : AMLTreeViewModel
    {
        #region Constants

        /// <summary>The identifier used as prefix for ribbon bar entries</summary>
        protected const short AMLEDITOR = 1389;

        /// <summary>The identifier used as prefix for inheritance entries</summary>
        protected const short SHOWINHERITANCE = 1399;

        /// <summary>The identifier used as prefix for mirror entries</summary>
        protected const short SHOWMIRRORED = 1499;

        #endregion

        #region Fields

        /// <summary>
        /// Determines if the SelectionChanged event should be handled
        /// This may be necessary within a PasteProcess
        /// </summary>
        private bool _acceptSelection;

        /// <summary>
        /// The RelayCommand fields in this block back command properties that are created lazily
        /// with ??= on first access and then reused, so bindings and the AMLNodeCommand entries in
        /// node menus all refer to the same command instance.
        /// </summary>
        private RelayCommand<object> _addAmlInterface;
        private RelayCommand<object> _addAmlObject;
        private RelayCommand<object> _addCommand;
        private RelayCommand<object> _createNewVersionCommand;
        private RelayCommand<object> _findOnlineCommand;
        private RelayCommand<object> _captureCommand;
        /// <summary>
        /// Kept in a field so that ResetOptions can remove the same delegate from SelectionChanged
        /// when the paste window closes; PasteCaexObjectOnTarget assigns it before subscribing.
        /// </summary>
        private EventHandler<AmlNodeEventArgs> _changePasteTargetHandler;
        private RelayCommand<object> _command;
        private RelayCommand<object> _copyCaexIDCommand;
        private RelayCommand<object> _copyCaexpathCommand;
        private RelayCommand<object> _copyCommand;
        private RelayCommand<object> _copyToClipboardCommand;
        private RelayCommand<object> _cutCommand;
        private RelayCommand<object> _deleteCommand;
        private RelayCommand<object> _deleteInheritedCommand;
        /// <summary>
        /// Backing value of DisplayName; the DisplayName setter also copies every new value into
        /// TagName.
        /// </summary>
        private string _displayName;
        private RelayCommand<object> _editCaexObjectCommand;
        private RelayCommand<object> _editCommand;
        private RelayCommand<object> _editNameCommand;
        private RelayCommand<object> _expandInternalLinksCommand;
        private RelayCommand<object> _findNextCommand;
        private RelayCommand<object> _gotoReferencedCAEXObject;
        private bool _isEditable;
        private bool _isEnabled;
        private bool _isMultipleChoice;
        private RelayCommand<object> _moveDownCommand;
        private RelayCommand<object> _moveUpCommand;
        private RelayCommand<object> _overrideCommand;
        private RelayCommand<object> _pasteFromClipboardCommand;
        /// <summary>
        /// True from the moment a paste window is shown until ResetOptions runs as that window
        /// closes; while it is set, DragDropCanExecute refuses every drop.
        /// </summary>
        private bool _pasteProcessActive;
        private RelayCommand<object> _removeSplitPointCommand;
        private RelayCommand<object> _selectAddibleItemsCommand;
        private RelayCommand<object> _selectBaseClassCommand;
        private RelayCommand<object> _selectClassReferenceCommand;
        private RelayCommand<object> _selectElementFromNameCommand;
        private RelayCommand<object> _selectMasterCommand;
        private RelayCommand<object> _selectMasterReferenceCommand;
        private RelayCommand<object> _selectRelatedInterfaceCommand;
        private RelayCommand<object> _selectRoleClassReferenceCommand;
        private RelayCommand<object> _setSplitPointCommand;
        private RelayCommand<object> _showInheritanceCommand;
        private RelayCommand<object> _showMirroredItemsCommand;
        private RelayCommand<object> _splitCommand;
        private RelayCommand<object> _updateAllInstanceCommand;
        private RelayCommand<object> _updateInstanceCommand;
        private RelayCommand<object> _addLibraryExtensionCommand;
        /// <summary>
        /// Backing value of IsReadonly; the property setter mirrors each value into the base tree's
        /// own flag as well.
        /// </summary>
        private bool _isReadonly;
        private RelayCommand<object> _addFromExternalTypeCommand;

        #endregion

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="AMLLibraryViewModel" /> class.
        /// </summary>
        /// <param name="caexTagNames"></param>
        public AMLLibraryViewModel(HashSet<string> caexTagNames)
            : base(null, caexTagNames)
        {
            // This shorter constructor is the one Capture uses. It builds a bare tree with no
            // editor or creator commands, no search, no layout subscription and no drag-drop
            // handlers.
            RaiseNotifySelection = true;
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="AMLLibraryViewModel" /> class.
        /// </summary>
        /// <param name="rootNode">The root node.</param>
        public AMLLibraryViewModel(AMLNodeViewModel rootNode, HashSet<string> caexTagNames)
            : this(caexTagNames)
        {
            // The command providers must exist before AddCommands runs further down, because
            // AddCreatorCommands and AddEditCommands return at once when they are null.
            EditorCommands = new EditorCommands();
            CreatorCommands = new CreatorCommands();
            IsSearchEnabled = true;
            FilterItemViewModel = new AmlSearchViewModel { FilterOn = true, IsCaseSensitive = false, SearchAllTags = true };

            // The root is assigned only when none exists yet and a node was passed; its commands
            // are built explicitly further down, after the flags and handlers are in place.
            if (Root is null && rootNode is not null)
            {
                SetRoot(rootNode);
            }
            IsEnabled = true;
            IsEditable = true;
            // With no selection yet, BuildAddibleItemsList falls back to the root, so the initial
            // list holds the element names addible directly under it.
            BuildAddibleItemsList();

            // Only trees given more than one tag name follow configuration changes. They subscribe
            // through the weak PropertyChangedEventManager, where the empty property name delivers
            // changes of every property. SetLayoutOptions is then called without a name, so it
            // fills a copy of the current layout and applies it.
            if (caexTagNames.Count > 1)
            {
                PropertyChangedEventManager.AddHandler(AMLConfig.Instance, LayoutPropertyChanged, string.Empty);
                SetLayoutOptions();
            }

            // The drag-drop delegates are set on every tree built with this constructor;
            // DragDropCanExecute is also reused by PasteCommandCanExecute.
            DoDragDrop = DragDropExecute;
            CanDragDrop = DragDropCanExecute;
            if(rootNode is not null)
            {
                // ClearCommands runs first so that entries tagged with this class's identifiers
                // are not added twice to the same root.
                ClearCommands(Root);
                AddCommands(Root);
            }
            // The first matching tag in this order picks the search tag collection the filter
            // offers. A tree whose tags include InstanceHierarchy gets the instance hierarchy
            // collection even when library tags are also present.
            if (caexTagNames.Contains("InstanceHierarchy")) AmlSearchViewModel.CreateInstanceHierarchyTagnameCollection(FilterItemViewModel, true);
            else if (caexTagNames.Contains("SystemUnitClassLib")) AmlSearchViewModel.CreateSystemUnitClassLibTagnameCollection(FilterItemViewModel, true);
            else if (caexTagNames.Contains("RoleClassLib")) AmlSearchViewModel.CreateRoleClassLibTagnameCollection(FilterItemViewModel, true);
            else if (caexTagNames.Contains("InterfaceClassLib")) AmlSearchViewModel.CreateInterfaceClassLibTagnameCollection(FilterItemViewModel, true);
            else if (caexTagNames.Contains("AttributeTypeLib")) AmlSearchViewModel.CreateAttributeTypeLibTagnameCollection(FilterItemViewModel, true);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Inserts a separator at index and advances it, but only when some entry precedes index
        /// and that entry is not itself a separator. Example: at index 0 nothing is added, and with
        /// index 4 where Commands[3] is a separator nothing is added either. So repeated calls
        /// never stack separators or open a menu with one.
        /// </summary>
        private static void AddSeparator(AMLNodeViewModel node, ref int index)
        {
            if (index > 0 && !node.Commands[index - 1].IsSeparator)
            {
                node.Commands.Insert(index++, new AMLNodeCommand { Identifier = AMLEDITOR, IsSeparator = true, IsEnabled = true });
            }
        }

        /// <summary>
        /// Try to create a CAEX element from Clipboard content
        /// </summary>
        /// <returns>A CAEXWrapper or null, if the Clipboard content is not valid</returns>
        private static CAEXWrapper CAEXFromClipboard()
        {
            // Returns null instead of throwing for every unusable clipboard state: no text; text
            // that does not start with '<' after leading whitespace is trimmed; XML that fails to
            // parse; a root element name unknown to CAEXTypeDictionary; or a wrapper that cannot
            // be created.
            string xml;
            XElement element;

            try
            {
                // Any exception thrown in this block, from clipboard access or from
                // XElement.Parse, is caught below and also turned into null.
                if (!Clipboard.ContainsText())
                {
                    return null;
                }

                xml = Clipboard.GetText().TrimStart();
                if (string.IsNullOrEmpty(xml) || xml[0] != '<')
                {
                    return null;
                }

                element = XElement.Parse(xml);
                // Only the success of the lookup matters here; the creator is discarded and
                // CreateCAEXWrapper builds the wrapper.
                if (CAEXTypeDictionary.Instance.TryGetCreator(element.Name.LocalName, out _))
                {
                    CAEXWrapper caex = element.CreateCAEXWrapper();
                    if (caex != null)
                    {
                        return caex;
                    }
                }
            }
            catch
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Inherited nodes and attributes owned by a frame attribute are never deletable.
        /// CutCommandCanExecute depends on this through DeleteCommandCanExecute, so the same rule
        /// also blocks cutting.
        /// </summary>
        private static bool CanDelete(AMLNodeViewModel amlNodeViewModel)
        {
            return !amlNodeViewModel.IsDerived && !IsReadOnlyFrameElementAttribute(amlNodeViewModel.CAEXObject);
        }

        /// <summary>Removes all commands from a node that belongs to this instance.</summary>
        /// <param name="node">The node.</param>
        private static void ClearCommands(AMLNodeViewModel node)
        {
            if (node is null)
            {
                return;
            }

            // The ToList snapshot lets the loop remove entries from node.Commands while iterating.
            // Entries tagged with any other identifier stay in place.
            foreach (var command in node.Commands.ToList().Where(cmd => cmd.Identifier == AMLEDITOR || cmd.Identifier == SHOWINHERITANCE || cmd.Identifier == SHOWMIRRORED))
            {
                node.Commands.Remove(command);
            }
        }

        private static bool HasInheritedElements(IClassWithBaseClassReference iClass)
        {
            // Decides whether the "Show inherited elements" entry is offered. SystemUnitClasses
            // count inherited interfaces or internal elements, InterfaceClasses and RoleClasses
            // only interfaces, and AttributeTypes only attributes. Any other class type never
            // qualifies.
            return iClass switch
            {
                SystemUnitClassType _ => iClass.InheritedElements<ExternalInterfaceType>().Any() || iClass.InheritedElements<InternalElementType>().Any(),
                InterfaceClassType _ => iClass.InheritedElements<ExternalInterfaceType>().Any(),
                RoleClassType _ => iClass.InheritedElements<ExternalInterfaceType>().Any(),
                AttributeTypeType _ => iClass.InheritedElements<AttributeType>().Any(),
                _ => false,
            };
        }

        private static bool HasSplitPoint(ISplitPoint splitObject)
        {
            // Compared against the split service's list for the open document; with no document
            // open, nothing counts as a split point.
            return MainViewModel.Instance.CAEXDocument is not null
                   && MainViewModel.SplitService.SplitPoints(MainViewModel.Instance.CAEXDocument).Contains(splitObject);
        }

        /// <summary>Determines whether a CAEX Element can add a new object with the specified name  to its parent node</summary>
        /// <param name="caex">The caex element.</param>
        /// <param name="caexParentInTree">caex element tree parent</param>
        /// <param name="name">The name.</param>
        /// <returns><c>true</c> if the object can be added to the parent CAEX entity; otherwise <c>false</c></returns>
        private static bool IsAddible(CAEXWrapper caex, CAEXWrapper caexParentInTree, string name)
        {
            // Trailing dots are cut, so a name such as "Attribute..." is checked as "Attribute".
            // The null arguments and the ResolveExternals flag go unchanged to
            // Restrictions.CanAddNewObject.
            name = name.TrimEnd('.');
            return Restrictions.CanAddNewObject(null, caex, name, caexParentInTree, null, AMLConfig.ResolveExternals);
        }

        /// <summary>
        ///   Determines whether [is constraint] [the specified name].
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        ///   <c>true</c> if [is constraint] [the specified name]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsConstraint(string name)
        {
            // These names are routed by AddCAEXObjectCommandExecute to MainViewModel.AddConstraint
            // rather than to the creator dictionary or AddItem.
            return name == "UnknownType" || name == "NominalScaledType" || name == "OrdinalScaledType";
        }

        private static bool IsReadOnlyFrameElementAttribute(ICAEXWrapper caex)
        {
            // True only for an attribute whose direct parent is a frame attribute. A null wrapper,
            // or a parent that is not an AttributeType, yields false.
            return caex?.CAEXParent is AttributeType { } att && FrameAttributeType.IsFrameAttribute(att);
        }

        /// <summary>
        /// Command delegate to check if adding an ExternalInterface to the SelectedCAEXObject is possible
        /// </summary>
        /// <param name="parameter">xml attribute not used</param>
        /// <returns>true, if the command could be executed otherwise false</returns>
        private bool AddAMLInterfaceCanExecute(object parameter)
        {
            // Three gates come first: a read-only tree, no open document, or a selection inside a
            // read-only library. After them the CAEX restrictions decide for the first selected
            // node, with its tree parent passed as context.
            if (IsReadonly || MainViewModel.Instance.CAEXDocument == null || MainViewModel.IsElementInReadonlyLibrary(SelectedCAEXObject))
            {
                return false;
            }

            AMLNodeViewModel selectedNode = SelectedElements.FirstOrDefault();
            if (selectedNode == null)
            {
                return false;
            }

            return Restrictions.CanAddNewObject(null, selectedNode.CAEXObject, "ExternalInterface", selectedNode.Parent?.CAEXObject, null, Aml.Editor.Util.AMLConfig.ResolveExternals);
        }

        /// <summary>
        /// Command delegate to add a new ExternalInterface node to the selected AML object
        /// </summary>
        /// <param name="parameter">xml attribute use to determine the ExternalInterface type</param>
        private void AddAMLInterfaceExecute(object parameter)
        {
            // With no selection, the null propagation hands null to AddAMLSpecial.
            CreatorActions.AddAMLSpecial(SelectedElements.FirstOrDefault()?.CAEXObject, "ExternalInterface");
        }

        /// <summary>
        /// Command delegate to check if adding an InternalElement to the SelectedCAEXObject is possible
        /// </summary>
        /// <param name="parameter">xml attribute not used</param>
        /// <returns>true, if the command could be executed otherwise false</returns>
        private bool AddAMLObjectCanExecute(object parameter)
        {
            // Same gating as AddAMLInterfaceCanExecute, but the restriction check asks whether an
            // InternalElement may be added.
            if (IsReadonly || MainViewModel.Instance.CAEXDocument == null || MainViewModel.IsElementInReadonlyLibrary(SelectedCAEXObject))
            {
                return false;
            }

            AMLNodeViewModel selectedNode = SelectedElements.FirstOrDefault();
            if (selectedNode == null)
            {
                return false;
            }

            return Restrictions.CanAddNewObject(null, selectedNode.CAEXObject, "InternalElement", selectedNode.Parent?.CAEXObject, null, Aml.Editor.Util.AMLConfig.ResolveExternals);
        }

        /// <summary>
        /// Command delegate to add a new AMLObject node to the selected AML object
        /// </summary>
        /// <param name="parameter">xml attribute use to determine the AMLObject type</param>
        private void AddAMLObjectExecute(object parameter)
        {
            CreatorActions.AddAMLSpecial(SelectedElements.FirstOrDefault()?.CAEXObject, "InternalElement");
        }

        /// <summary>
        /// Evaluates if the context menu should show certain commands based on cardinality and position of the CAEX element
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="index">The position of the new command</param>
        private void AddBaseCommands(AMLNodeViewModel node, ref int index)
        {
            // Builds the base part of the context menu after the creator and edit entries. Every
            // insert uses index++, so entries appear in code order, and AddSeparator between
            // groups keeps separators from doubling. Nodes without a wrapper, or whose wrapper has
            // no document, get no base commands at all.
            var caex = node.CAEXObject;
            if (caex == null || caex.CAEXDocument == null)
            {
                return;
            }

            // hasLinks tells whether any element references this class by CAEX path. It gates
            // "Update all class instances" and "Find all class references" further down.
            var hasLinks = false;
            if (MainViewModel.Instance.CAEXDocument is not null)
            {
                if (caex is IClassWithBaseClassReference)
                {
                    hasLinks = MainViewModel.LookupService.ElementsWithCAEXPathReference(caex.CAEXDocument.CAEXFile, ((IClassWithBaseClassReference)caex).CAEXPath())
                        .Any();
                    // When the plain path finds nothing and the class comes from an external
                    // document with an alias, a second search looks in the open document for the
                    // alias-qualified path built by ClassReferenceWithAlias.
                    if (!hasLinks && MainViewModel.ReferenceResolverService.IsExternal(MainViewModel.Instance.CAEXDocument, node.CAEXNode, out var alias, out _) && !string.IsNullOrEmpty(alias))
                    {
                        var externalPath = ClassReferenceWithAlias.ClassReference(((IClassWithBaseClassReference)caex).CAEXPath(), alias);
                        hasLinks = MainViewModel.LookupService.ElementsWithCAEXPathReference(MainViewModel.Instance.CAEXDocument.CAEXFile, externalPath).Any();
                    }
                }
            }

            // Only named CAEXObject wrappers can be renamed, and like every editing entry here the
            // rename is left out of read-only trees.
            if (caex is CAEXObject && !IsReadonly)
            {
                node.Commands.Insert(index++, new AMLNodeCommand(EditNameCommand) { Identifier = AMLEDITOR, Name = "Edit name", InputGesture = "F2", IsEnabled = true });
            }

            if (hasLinks && !IsReadonly)
            {
                node.Commands.Insert(index++, new AMLNodeCommand(UpdateAllInstanceCommand) { Identifier = AMLEDITOR, Name = "Update all class instances", Info = "All Instances of the class are updated with elements of the class, which are not included in the instance.", IsEnabled = true });
            }

            // An instance gets "Update instance from class" only when it points at a class. That
            // means an InternalElement with a resolved SystemUnitClass, an ExternalInterface with
            // a base class, an Attribute with an AttributeType reference, or RoleRequirements with
            // a RoleClass. Any other instance falls through the switch without the entry.
            if (node.CAEXObject is IInstance && !IsReadonly)
            {
                switch (node.CAEXObject)
                {
                    case InternalElementType internalElement when internalElement.SystemUnitClass is not null:
                    case ExternalInterfaceType { BaseClass: not null }:
                    case AttributeType { AttributeTypeReference: not null }:
                    case RoleRequirementsType { RoleClass: not null }:
                        node.Commands.Insert(
                            index++,
                            new AMLNodeCommand(UpdateInstanceCommand)
                                {
                                    Identifier = AMLEDITOR,
                                    Name = "Update instance from class",
                                    Info = "Elements of the class that are not included in the instance are added.",
                                    IsEnabled = true
                                });
                        break;
                }
            }

            if (!IsReadonly)
            {
                AddSeparator(node, ref index);
            }

            // At file level, the tree's DisplayName decides whether the online catalog entry
            // appears. GetClassName turns "RoleClassLib", for example, into the caption "Find
            // RoleClass online"; trees with other display names get no entry here.
            if (node.CAEXObject is CAEXFileType caexFile)
            {
                switch (DisplayName)
                {
                    case "InterfaceClassLib":
                    case "RoleClassLib":
                    case "SystemUnitClassLib":
                    case "AttributeTypeLib":
                        node.Commands.Insert(
                            index++,
                            new AMLNodeCommand(FindOnlineCommand)
                                {
                                    Identifier = AMLEDITOR,
                                    Name = $"Find {GetClassName()} online",
                                    Info = $"Find a class or similar classes in the online catalog.",
                                    IsEnabled = true
                                });

                        // When the file has an extension reference whose document holds libraries
                        // of this tree's tag, a submenu lists those libraries. Each entry carries
                        // a (library, alias) tuple that AddLibraryExtensionCommandExecute casts
                        // back.
                        if (HasExtendedLibraries(caexFile, out var externalDocument, out var alias))
                        {
                            var addExtensionCommand = new AMLNodeCommand
                                                          {
                                                              Identifier = AMLEDITOR,
                                                              Name = $"Add {TagName} extension ...",
                                                              Info = $"Add a new library as an extension of an existing library.",
                                                              IsEnabled = true
                                                          };
                            node.Commands.Insert(index++, addExtensionCommand);

                            // ExtendedLibraries returns an empty list for read-only trees, which
                            // leaves the submenu without entries.
                            foreach (CAEXObject library in ExtendedLibraries(externalDocument))
                            {
                                addExtensionCommand.Commands.Add(new AMLNodeCommand(AddLibraryExtensionCommand)
                                                                     {
                                                                         Identifier = AMLEDITOR,
                                                                         Name = library.Name,
                                                                         Info = $"Add an extension version.",
                                                                         Parameter = new Tuple<CAEXObject, string>(library, alias),
                                                                         IsEnabled = true
                                                                     });
                            }
                        }
                        break;
                }
            }

            // Library nodes also get the online search entry, named after the class kind that the
            // tree shows.
            if (node.CAEXObject is ICAEXLibrary)
            {
                node.Commands.Insert(
                    index++,
                    new AMLNodeCommand(FindOnlineCommand)
                        {
                            Identifier = AMLEDITOR,
                            Name = $"Find {GetClassName()} online",
                            Info = $"Find a class or similar classes in the online catalog.",
                            IsEnabled = true
                        });
            }

            // The capture entry is added in every tree, read-only ones included, because capturing
            // does not change the document.
            node.Commands.Insert(
                index++,
                new AMLNodeCommand(CaptureCommand)
                    {
                        Identifier = AMLEDITOR,
                        Name = "Capture tree",
                        InputGesture = "Ctrl+P",
                        Info = "Captures an image of the selected element tree.",
                        IsEnabled = true
                    });

            // The split entries exclude each other. A node already registered as a split point
            // offers only removal. An unregistered node offers both setting a split point and
            // splitting at once, unless it is inherited or marked deleted.
            if (node.CAEXObject is ISplitPoint splitPoint && !IsReadonly)
            {
                if (HasSplitPoint(splitPoint))
                {
                    node.Commands.Insert(
                        index++,
                        new AMLNodeCommand(RemoveSplitPointCommand)
                            {
                                Identifier = AMLEDITOR,
                                Name = "Remove split point",
                                Info = "Removes the split point from the list of defined split points.",
                                IsEnabled = true
                            });
                }
                else if (!node.IsDerived && !node.IsDeleted)
                {
                    node.Commands.Insert(
                        index++,
                        new AMLNodeCommand(SetSplitPointCommand)
                            {
                                Identifier = AMLEDITOR,
                                Name = "Set split point",
                                Info = "Adds a split point to the list of already defined split points.",
                                IsEnabled = true
                            });
                    node.Commands.Insert(
                        index++,
                        new AMLNodeCommand(SplitCommand)
                            {
                                Identifier = AMLEDITOR,
                                Name = "Split",
                                Info = "Creates a split model part for the selected object.",
                                IsEnabled = true
                            });
                }
            }

            if (!IsReadonly)
            {
                AddSeparator(node, ref index);
            }

            // Inherited nodes that are neither mirrors nor masters can be overridden (copied into
            // the owning class) or excluded (marked deleted there). Both entries pass the node
            // itself as Parameter, because their CanExecute methods test it for
            // AMLNodeInheritable.
            if (!IsReadonly)
            {
                if (node.IsDerived && !node.IsMirror && !node.IsMaster)
                {
                    node.Commands.Insert(
                        index++,
                        new AMLNodeCommand(OverrideCommand)
                            {
                                Name = "Override",
                                IsEnabled = true,
                                Parameter = node,
                                Identifier = AMLEDITOR,
                                Info = $"Override the inherited {node.CAEXObject.TagName}"
                            });
                    node.Commands.Insert(
                        index++,
                        new AMLNodeCommand(DeleteInheritedCommand)
                            {
                                Name = "Exclude",
                                IsEnabled = true,
                                Parameter = node,
                                Identifier = AMLEDITOR,
                                Info = $"Removes the inheritance relation for this {node.CAEXObject.TagName}"
                            });
                }
            }

            if (!IsReadonly)
            {
                // For an overridden node, the Delete command appears under the caption "Undo
                // override". The plain "Delete" entry further down is skipped for such nodes, so
                // the command is not listed twice.
                if (node.IsOverridden)
                {
                    node.Commands.Insert(
                        index++,
                        new AMLNodeCommand(DeleteCommand)
                            {
                                Identifier = AMLEDITOR,
                                Name = "Undo override",
                                Info = $"Deletes the overriden {node.CAEXObject.TagName} and restores the inheritance tree",
                                InputGesture = "Del",
                                IsEnabled = true
                            });
                }
            }

            if (!IsReadonly)
            {
                AddSeparator(node, ref index);
            }

            // The cases are tested in order. A mirror gets navigation to its master and the
            // show/hide toggle; a master gets navigation to its mirrors. Any other IMirror gets
            // nothing from this switch, so only objects that are not IMirror reach the class case.
            switch (caex)
            {
                case IMirror { IsMirror: true }:
                    node.Commands.Insert(
                        index++,
                        new AMLNodeCommand(SelectMasterCommand)
                            {
                                Identifier = AMLEDITOR,
                                Name = "Goto master",
                                Info = "Selects the master object of this mirror object.",
                                IsEnabled = true
                            });
                    // The caption is computed once, from whether any child is currently mirrored;
                    // ShowMirroredItemsCommandExecute toggles the display later.
                    node.Commands.Insert(
                        index++,
                        new AMLNodeCommand(ShowMirroredItemsCommand)
                            {
                                Identifier = AMLEDITOR,
                                Name = ShowsMirrors(node) ? "Hide mirrored elements" : "Show mirrored elements",
                                Info = ShowsMirrors(node) ? "Hides all mirrored elements defined in the master object." : "Shows all mirrored elements defined in the master object.",
                                IsEnabled = true
                            });

                    break;
                case IMirror { IsMaster: true }:
                    node.Commands.Insert(
                        index++,
                        new AMLNodeCommand(SelectMasterReferenceCommand)
                            {
                                Identifier = AMLEDITOR,
                                Name = "Find all mirror objects of this master",
                                Info = "Navigates to all mirror objects of this master object.",
                                IsEnabled = true
                            });
                    break;

                case IMirror:
                    break;

                // The class entries are offered only in writable trees. They are online search; a
                // new version when the library records an older version and the node has none yet;
                // base class navigation when a base path is set; and reference search when
                // hasLinks found references.
                case IClassWithBaseClassReference wcaex:
                    if (!IsReadonly)
                    {
                        node.Commands.Insert(
                            index++,
                            new AMLNodeCommand(FindOnlineCommand)
                                {
                                    Identifier = AMLEDITOR,
                                    Name = $"Find {wcaex.TagName} online",
                                    Info = $"Find this class or similar classes in the online catalog.",
                                    IsEnabled = true
                                });

                        if (HasOldLibraryVersion(wcaex as CAEXObject) && !node.HasOldVersion)
                        {
                            node.Commands.Insert(
                                index++,
                                new AMLNodeCommand(CreateNewVersionCommand)
                                    {
                                        Identifier = AMLEDITOR,
                                        Name = "Create new version",
                                        Info = $"Create a new version for the selected {wcaex.TagName}.",
                                        IsEnabled = true
                                    });
                        }

                        if (!string.IsNullOrEmpty(wcaex.RefBaseClassPath))
                        {
                            node.Commands.Insert(
                                index++,
                                new AMLNodeCommand(SelectBaseClassCommand)
                                    {
                                        Identifier = AMLEDITOR,
                                        Name = wcaex is AttributeFamilyType ? "Goto base type" : "Goto base class",
                                        Info = "Selects the referenced base class.",
                                        IsEnabled = true
                                    });
                            if (HasInheritedElements(wcaex))
                            {
                                // This entry carries SHOWINHERITANCE instead of AMLEDITOR, so
                                // ShowInheritanceCommandExecute can find it and change its caption
                                // after toggling. ClearCommands removes it like the AMLEDITOR
                                // entries.
                                node.Commands.Insert(
                                    index++,
                                    new AMLNodeCommand(ShowInheritanceCommand)
                                        {
                                            Identifier = SHOWINHERITANCE,
                                            Name = ShowsInheritance(node) ? "Hide inherited elements" : "Show inherited elements",
                                            Info = ShowsInheritance(node) ? "Hides all inherited elements from base classes." : "Shows all inherited elements from base classes.",
                                            IsEnabled = true
                                        });
                            }
                        }

                        if (hasLinks)
                        {
                            node.Commands.Insert(
                                index++,
                                new AMLNodeCommand(SelectClassReferenceCommand)
                                    {
                                        Identifier = AMLEDITOR,
                                        Name = wcaex is AttributeFamilyType ? "Find all type references" : "Find all class references",
                                        Info = wcaex is AttributeFamilyType ? "Navigates to all references of this AttributeType." : "Navigates to all references of this class.",
                                        IsEnabled = true
                                    });
                        }
                    }

                    break;
            }

            // Each of the following switches adds navigation to referenced elements independently,
            // so a node may receive "Goto" entries from more than one of them.
            switch (caex)
            {
                case InternalElementType ie when ie.SystemUnitClass is not null:
                    node.Commands.Insert(
                        index++,
                        new AMLNodeCommand(SelectBaseClassCommand)
                            {
                                Identifier = AMLEDITOR,
                                Name = "Goto referenced SystemUnitClass",
                                Info = "Selects the referenced SystemUnitClass.",
                                IsEnabled = true
                            });

                    break;

                // The referenced element is stored as Parameter;
                // SelectElementFromNameCommandExecute selects whatever object it receives that
                // way.
                case AttributeNameMappingType anm when anm.RoleClassElement is not null:
                    node.Commands.Insert(
                        index++,
                        new AMLNodeCommand(SelectElementFromNameCommand)
                            {
                                Identifier = AMLEDITOR,
                                Name = "Goto referenced RoleClass attribute",
                                Parameter = anm.RoleClassElement,
                                Info = "Selects the referenced RoleClass and the referenced Attribute object.",
                                IsEnabled = true
                            });
                    break;
            }

            // The property pattern only matches when RoleReferences is not null, so Any is never
            // called on null.
            if (caex is SystemUnitClassType { RoleReferences: { } } suc && suc.RoleReferences.Any())
            {
                node.Commands.Insert(
                    index++,
                    new AMLNodeCommand(SelectRoleClassReferenceCommand)
                        {
                            Identifier = AMLEDITOR,
                            Name = "Select referenced RoleClasses",
                            Info = "Navigates to all referenced RoleClasses.",
                            IsEnabled = true
                        });
            }

            switch (caex)
            {
                case AttributeNameMappingType anm when anm.SystemUnitClassElement is not null:
                    node.Commands.Insert(
                        index++,
                        new AMLNodeCommand(SelectElementFromNameCommand)
                            {
                                Identifier = AMLEDITOR,
                                Parameter = anm.SystemUnitClassElement,
                                Name = "Goto referenced SystemUnitClass attribute",
                                Info = "Selects the referenced SystemUnitClass and the referenced Attribute object.",
                                IsEnabled = true
                            });

                    break;
                case MappingElementType<ExternalInterfaceType> imap when imap.RoleClassElement is not null:
                    {
                        node.Commands.Insert(
                            index++,
                            new AMLNodeCommand(SelectElementFromNameCommand)
                                {
                                    Identifier = AMLEDITOR,
                                    Name = "Goto referenced RoleClass interface",
                                    Parameter = imap.RoleClassElement,
                                    Info = "Selects the referenced RoleClass and the references ExternalInterface object.",
                                    IsEnabled = true
                                });

                        break;
                    }
            }

            switch (caex)
            {
                case MappingElementType<ExternalInterfaceType> imap when imap.SystemUnitClassElement is not null:
                    node.Commands.Insert(
                        index++,
                        new AMLNodeCommand(SelectElementFromNameCommand)
                            {
                                Identifier = AMLEDITOR,
                                Parameter = imap.SystemUnitClassElement,
                                Name = "Goto referenced SystemUnitClass interface",
                                Info = "Selects the referenced RoleClass and the references attribute.",
                                IsEnabled = true
                            });

                    break;
                case ExternalInterfaceType { BaseClass: not null } ifClass:
                    node.Commands.Insert(
                        index++,
                        new AMLNodeCommand(SelectBaseClassCommand)
                            {
                                Identifier = AMLEDITOR,
                                Name = "Goto referenced class",
                                Info = "Selects the referenced Interface class.",
                                IsEnabled = true
                            });

                    break;
            }

            // At most one of these three entries is added. Related interfaces take precedence over
            // a role class, and the AttributeType branch is reached only for objects that are not
            // ExternalInterfaces.
            ExternalInterfaceType ext = caex as ExternalInterfaceType;
            IObjectWithRoleReference role = caex as IObjectWithRoleReference;
            if (ext is not null && ext.IsRelated())
            {
                node.Commands.Insert(
                    index++,
                    new AMLNodeCommand(SelectRelatedInterfaceCommand)
                        {
                            Identifier = AMLEDITOR,
                            Name = "Goto related ExternalInterfaces",
                            Info = "Navigates to all ExternalInterface elements, related to the selected ExternalInterface with an InternalLink.",
                            IsEnabled = true
                        });
            }
            else if (role is not null && role.RoleClass is not null)
            {
                node.Commands.Insert(
                    index++,
                    new AMLNodeCommand(SelectBaseClassCommand)
                        {
                            Identifier = AMLEDITOR,
                            Name = "Goto referenced class",
                            Info = "Selects the referenced RoleClass.",
                            IsEnabled = true
                        });
            }
            else if (ext is null && caex is AttributeType at)
            {
                // An attribute that is not a mirror and names an AttributeType gets type
                // navigation. Otherwise, an xs:IDREF attribute whose value resolves to an ID in
                // its document gets "Goto referenced CAEX object".
                if (at.Master is null && !string.IsNullOrEmpty(at.RefAttributeType))
                {
                    node.Commands.Insert(
                        index++,
                        new AMLNodeCommand(SelectBaseClassCommand)
                            {
                                Identifier = AMLEDITOR,
                                Name = "Goto referenced type",
                                Info = "Selects the referenced AttributeType.",
                                IsEnabled = true
                            });
                }
                else if (HasCAEXIDReference(at))
                {
                    node.Commands.Insert(
                        index++,
                        new AMLNodeCommand(GotoReferencedCAEXObject)
                            {
                                Identifier = AMLEDITOR,
                                Name = "Goto referenced CAEX object",
                                Info = "Selects the referenced CAEX object.",
                                IsEnabled = true
                            });
                }
            }

            // This separator is also added in read-only trees, because the copy entries below are
            // available there too.
            AddSeparator(node, ref index);

            // Cut, Paste, Paste from clipboard and Delete change the document and are left out of
            // read-only trees. Copy, the path and ID copies and the XML markup copy are offered in
            // every tree.
            if (!IsReadonly)
            {
                node.Commands.Insert(
                    index++,
                    new AMLNodeCommand(CutCommand)
                        {
                            Identifier = AMLEDITOR,
                            Name = "Cut",
                            Info = "Cuts the selected CAEX element.",
                            InputGesture = "Ctrl+X",
                            IsEnabled = true
                        });
            }

            node.Commands.Insert(
                index++,
                new AMLNodeCommand(CopyCommand)
                    {
                        Identifier = AMLEDITOR,
                        Name = "Copy",
                        Info = "Copies the selected CAEX element.",
                        InputGesture = "Ctrl+C",
                        IsEnabled = true
                    });

            if (!IsReadonly)
            {
                node.Commands.Insert(
                    index++,
                    new AMLNodeCommand(PasteCommand)
                        {
                            Identifier = AMLEDITOR,
                            Name = "Paste",
                            Info = "Pastes the CAEX element from the last 'copy' or 'cut' operation on the selected object.",
                            InputGesture = "Ctrl+V",
                            IsEnabled = true
                        });
            }

            node.Commands.Insert(
                index++,
                new AMLNodeCommand(CopyCAEXPathCommand)
                    {
                        Identifier = AMLEDITOR,
                        Name = "Copy CAEX path",
                        Info = "Copies the CAEX path of the selected object to the clipboard.",
                        IsEnabled = true
                    });

            // The ID entry needs a non-empty ID; the property pattern alone would also accept an
            // empty string.
            if (caex is CAEXObject { ID: { } } caexObject && !string.IsNullOrEmpty(caexObject.ID))
            {
                node.Commands.Insert(
                    index++,
                    new AMLNodeCommand(CopyCAEXIDCommand)
                        {
                            Identifier = AMLEDITOR,
                            Name = "Copy CAEX object ID",
                            Info = "Copies the ID of the selected object to the clipboard.",
                            IsEnabled = true
                        });
            }

            node.Commands.Insert(
                index++,
                new AMLNodeCommand(CopyToClipboardCommand)
                    {
                        Identifier = AMLEDITOR,
                        Name = "Copy XML markup",
                        InputGesture = "Ctrl+Shift+C",
                        Info = "Copies the XML markup of the selected object to the clipboard.",
                        IsEnabled = true
                    });

            if (!IsReadonly)
            {
                node.Commands.Insert(
                    index++,
                    new AMLNodeCommand(PasteFromClipboardCommand)
                        {
                            Identifier = AMLEDITOR,
                            Name = "Paste from clipboard",
                            Info = "Pastes a CAEX element from XML markup read from clipboard.",
                            InputGesture = "Ctrl+Shift+V",
                            IsEnabled = true
                        });
            }

            if (!node.IsOverridden)
            {
                if (!IsReadonly)
                {
                    node.Commands.Insert(
                    index++,
                    new AMLNodeCommand(DeleteCommand)
                    {
                        Identifier = AMLEDITOR,
                        Name = "Delete",
                        Info = "Deletes the selected CAEX element",
                        InputGesture = "Del",
                        IsEnabled = true
                    });
                }
            }

            AddSeparator(node, ref index);

            // Trees showing instance hierarchies or SystemUnitClass libraries get the Internal
            // Links toggle; UpdateLines applies the same tag test.
            if (this.CAEXTagNames.Contains("InstanceHierarchy") || this.CAEXTagNames.Contains("SystemUnitClassLib"))
            {
                node.Commands.Insert(
                     index++,
                     new AMLNodeCommand(ExpandInternalLinksCommand)
                     {
                         Identifier = AMLEDITOR,
                         Name = "Expand/Collapse all Internal Links",
                         IsEnabled = true
                     });
            }
        }
        /// <summary>
        /// Determines whether the specified library is extended by other libraries
        /// </summary>
        /// <param name="caexFile">The caex file.</param>
        /// <param name="externalDocument"></param>
        /// <param name="alias"></param>
        /// <returns></returns>
        private bool HasExtendedLibraries(CAEXFileType caexFile, out CAEXDocument externalDocument, out string alias)
        {
            // The out values are reset first, so callers never see values from an earlier call
            // when false is returned. Only the first external reference flagged as an extension is
            // considered, and its document is obtained through LoadOrGetReferencedDocument. The
            // result is true when any element enumerated from that document's CAEXFile has this
            // tree's tag. If the document loads but holds no such library, the outs are still
            // filled while false is returned.
            externalDocument = null;
            alias = null;
            ExternalReferenceType extensionReference = caexFile.ExternalReference.FirstOrDefault(e => e.IsExtensionReference);
            if (extensionReference is null)
            {
                return false;
            }
            var externalDoc = MainViewModel.ReferenceResolverService.LoadOrGetReferencedDocument(extensionReference);
            if (externalDoc.Item1 == null)
            {
                return false;
            }

            externalDocument = externalDoc.Item1;
            alias = extensionReference.Alias;
            return externalDoc.Item1.CAEXFile.Any(l => l.TagName == TagName);
        }

        /// <summary>
        /// Maps the library tag shown by the tree to the class kind it holds, for the "Find ...
        /// online" captions. Any other display name yields an empty string.
        /// </summary>
        private string GetClassName()
        {
            switch (DisplayName)
            {
                case "InterfaceClassLib": return "InterfaceClass";
                case "RoleClassLib": return "RoleClass";
                case "SystemUnitClassLib": return "SystemUnitClass";
                case "AttributeTypeLib": return "AttributeType";
                default: return "";
            }
        }

        /// <summary>
        /// Commands delegate to check if a new CAEX node could be created in the selected object
        /// </summary>
        /// <param name="parameter">
        /// xml attribute use to determine the type and the available cardinality
        /// </param>
        /// <returns>true, if the command could be executed otherwise false</returns>
        private bool AddCAEXObjectCommandCanExecute(object parameter)
        {
            // && binds tighter than ||, so this refuses in three situations. First, the tree is
            // read-only. Second, the tree lists the Attribute tag but is not the AttributeTypeLib
            // tree, and its root cannot hold attributes. Third, a node is selected that is
            // deleted, inherited, a mirror, or inside a read-only library.
            if (IsReadonly || TagName != "AttributeTypeLib" && CAEXTagNames.Contains("Attribute") && Root?.CAEXObject is not IObjectWithAttributes
                || SelectedNode != null && (SelectedNode.IsDeleted || SelectedNode.IsDerived || SelectedNode.IsMirror || MainViewModel.IsElementInReadonlyLibrary(SelectedCAEXObject)))
            {
                return false;
            }

            // An InternalLink needs a partner interface, so for a selected ExternalInterface the
            // decision goes to CanLinkInterfaces, with no second side given.
            if (SelectedCAEXObject is ExternalInterfaceType && parameter is string t && t == "InternalLink")
            {
                return Restrictions.CanLinkInterfaces(SelectedCAEXObject, null, out _);
            }

            // Every other name is allowed whenever a document is open; the concrete add action
            // does its own checks.
            return MainViewModel.Instance.CAEXDocument is not null;
        }

        /// <summary>
        /// Gets the command to add an instance of a type from an external referenced library.
        /// </summary>
        public RelayCommand<object> AddFromExternalTypeCommand =>
            _addFromExternalTypeCommand ??= new RelayCommand<object>(AddFromExternalTypeCommandCanExecute, AddFromExternalTypeCommandExecute);

        /// <summary>
        /// async void lets this command handler await the catalog flow; the continuation after the
        /// await resumes on the UI thread.
        /// </summary>
        private async void AddFromExternalTypeCommandExecute(object obj)
        {
            // The parameter is the tag name stored on the "... from external type" menu entries,
            // and anything else is ignored. Without a selection, the root node is the target.
            string name = obj as string;
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            AMLNodeViewModel node = SelectedElements.FirstOrDefault() ?? Root;
            if (node == null)
            {
                return;
            }

            var caex = (CAEXBasicObject)node.CAEXNode.CreateCAEXWrapper();
            await AddTypeInstance(caex, node, name);
        }

        /// <summary>
        /// Mirrors the checks in the execute method, and additionally refuses the three mapping
        /// element names even when a target exists.
        /// </summary>
        private bool AddFromExternalTypeCommandCanExecute(object arg)
        {
            string name = arg as string;
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            if ((SelectedElements.FirstOrDefault() ?? Root) == null)
            {
                return false;
            }

            if (name == "InterfaceIDMapping" || name == "InterfaceNameMapping" || name == "MappingObject")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Command delegate to add any kind of CAEX objects to the selected node depending on name or operation
        /// </summary>
        /// <param name="parameter">
        /// the CommandParameter property case may be a human readable name, a string of xml code or a SelectionChangedEventArgs
        /// that need to be evaluated to determine the CAEX type that shall be added
        /// </param>
        private void AddCAEXObjectCommandExecute(object parameter)
        {
            // The name comes from a string parameter or from a dropdown selection event. Selection
            // events count only while AcceptSelection(true) is in force; see
            // GetObjectNameFromParameter.
            if (!GetObjectNameFromParameter(parameter, out string name))
            {
                return;
            }

            AMLNodeViewModel node = SelectedElements.FirstOrDefault() ?? Root;
            if (node == null)
            {
                return;
            }

            var caex = (CAEXBasicObject)node.CAEXNode.CreateCAEXWrapper();
            // The dispatch order matters. Names registered in CreatorActions.AddElementDictionary
            // win, then the constraint names, then InternalLink, and anything else goes to
            // MainViewModel.AddItem. Item1 of a dictionary entry is the add action, called with
            // the wrapper and the name.
            if (CreatorActions.AddElementDictionary.TryGetValue(name, out var addAction))
            {
                addAction.Item1(caex, name);
            }
            else if (IsConstraint(name))
            {
                MainViewModel.Instance.AddConstraint(caex, name);
                // After a constraint is added, the status update below uses the generic name
                // "Constraint" instead of the concrete constraint type.
                name = "Constraint";
            }
            else if (name == "InternalLink")
            {
                // The link starts at the first selected node with an empty partner, and
                // UpdateBinding is passed along as a callback.
                EditorActions.AddInternalLink(
                                    this.SelectedElements.First(),
                                    string.Empty,
                                    this.UpdateBinding);
            }
            else
            {
                MainViewModel.Instance.AddItem(caex, name);
            }

            // Lets CreatorCommands refresh the state of its creator entries for the target after
            // the add.
            CreatorCommands.UpdateCommandStatus(node, caex, name);
        }
        /// <summary>
        /// Add a type instance from external referenced library
        /// </summary>
        /// <param name="caex"></param>
        /// <param name="targetNode"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private async Task<bool> AddTypeInstance(CAEXBasicObject caex, AMLNodeViewModel targetNode, string name)
        {
            // The class catalog loads only once the dialog window has raised Loaded, so the window
            // opens before loading completes. ShowDialog blocks until the user closes it, and the
            // flow continues only for an OK result with a selected class.
            ClassTreeViewModel vm = new ClassTreeViewModel(name, MainViewModel.Instance.CAEXDocument);
            var window = new ClassTree(vm);
            window.Loaded += async (o, s) => await vm.LoadCatalog();
            window.ShowDialog();
            if (vm.Result == System.Windows.Forms.DialogResult.OK && vm.SelectedClass != null)
            {
                CAEXObject pasteObject;
                // A class from a library the document does not reference yet needs an external
                // reference first. It is appended inside a transaction, with an alias derived from
                // the download link, and the split dialog lets the user change the alias while the
                // path stays read-only. Cancelling, or an invalid entry, ends the transaction and
                // runs Undo, which takes the new reference out again.
                if (vm.SelectedClass.Extern)
                {
                    MainViewModel.BeginTransaction("Add External Reference");
                    var alias = new AMLFileMetaModel(vm.SelectedClass.Library.DownloadLink, AMLFileContentType.CAEXDocument).AliasNameFromParts;
                    var newExtref = MainViewModel.Instance.CAEXDocument.CAEXFile.ExternalReference.Append(
                        new[] {
                            ("Alias", (object)alias),
                            ("Path", vm.SelectedClass.Library.DownloadLink)
                        });
                    var splitDialogViewModel = new SplitDialogViewModel("PasteCAEXTree") { Mode = "AML", Alias = alias, Path = vm.SelectedClass.Library.DownloadLink, ExternalReference = newExtref, PathIsReadOnly = true };
                    new SplitDialog(splitDialogViewModel).ShowDialog();
                    if (!splitDialogViewModel.IsValid || splitDialogViewModel.IsCanceled)
                    {
                        MainViewModel.EndTransaction();
                        MainViewModel.Instance.UndoCommand.Execute(null);
                        return false;
                    }
                    newExtref.Alias = splitDialogViewModel.Alias;
                    newExtref.Path = splitDialogViewModel.Path;
                    MainViewModel.EndTransaction();
                    MainViewModel.Instance.UpdateExternalReferenceList();
                }
                // Whether the reference is new or already existed, it is looked up in the
                // refreshed list by comparing paths with the download link; no match ends the flow
                // with false.
                var extref = MainViewModel.Instance.ExternalReferenceFiles.FirstOrDefault(e => e.ExternalReference.PathAreEqual(vm.SelectedClass.Library.DownloadLink));
                if (extref == null)
                {
                    return false;
                }
                // The external document is loaded before the class is searched by its CAEX path in
                // it; a missing document or a missing class returns false.
                await MainViewModel.Instance.LoadExternalsAsync(extref);
                if (extref.ExternalDocument == null)
                {
                    return false;
                }
                pasteObject = extref.ExternalDocument.FindByPath(vm.SelectedClass.CAEXPath);
                if (pasteObject == null)
                {
                    return false;
                }

                // An AttributeFamilyType pasted onto an AttributeType becomes a semantic
                // reference. The option's edited name is preset to the catalog ID, the semantic
                // reference action is added to the dialog's options, and PasteCloseAction runs
                // when the paste window closes. Every other combination gets the normal option
                // list.
                if (targetNode.CAEXObject is AttributeTypeType && pasteObject is AttributeFamilyType)
                {
                    PasteActions.SemanticReferenceAction.Option.EditedName = vm.SelectedClass.ID;
                    PasteCaexObjectOnTarget(pasteObject, null, targetNode, "Add semantic reference", () => PasteCloseAction(extref), false);
                }
                else
                {
                    PasteCaexObjectOnTarget(pasteObject, null, targetNode, "", null, false);
                }

                // true means the paste was started. PasteCaexObjectOnTarget shows a modeless
                // window and returns at once, so whether anything is actually pasted is decided
                // later in that window.
                return true;
            }
            return false;
        }

        /// <summary>
        ///  close paste action, 
        /// </summary>
        /// <param name="externalReference"></param>
        private void PasteCloseAction(ExternalReferenceViewModel externalReference)
        {
            // The external reference is kept while any element of the document still uses its
            // alias. Otherwise its external views are unloaded before the reference element is
            // removed, so a semantic-reference paste that added nothing leaves no unused reference
            // behind.
            if (MainViewModel.Instance.CAEXDocument.ElementsWithAliasReference(externalReference.ExternalReference.Alias).Any())
            {
                return;
            }
            MainViewModel.Instance.UnloadExternalViews(externalReference);
            externalReference.ExternalReference.Remove();
        }

        /// <summary>
        ///   Adds the commands of a node to the AML menubar
        /// </summary>
        /// <param name="node">
        ///   The node.
        /// </param>
        private void AddCommands(AMLNodeViewModel node)
        {
            // Nodes without an XML element, or whose element belongs to no document, get no
            // commands.
            if (node is null || node.CAEXNode is null || node.CAEXNode.Document is null)
            {
                return;
            }

            int index = 0;
            // Group nodes get no commands at all; index stays at 0.
            if (node is AMLNodeGroupViewModel)
            {
                return;
            }
            // Creator and edit entries come first, and the shared index makes AddBaseCommands
            // insert after them. Read-only trees only get the base commands.
            if (!IsReadonly)
            {
                AddCreatorCommands(node, ref index);
                AddEditCommands(node, ref index);
            }
            AddBaseCommands(node, ref index);
        }
        /// <summary>
        ///   Evaluates if the context menu should show certain commands based on cardinality and position of the CAEX element <param
        ///    name="node">
        ///      The node.
        ///    </param>
        /// <param name="index">
        ///   The index.
        /// </param>
        protected virtual void AddCreatorCommands(AMLNodeViewModel node, ref int index)
        {
            if (CreatorCommands is null)
            {
                return;
            }
            // This first list only shows which of Attribute, InternalElement and ExternalInterface
            // can be created. The loop below asks CreatorCommands again and binds the entries it
            // gets back.
            List<AMLNodeCommand> creatorCommand = CreatorCommands.CAEXObjectCreatorCommands(node).ToList();
            bool hasAttribute = creatorCommand.Any(cmd => cmd.Name == "Attribute");
            bool hasObject = creatorCommand.Any(cmd => cmd.Name == "InternalElement");
            bool hasInterface = creatorCommand.Any(cmd => cmd.Name == "ExternalInterface");

            AMLNodeCommand viewCommand = new AMLNodeCommand { Identifier = AMLEDITOR, Name = "Add...", IsEnabled = true };
            // Entries are sorted by name and all bound to AddCAEXObjectCommand. Attribute gets
            // Ctrl+A and InternalElement gets Ctrl+I; other names keep whatever gesture they came
            // with.
            foreach (var command in CreatorCommands.CAEXObjectCreatorCommands(node).OrderBy(c => c.Name))
            {
                command.Command = AddCAEXObjectCommand;
                viewCommand.Commands.Add(command);
                command.InputGesture = command.Name switch
                {
                    "Attribute" => "Ctrl+A",
                    "InternalElement" => "Ctrl+I",
                    _ => command.InputGesture,
                };
            }

            // A separator always follows the plain creator entries, before the special templates.
            viewCommand.Commands.Add(new AMLNodeCommand { IsEnabled = true, IsSeparator = true });
            // Frame and ListType entries are offered only where a plain Attribute can be created;
            // a frame also needs Restrictions.CanAddAMLFrame to agree for this node.
            if (hasAttribute)
            {
                if (Restrictions.CanAddAMLFrame(node.CAEXObject))
                {
                    viewCommand.Commands.Add(CreatorCommands.CreateAddObjectCommand("Frame", AddCAEXObjectCommand));
                }

                viewCommand.Commands.Add(CreatorCommands.CreateAddObjectCommand("ListType", AddCAEXObjectCommand));
            }

            // Where InternalElements can be added, more templates follow. Facet is offered except
            // directly under an instance hierarchy or SystemUnitClass library, then Group, and
            // Port only when CAEX 3 support is off. Last comes an InternalElement entry whose
            // "+AML+InternalElement" parameter, per its Info text, adds a base role reference.
            if (hasObject)
            {
                if (node.CAEXNode.Name.LocalName != "InstanceHierarchy" && node.CAEXNode.Name.LocalName != "SystemUnitClassLib")
                {
                    viewCommand.Commands.Add(CreatorCommands.CreateAddObjectCommand("Facet", AddCAEXObjectCommand));
                }

                viewCommand.Commands.Add(CreatorCommands.CreateAddObjectCommand("Group", AddCAEXObjectCommand));
                if (!MainViewModel.CAEX3Enabled)
                {
                    viewCommand.Commands.Add(CreatorCommands.CreateAddObjectCommand("Port", AddCAEXObjectCommand));
                }

                AMLNodeCommand elementMapping = CreatorCommands.CreateAddObjectCommand("InternalElement {..}", AddCAEXObjectCommand);
                elementMapping.InputGesture = "Add";
                elementMapping.Info = "Add InternalElement with AutomationMLBaseRole reference";
                viewCommand.Commands.Add(elementMapping);
                elementMapping.Parameter = "+AML+InternalElement";
            }
            else
            {
                // Even where InternalElements cannot be added, an element that is itself an AML
                // group still offers Group.
                if (node.CAEXObject is InternalElementType { } ie && ie.IsAMLGroup())
                {
                    viewCommand.Commands.Add(CreatorCommands.CreateAddObjectCommand("Group", AddCAEXObjectCommand));
                }
            }
            if (hasInterface)
            {
                AMLNodeCommand interfaceMapping = CreatorCommands.CreateAddObjectCommand("ExternalInterface {..}", AddCAEXObjectCommand);
                interfaceMapping.InputGesture = "Ctrl+Add";
                interfaceMapping.Info = "Add ExternalInterface with AutomationMLBaseInterface reference";
                interfaceMapping.Parameter = "+AML+ExternalInterface";
                viewCommand.Commands.Add(interfaceMapping);
            }

            // Instances of a class that an external library holds (a referenced one or one of the
            // class catalogue).
            foreach (var name in new[] { "Attribute", "ExternalInterface", "InternalElement" }.Where(n => creatorCommand.Any(c => c.Name == n)))
            {
                // Each entry passes its tag name as Parameter, and
                // AddFromExternalTypeCommandExecute opens the class catalog filtered by that name.
                viewCommand.Commands.Add(new AMLNodeCommand(AddFromExternalTypeCommand) { Identifier = AMLEDITOR, Name = $"{name} from external type", Parameter = name, IsEnabled = true });
            }

            if (viewCommand.Commands.Count <= 0)
            {
                return;
            }

            // The whole creator menu goes in as a single "Add..." entry at the current index.
            node.Commands.Insert(index++, viewCommand);
        }
        /// <summary>
        /// Determine if the source item can be drag drop to the target tree
        /// </summary>
        /// <param name="treeView">may be null in rendering context</param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        protected bool DragDropCanExecute(AMLTreeViewModel treeView, AMLNodeViewModel source, AMLNodeViewModel target)
        {
            // While a paste window is open (_pasteProcessActive), every drop is refused, as are
            // drops on group nodes and drops into read-only trees.
            if(target == null) return false;
            if (_pasteProcessActive) return false;
            if (target is AMLNodeGroupViewModel || IsReadonly)
            {
                return false;
            }
            if (source == null)
            {
                return false;
            }

            // A drop on a library tree is accepted when the source's tag equals that tree's tag,
            // for example a RoleClassLib onto the RoleClassLib tree, and the read-only library
            // test is not applied. Any other target is refused when it lies in a read-only
            // library.
            if (target is AMLLibraryViewModel tvm && source.CAEXObject.TagName == tvm.TagName)
            {
                return true;
            }

            return !MainViewModel.IsElementInReadonlyLibrary(target.CAEXObject);
        }
        /// <summary>
        /// Apply drag drop operation to current document.
        /// </summary>
        /// <param name="treeView"></param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        protected void DragDropExecute(AMLTreeViewModel treeView, AMLNodeViewModel source, AMLNodeViewModel target)
        {
            // Rechecks its preconditions itself, because PasteCommandExecute calls this method
            // directly without going through DragDropCanExecute.
            if (source == target)
            {
                return;
            }

            if (target is AMLNodeGroupViewModel)
            {
                return;
            }

            if (IsReadonly)
            {
                return;
            }
            if (source == null || target == null)
            {
                return;
            }
            if(source.CAEXNode == null)
            {
                return;
            }
            // A target without an XML element is accepted only when it is a library tree whose tag
            // equals the source's tag.
            if (target.CAEXNode == null)
            {
                if (target is not AMLLibraryViewModel tvm || tvm.TagName != source.CAEXObject.TagName)
                {
                    return;
                }
            }
            // Exceptions raised while starting the paste, such as the detached-source exception
            // thrown by PasteCaexObjectOnTarget, are caught and ignored here.
            try
            {
                PasteCaexObjectOnTarget(source.CAEXObject, source, target, "");
            }
            catch { }
        }

        /// <summary>
        /// Only objects that implement IDigitalSigned have a state. null stands for no state, and
        /// is also what results when no library signature service is set.
        /// </summary>
        protected override bool? GetVerificationState(CAEXObject caexObject, out string service)
        {
            service = null;
            if (caexObject is null)
            {
                return null;
            }
            if (caexObject is IDigitalSigned signedObject)
            {
                return MainViewModel.Instance.LibrarySignature?.GetVerificationState(signedObject, out service);
            }
            return null;
        }

        /// <summary>
        /// Update tree on property changed event of AML Setting.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void LayoutPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Given a property name, SetLayoutOptions edits TreeViewLayout in place instead of a
            // copy. Mirror display needs its own tree walk, because each mirror node keeps its own
            // ShowMirrorData flag.
            SetLayoutOptions(e.PropertyName);
            if (e.PropertyName == "MirrorTreeEnabled" && Root is not null)
            {
                SetMirrorDataForTree(Root, TreeViewLayout.ShowMirrorTree);
            }
        }

        /// <summary>
        /// Determines if the current selected node can pasted the current clipboard content
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        protected virtual bool PasteCommandCanExecute(object parameter)
        {
            // Refused for read-only trees, without a document, and when the selected node is a
            // mirror, inherited, deleted or inside a read-only library. After that, something must
            // have been copied or cut and still have an XML element.
            if (IsReadonly || MainViewModel.Instance.CAEXDocument == null || SelectedNode != null && (SelectedNode.IsMirror || SelectedNode.IsDerived || SelectedNode.IsDeleted || MainViewModel.IsElementInReadonlyLibrary(SelectedCAEXObject)))
            {
                return false;
            }

            if (MainViewModel.Instance.CopiedNode == null || MainViewModel.Instance.CopiedNode.CAEXNode == null)
            {
                return false;
            }
            AMLNodeViewModel node = SelectedElements.FirstOrDefault();
            // Group nodes never accept pastes, and a real node applies the drag-drop rules to the
            // copied node. With no selection, only an element of this tree's own tag can be
            // pasted, which PasteCommandExecute imports at file level.
            return node switch
            {
                AMLNodeGroupViewModel _ => false,
                not null => DragDropCanExecute(this, MainViewModel.Instance.CopiedNode, node),
                _ => MainViewModel.Instance.CopiedNode.CAEXObject.TagName == TagName,
            };
        }

        /// <summary>
        /// Paste the current clipboard content to the current selected node
        /// </summary>
        /// <param name="parameter"></param>
        protected virtual void PasteCommandExecute(object parameter)
        {
            AMLNodeViewModel target = SelectedElements.FirstOrDefault();
            if (target == null)
            {
                // Without a selection the copied element is imported into the CAEX file in its own
                // undoable transaction, without the paste dialog.
                MainViewModel.BeginTransaction("Copy Library");
                MainViewModel.Instance.CAEXDocument.CAEXFile.Import(MainViewModel.Instance.CopiedNode.CAEXObject);
                MainViewModel.EndTransaction();
                return;
            }
            // Otherwise the paste behaves like dropping the copied node onto the selection, which
            // opens the paste window.
            DragDropExecute(this, MainViewModel.Instance.CopiedNode, target);
        }

        /// <summary>
        ///   Selecteds the elements changed.
        /// </summary>
        /// <param name="sender">
        ///   The sender.
        /// </param>
        /// <param name="e">
        ///   The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.
        /// </param>
        protected override void SelectedElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The base class updates its selection state first; everything below only maintains
            // navigation history and rebuilds menus and bindings.
            base.SelectedElementsChanged(sender, e);

            // do not process if the selection change derives from a drag and drop process
            if (IsDragging)
            {
                return;
            }

            // Do not process, if there is no document (i.e. during load)
            if (!MainViewModel.Instance.DocumentExists)
            {
                return;
            }

            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Only the first added node is considered. It is pushed onto the navigation
                // history unless it equals the current location, so selecting the same element
                // again adds no duplicate entry.
                var node = e.NewItems?.OfType<AMLNodeViewModel>().FirstOrDefault();

                if (node?.Tree is not null && node.CanNavigate && node.IsVisible)
                {
                    if (MainViewModel.Navigator?.Current is not null && node.CAEXNode is not null)
                    {
                        // Do not push if selected item is equal visited item
                        if ((MainViewModel.Navigator?.Current as AMLTreeNodeLocation)?.AmlNode != node.CAEXNode)
                        {
                            MainViewModel.Navigator?.PushLocation(new AMLTreeNodeLocation(this, node));
                        }
                    }
                    else if (node.CAEXNode is not null)
                    {
                        MainViewModel.Navigator?.PushLocation(new AMLTreeNodeLocation(this, node));
                    }
                }
            }

            // Commands, addible items and bindings are rebuilt on every selection change, removals
            // included, so menus always match the current selection.
            ConfigureMethods();
            BuildAddibleItemsList();
            MainViewModel.Instance.UpdateBindings();
            UpdateBinding();
        }

        /// <summary>
        /// Besides the base selection, the link is also selected in the relations property view.
        /// </summary>
        protected override void SelectLink(InternalLinkType link)
        {
            base.SelectLink(link);
            if (link is null)
            {
                return;
            }
            MainViewModel.Instance.RelationsViewModel.PropertyView.Select(link);
        }

        /// <summary>
        /// The relations view is activated at Background priority, after work of higher priority
        /// queued by the base call. Its InternalLinksToElement section is then expanded when it
        /// exists.
        /// </summary>
        protected override void ShowHiddenLinksCommandExecute(object parameter)
        {
            base.ShowHiddenLinksCommandExecute(parameter);

            var dispatcher = View?.Dispatcher ?? Application.Current.Dispatcher;

            if (parameter is AMLNodeViewModel)
            {
                dispatcher?.BeginInvoke(
                    DispatcherPriority.Background,
                    new ThreadStart(
                        () =>
                            {
                                MainViewModel.Instance.RelationsViewModel.PropertyView.Activate();
                                if (MainViewModel.Instance.RelationsViewModel.CAEXRelationEditor?.InternalLinksToElement is not null)
                                {
                                    MainViewModel.Instance.RelationsViewModel.CAEXRelationEditor.InternalLinksToElement.IsExpanded = true;
                                }
                            }));
            }
        }

        /// <summary>
        /// Gets all existing AML Libraries of the tree's type from the extended document.
        /// </summary>
        /// <param name="extendedDocument">The extended document.</param>
        /// <returns>The extended libraries.</returns>
        private List<CAEXObject> ExtendedLibraries(CAEXDocument extendedDocument)
        {
            // The list is filled according to TagName. An instance hierarchy tree, any other tag,
            // and any read-only tree all yield an empty list.
            List<CAEXObject> result = new List<CAEXObject>();
            if (IsReadonly)
            {
                return new List<CAEXObject>();
            }
            switch (TagName)
            {
                case "RoleClassLib":
                    foreach (RoleClassLibType library in extendedDocument.RoleClassLib)
                    {
                        result.Add(library);
                    }
                    break;

                case "InterfaceClassLib":
                    foreach (InterfaceClassLibType library in extendedDocument.InterfaceClassLib)
                    {
                        result.Add(library);
                    }
                    break;

                case "SystemUnitClassLib":
                    foreach (SystemUnitClassLibType library in extendedDocument.SystemUnitClassLib)
                    {
                        result.Add(library);
                    }
                    break;
                case "AttributeTypeLib":
                    foreach (AttributeTypeLibType library in extendedDocument.AttributeTypeLib)
                    {
                        result.Add(library);
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Executes the a paste operation on the current selected target node
        /// </summary>
        /// <param name="caexSource"></param>
        /// <param name="sourceNode"></param>
        /// <param name="targetNode"></param>
        /// <param name="allowedAction"></param>
        /// <param name="closeAction"></param>
        /// <param name="fromClipboard"></param>
        private void PasteCaexObjectOnTarget(
            CAEXWrapper caexSource,
            AMLNodeViewModel sourceNode,
            AMLNodeViewModel targetNode,
            string allowedAction = "",
            Action closeAction = null,
            bool fromClipboard = false)
        {
            // When no source object is given, the source node's wrapper is used; the drag-drop
            // path passes it explicitly.
            if (caexSource is null)
            {
                caexSource = sourceNode.CAEXObject;
            }
            // Clipboard content is parsed into a detached element with no document, so the missing
            // document is tolerated only for clipboard pastes and for the cut node, whose element
            // the cut detached: it is inserted as clipboard content is.
            if (caexSource.CAEXDocument is null && !fromClipboard)
            {
                if (sourceNode == null || sourceNode != MainViewModel.Instance.CopiedNode)
                {
                    throw new Exception("Source Document is null in paste");
                }
                // The re-entry handles the cut element as clipboard content restricted to the copy
                // action, so it can only be added back as a copy.
                PasteCaexObjectOnTarget(caexSource, null, targetNode, PasteActions.COPY_ACTION, closeAction, true);
                return;
            }
            // Pasting is also skipped for inherited source nodes and for sources marked for
            // deletion.
            if (caexSource == null || targetNode == null || sourceNode?.IsDerived == true || caexSource.ChangeMode == ChangeMode.Delete)
            {
                return;
            }

            // connect dialog with options
            PasteDialogViewModel pasteDialog = CreatePasteDialog(caexSource, sourceNode, targetNode, allowedAction, out PasteActionList options);
            // CreatePasteDialog returns null when no paste action fits this source and target, and
            // then no window opens.
            if (pasteDialog is null)
            {
                return;
            }

            // While the window is open, selecting another tree node retargets the same dialog.
            // Passing null as the target makes ChangePasteTarget use the new SelectedNode.
            _changePasteTargetHandler = (object _, AmlNodeEventArgs __) =>
                                           {
                                               ChangePasteTarget(pasteDialog, caexSource, sourceNode, null, allowedAction);
                                           };

            // The paste is applied only when the dialog raises PasteApplied. ActionSource exposes
            // the source node just for the duration of ApplyPaste.
            pasteDialog.PasteApplied += (o, e) =>
                {
                    ActionSource = sourceNode;
                    ApplyPaste(pasteDialog, options, caexSource, targetNode, e);
                    ActionSource = null;
                };
            SelectionChanged -= _changePasteTargetHandler;
            SelectionChanged += _changePasteTargetHandler;
            // The window is modeless (Show rather than ShowDialog) and owned by the main window,
            // so the user can keep selecting nodes. Closing it runs closeAction and then
            // ResetOptions, which clears _pasteProcessActive and detaches the retarget handler.
            Window newWindow = new PasteSpecialDialog(pasteDialog) { Owner = MainViewModel.Instance.View };
            _pasteProcessActive = true;
            newWindow.Closed += (o, e) =>
            {
                closeAction?.Invoke();
                ResetOptions(options);
            };
            newWindow.Show();
        }

        /// <summary>
        /// Determines if the current selected node can pasted the current clipboard content
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool PasteFromClipboardCommandCanExecute(object parameter)
        {
            // Check if clipboard contains any text that can be converted to an CAEX element 
            if (IsReadonly || SelectedNode != null && (SelectedNode.IsMirror || SelectedNode.IsDeleted || SelectedNode.IsDerived || MainViewModel.IsElementInReadonlyLibrary(SelectedCAEXObject)))
            {
                // The gating mirrors PasteCommandCanExecute, but the candidate comes from parsing
                // the clipboard on every requery rather than from CopiedNode.
                return false;
            }

            if (MainViewModel.Instance.CAEXDocument == null)
            {
                return false;
            }

            AMLNodeViewModel node = SelectedElements.FirstOrDefault();
            if (node is AMLNodeGroupViewModel)
            {
                return false;
            }
            CAEXWrapper element = CAEXFromClipboard();
            if (element == null)
            {
                return false;
            }

            // Without a selection, only an element of this tree's tag can be pasted;
            // PasteFromClipboardCommandExecute then imports it at file level.
            if (node == null)
            {
                return element.TagName == TagName;
            }
            // With a target node, the parsed element must allow the "Add a copy" action there, the
            // only action the execute path lets the dialog offer.
            return PasteActions.GetActions(element, null, node, out PasteActionList _).Any(action => action.Option.Name == "Add a copy");
        }

        /// <summary>
        /// Paste the current clipboard content to the current selected node
        /// </summary>
        /// <param name="parameter"></param>
        private void PasteFromClipboardCommandExecute(object parameter)
        {
           // The clipboard is parsed a second time here, because the result from CanExecute is not
           // kept.
           CAEXWrapper element = CAEXFromClipboard();
            // With no selection the element is imported at file level, as Paste does.
            AMLNodeViewModel target = MainViewModel.Instance.ActiveHierarchy.SelectedElements.FirstOrDefault();
            if (target == null)
            {
                MainViewModel.BeginTransaction("Copy Library");
                MainViewModel.Instance.CAEXDocument.CAEXFile.Import(element);
                MainViewModel.EndTransaction();
                return;
            }
            // The parsed element belongs to no document, so fromClipboard is true to pass the
            // detached-source check in PasteCaexObjectOnTarget, and only "Add a copy" is offered.
            PasteCaexObjectOnTarget(
                element,
                null,
                target,
                "Add a copy",
                null,
                true);
        }

        /// <summary>
        /// Walks only visible children, and redraws links only on nodes that have links and
        /// currently show them. Capture runs it on the render tree, and again on the live tree
        /// afterwards.
        /// </summary>
        private void RefreshAllInternalLinks(AMLNodeViewModel node)
        {
            if (node is not null)
            {
                if (node is AMLNodeWithClassReference { HasLinks: true }r && r.ShowLinks)
                {
                    r.UpdateLinks(true, true, true, true);
                }

                if (node.VisibleChildren is not null)
                {
                    foreach (AMLNodeViewModel child in node.VisibleChildren)
                    {
                        RefreshAllInternalLinks(child);
                    }
                }
            }
        }

        /// <summary>
        ///   Determines whether execute the specified parameter is save.
        /// </summary>
        /// <param name="parameter">
        ///   The parameter.
        /// </param>
        private bool RemoveSplitPointCommandCanExecute(object parameter)
        {
            // Enabled only for a split-point-capable selection that the split service already
            // lists.
            return SelectedElements.FirstOrDefault()?.CAEXObject is ISplitPoint splitObject && HasSplitPoint(splitObject);
        }

        /// <summary>
        /// Restores options states
        /// </summary>
        /// <param name="options"></param>
        private void ResetOptions(PasteActionList options)
        {
            // Runs when the paste window closes. Every option is deselected, and names equal to
            // their default are emptied, so the next CreatePasteDialog assigns a fresh default
            // from its new source; names the user edited are kept.
            options.ForEach(
                o =>
                    {
                        o.Option.IsSelected = false;
                        if (o.Option.EditedName == o.Option.DefaultName)
                        {
                            o.Option.EditedName = "";
                        }
                    });
            _pasteProcessActive = false;
            SelectionChanged -= _changePasteTargetHandler;
        }

        /// <summary>
        /// Determines whether the command SelectAddibleItemsCommand is save for execution.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        /// <c>true</c> if [SelectAddibleItemsCommand] [the specified parameter]; otherwise, <c>false</c>.
        /// </returns>
        private bool SelectAddibleItemsCommandCanExecute(object parameter)
        {
            // A selected object that is deleted or inside a read-only library blocks adding, while
            // no selection passes this check.
            if (IsReadonly || SelectedCAEXObject is { } && (SelectedCAEXObject.IsDeleted || MainViewModel.IsElementInReadonlyLibrary(SelectedCAEXObject)))
            {
                return false;
            }

            // The same attribute-tree rule as in AddCAEXObjectCommandCanExecute.
            if (TagName != "AttributeTypeLib" && CAEXTagNames.Contains("Attribute") && Root?.CAEXObject is not IObjectWithAttributes)
            {
                return false;
            }

            if (SelectedElements.FirstOrDefault() is AMLNodeGroupViewModel) return false;

            // Also requires a document and at least one item in the list built by
            // BuildAddibleItemsList.
            return MainViewModel.Instance.CAEXDocument != null && AddibleItemsList.Count > 0;
        }

        /// <summary>
        /// Executes the the command SelectAddibleItemsCommand (opens the mini menu).
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void SelectAddibleItemsCommandExecute(object parameter)
        {
            // Raising the change lets views bound to AddibleItemsList refresh their dropdown.
            RaisePropertyChanged("AddibleItemsList");
            if (this is AMLAttributeTreeViewModel)
            {
                // only show the dropdown in this case, because double click on attribute node would be equivalent to this!
                return;
            }

            // With exactly one candidate and no multiple-choice mode, the item is added at once
            // without a menu. Example: if "RoleClass" is the only addible entry and
            // IsMultipleChoice is false, a RoleClass is added directly.
            if (!IsMultipleChoice && AddibleItemsList.Count == 1)
            {
                AddCAEXObjectCommandExecute(AddibleItemsList[0]);
            }
        }

        /// <summary>
        /// Always enabled: the menu entry is only inserted where a reference exists, and the
        /// execute method ignores other selections.
        /// </summary>
        private bool SelectBaseClassCommandCanExecute(object parameter)
        {
            return true;
        }

        private void SelectBaseClassCommandExecute(object parameter)
        {
            // The first matching case wins. A class whose RefBaseClassPath equals its parent's
            // name derives from that parent, so the parent is selected without a path lookup.
            // Other classes are resolved by path in the open document.
            switch (SelectedCAEXObject)
            {
                case IClassWithBaseClassReference icl when icl.CAEXParent is CAEXObject piclass && icl.RefBaseClassPath == piclass.Name:
                    MainViewModel.Instance.Select(icl.CAEXParent);
                    break;

                case IClassWithBaseClassReference icl:
                    MainViewModel.Instance.Select(MainViewModel.Instance.CAEXDocument.FindByPath(icl.RefBaseClassPath));
                    break;
                case InternalElementType ied:
                    MainViewModel.Instance.Select(ied.SystemUnitClass);
                    break;
                case ExternalInterfaceType eif:
                    MainViewModel.Instance.Select(eif.BaseClass);
                    break;
                case IObjectWithRoleReference r when r.RoleClass is not null:
                    MainViewModel.Instance.Select(r.RoleClass);
                    break;

                // Only non-mirror attributes are resolved through their type path;
                // SelectMasterCommand handles mirrors.
                case AttributeType iat when iat.Master is null && !string.IsNullOrEmpty(iat.RefAttributeType):
                    MainViewModel.Instance.Select(MainViewModel.Instance.CAEXDocument.FindByPath(iat.RefAttributeType));
                    break;
            }
        }

        private bool SelectClassReferenceCommandCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Collects every element that references the class by path in the class's own document.
        /// For an external class it adds elements of the open document that use the alias-qualified
        /// path. All of them are listed in a modal navigation dialog, and nothing opens when there
        /// are none.
        /// </summary>
        private void SelectClassReferenceCommandExecute(object parameter)
        {
            if (!(SelectedCAEXObject is IClassWithBaseClassReference wClass))
            {
                return;
            }

            var plainReferences = MainViewModel.LookupService.ElementsWithCAEXPathReference(((ICAEXWrapper)wClass).CAEXDocument().CAEXFile, wClass.CAEXPath()).Select(r => r.CaexObject);
            if (MainViewModel.ReferenceResolverService.IsExternal(MainViewModel.Instance.CAEXDocument, wClass.Node, out var alias, out _) &&
                !string.IsNullOrEmpty(alias))
            {
                var externalPath = ClassReferenceWithAlias.ClassReference(wClass.CAEXPath(), alias);
                IEnumerable<CAEXBasicObject> externalReferences = MainViewModel.LookupService.ElementsWithCAEXPathReference(MainViewModel.Instance.CAEXDocument.CAEXFile, externalPath).Select(r => r.CaexObject);

                plainReferences = plainReferences.Concat(externalReferences);
            }
            if (!plainReferences.Any())
            {
                return;
            }

            var viewModel = new ReferenceNavigationViewModel((CAEXBasicObject)wClass, plainReferences.ToList());
            var window = new ReferenceNavigation(viewModel);
            window.ShowDialog();
        }

        private bool SelectElementFromNameCommandCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The parameter is the referenced element stored on the menu entry; parameters that are
        /// not CAEXObjects are ignored.
        /// </summary>
        private void SelectElementFromNameCommandExecute(object parameter)
        {
            if ((parameter as CAEXObject) is CAEXWrapper wClass)
            {
                MainViewModel.Instance.Select(wClass);
            }
        }

        private bool SelectMasterCommandCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Returns without action for non-mirrors and for mirrors whose master cannot be found.
        /// </summary>
        private void SelectMasterCommandExecute(object parameter)
        {
            if (SelectedCAEXObject is not IMirror mirrorObject || mirrorObject.Master == null)
            {
                return;
            }

            // An attribute master lives in some attribute tree, so that tree's owner is selected
            // first. When the node found this way differs from the attribute tree's root,
            // AttributeSelectionChanged asks the attribute view to show it, and then the master
            // itself is selected.
            if (mirrorObject.Master is AttributeType iat)
            {
                var root = iat.AttributeTreeOwner;
                AMLNodeViewModel navigationResult = MainViewModel.Instance.Select(root, true, true);
                if (!Equals(MainViewModel.Instance.AttributeTree.Root, navigationResult))
                {
                    AttributeSelectionChanged?.Invoke(this, navigationResult);
                }
            }

            MainViewModel.Instance.Select(mirrorObject.Master);
        }

        private bool SelectMasterReferenceCommandCanExecute(object parameter)
        {
            return true;
        }

        private void SelectMasterReferenceCommandExecute(object parameter)
        {
            if (SelectedCAEXObject is not IMirror masterObject)
            {
                return;
            }

            if (!masterObject.IsMaster)
            {
                return;
            }

            // The mirror lookup depends on the master's type; any other IMirror gives null and the
            // method returns.
            IEnumerable<CAEXObject> references = masterObject switch
            {
                AttributeType iat => MainViewModel.LookupService.AttributeMirrors(iat),
                InternalElementType iie => MainViewModel.LookupService.InternalElementMirrors(iie),
                ExternalInterfaceType ifc => MainViewModel.LookupService.ExternalInterfaceMirrors(ifc),
                _ => null,
            };

            if (references is null)
            {
                return;
            }

            var plainReferences = references.OfType<CAEXBasicObject>().ToList();

            if (plainReferences.Count <= 0)
            {
                return;
            }

            var viewModel = new ReferenceNavigationViewModel((CAEXBasicObject)masterObject, plainReferences);
            var window = new ReferenceNavigation(viewModel);
            window.ShowDialog();
        }

        private bool SelectRelatedInterfaceCommandCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Lists, in a modal navigation dialog, all interfaces connected to the selected
        /// ExternalInterface through InternalLinks; nothing opens when there are none.
        /// </summary>
        private void SelectRelatedInterfaceCommandExecute(object parameter)
        {
            if (!(SelectedCAEXObject is ExternalInterfaceType ext))
            {
                return;
            }

            List<CAEXBasicObject> relatedInterfaces = ext.RelatedExternalInterfaces().OfType<CAEXBasicObject>().ToList();
            if (relatedInterfaces.Count <= 0)
            {
                return;
            }

            var viewModel = new ReferenceNavigationViewModel(ext, relatedInterfaces);
            var window = new ReferenceNavigation(viewModel);
            window.ShowDialog();
        }

        private bool SelectRoleClassReferenceCommandCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Lists the RoleClasses of all role references of the selected SystemUnitClass in a modal
        /// navigation dialog.
        /// </summary>
        private void SelectRoleClassReferenceCommandExecute(object parameter)
        {
            if (!(SelectedCAEXObject is SystemUnitClassType suc))
            {
                return;
            }

            IEnumerable<IObjectWithRoleReference> roles = suc.RoleReferences;
            if (roles.Any())
            {
                var viewModel = new ReferenceNavigationViewModel(suc, roles.Select(r => r.RoleClass).Cast<CAEXBasicObject>().ToList());
                var window = new ReferenceNavigation(viewModel);
                window.ShowDialog();
            }
        }

        /// <summary>
        /// Configures the layout options of the tree.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        private void SetLayoutOptions(string propertyName = null)
        {
            // Without a property name, as in the constructor, a copy of TreeViewLayout is filled
            // and applied. With a name, the live layout object is edited in place. Every setting
            // is read from AMLConfig by key and cast to its expected type.
            var wd = propertyName is null ? TreeViewLayout.Copy() : TreeViewLayout;
            wd.ShowAdditionalInformation = true;

            wd.ResolveExternals = AMLConfig.ResolveExternals;
            wd.ShowInterfaceGrouping = (bool)AMLConfig.Instance.GetPropertyValue("ShowVirtualInterfaceGroupNode");
            wd.ShowRoleGrouping = (bool)AMLConfig.Instance.GetPropertyValue("ShowVirtualRoleGroupNode");

            wd.ShowClassReference = (bool)AMLConfig.Instance.GetPropertyValue("ItemStyleWithReferencesEnabled");
            wd.ShowClassVersion = (bool)AMLConfig.Instance.GetPropertyValue("ItemStyleWithVersionEnabled");
            wd.ShowRoleReference = (bool)AMLConfig.Instance.GetPropertyValue("ItemStyleWithReferencesEnabled");
            wd.ShowClassVersion = (bool)AMLConfig.Instance.GetPropertyValue("ItemStyleWithVersionEnabled");

            wd.VerticalLineOffset = (int)AMLConfig.Instance.GetPropertyValue("VerticalLineOffset");
            wd.HorizontalLineOffset = (int)AMLConfig.Instance.GetPropertyValue("HorizontalLineOffset");

            wd.ShowFullClassPath = (bool)AMLConfig.Instance.GetPropertyValue("ShowFullPathInRoleReferenceItems");

            wd.DrawDashedLines = (bool)AMLConfig.Instance.GetPropertyValue("DrawDashedLines");
            wd.DrawColoredLines = (bool)AMLConfig.Instance.GetPropertyValue("DrawColoredLines");
            wd.ShowRoleReqNodes = (bool)AMLConfig.Instance.GetPropertyValue("RoleRequirementsEnabled");

            wd.ShowMirrorTree = (bool)AMLConfig.Instance.GetPropertyValue("MirrorTreeEnabled");
            wd.ShowLinkCardinality = (bool)AMLConfig.Instance.GetPropertyValue("LinkCardinalityEnabled");
            wd.AlwaysExpandLink = (bool)AMLConfig.Instance.GetPropertyValue("AlwaysExpandLink");
            wd.MaxNameWidth = (double)AMLConfig.Instance.GetPropertyValue("TreeNodeNameSize");
            // An unknown jump mode string keeps the mode of the current layout.
            wd.JumpMode = (string)AMLConfig.Instance.GetPropertyValue("LineJumpMode") switch
                {
                    "none" => AMLLayout.LineJumpModeEnum.None,
                    "jump over" => AMLLayout.LineJumpModeEnum.Jump,
                    "jump gap" => AMLLayout.LineJumpModeEnum.Gap,
                    _ => TreeViewLayout.JumpMode,
                };
            UpdateLayout(wd);
        }

        /// <summary>
        /// Descends until it meets a mirror with a master and stops there. A mirror already in the
        /// requested state is left alone; others get the flag and a tree refresh.
        /// </summary>
        private void SetMirrorDataForTree(AMLNodeViewModel node, bool showMirrorTree)
        {
            if (node is null)
            {
                return;
            }
            if (node.CAEXObject is IMirror m && m.Master is not null)
            {
                if (node.ShowMirrorData == showMirrorTree)
                {
                    return;
                }

                node.ShowMirrorData = showMirrorTree;
                node.RefreshTree(false, true);

                return;
            }
            foreach (AMLNodeViewModel child in node.Children)
            {
                SetMirrorDataForTree(child, showMirrorTree);
            }
        }

        /// <summary>
        ///   Executes the remove split point command.
        /// </summary>
        /// <param name="parameter">
        ///   The parameter.
        /// </param>
        private void SetRemoveSplitPointCommandExecute(object parameter)
        {
            // Serves both RemoveSplitPointCommand and SetSplitPointCommand by toggling. A
            // registered split point is removed and its marker cleared; an unregistered one is
            // registered and shows the SplitPoint image.
            AMLNodeViewModel node = SelectedElements.FirstOrDefault();
            if (node is not null && node.CAEXObject is ISplitPoint splitObject)
            {
                if (HasSplitPoint(splitObject))
                {
                    MainViewModel.SplitService.RemoveSplitPoint(splitObject);
                    node.AdditionalInformation = null;
                }
                else
                {
                    MainViewModel.SplitService.SetSplitPoint(splitObject);
                    node.AdditionalInformation = SplitPoint;
                }

                node.RefreshNodeInformation(false);
            }
            // The split-save command's state depends on the set of split points, so its CanExecute
            // is raised again.
            MainViewModel.Instance.SaveSplitModelPartsCommand.RaiseCanExecuteChanged();
            UpdateBinding();
        }

        /// <summary>
        ///   Determines whether [is set split command save]
        /// </summary>
        /// <param name="parameter">
        ///   The parameter.
        /// </param>
        private bool SetSplitPointCommandCanExecute(object parameter)
        {
            // Enabled only for a split-point-capable selection not yet listed by the split
            // service.
            return SelectedElements.FirstOrDefault()?.CAEXObject is ISplitPoint splitObject && !HasSplitPoint(splitObject);
        }

        /// <summary>
        /// Determines whether [is show inheritance command save].
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private bool ShowInheritanceCommandCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Executes the show inheritance command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ShowInheritanceCommandExecute(object parameter)
        {
            // Toggles display of inherited children for a class node. It then renames the entry
            // tagged SHOWINHERITANCE, so the caption reads Hide or Show according to the new
            // state.
            if (SelectedNode is null || SelectedCAEXObject is not IClassWithBaseClassReference)
            {
                return;
            }
            SelectedNode.ShowInheritance = !SelectedNode.ShowInheritance;
            AMLNodeCommand command = SelectedNode.Commands.FirstOrDefault(c => c.Identifier == SHOWINHERITANCE);

            if (command is not null)
            {
                command.Name = SelectedNode.ShowInheritance ? "Hide inherited elements" : "Show inherited elements";
            }
        }

        /// <summary>
        /// Determines whether [is show mirrored data] [the specified parameter].
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private bool ShowMirroredItemsCommandCanExecute(object parameter)
        {
            // Enabled for any object implementing IMirror, whatever its mirror state.
            return SelectedCAEXObject is IMirror;
        }

        /// <summary>
        /// Executes the show mirrored data command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ShowMirroredItemsCommandExecute(object parameter)
        {
            // Toggles mirror display for the node, and renames the entry tagged SHOWMIRRORED if
            // the node's menu holds one.
            if (SelectedNode is null || SelectedCAEXObject is not IMirror)
            {
                return;
            }
            SelectedNode.ShowMirrorData = !SelectedNode.ShowMirrorData;
            AMLNodeCommand command = SelectedNode.Commands.FirstOrDefault(c => c.Identifier == SHOWMIRRORED);

            if (command is not null)
            {
                command.Name = SelectedNode.ShowMirrorData ? "Hide mirrored elements" : "Show mirrored elements";
            }
        }

        /// <summary>
        /// Based on the children currently in the tree: true as soon as one inherited child is
        /// shown.
        /// </summary>
        private bool ShowsInheritance(AMLNodeViewModel node)
        {
            return node.Children.Any(n => n.IsDerived);
        }

        /// <summary>
        /// True as soon as one child of the node is a mirrored element.
        /// </summary>
        private bool ShowsMirrors(AMLNodeViewModel node)
        {
            return node.Children.Any(n => n.IsMirrored);
        }

        /// <summary>
        /// Enabled for any split-point-capable selection, registered or not.
        /// </summary>
        private bool SplitCommandCanExecute(object parameter)
        {
            return SelectedElements.FirstOrDefault()?.CAEXObject is ISplitPoint;
        }

        /// <summary>
        /// The selected object is passed as the parameter of the main view model's split-save
        /// command.
        /// </summary>
        private void SplitCommandExecute(object parameter)
        {
            MainViewModel.Instance.SaveSplitModelPartsCommand.Execute(SelectedElements.First()?.CAEXObject);
        }

        /// <summary>
        /// Like the other editing commands, refused in read-only trees, without a document, and
        /// inside read-only libraries.
        /// </summary>
        private bool UpdateAllInstanceCanExecute(object arg)
        {
            if (IsReadonly || MainViewModel.Instance.CAEXDocument is null || MainViewModel.IsElementInReadonlyLibrary(SelectedCAEXObject))
            {
                return false;
            }

            return SelectedCAEXObject is IClassWithBaseClassReference;
        }

        private void UpdateAllInstanceExecute(object arg)
        {
            if (SelectedCAEXObject is not IClassWithBaseClassReference caexClass)
            {
                return;
            }

            // All instance updates form one transaction, so a single undo reverts them together.
            MainViewModel.BeginTransaction("Update all class instances");

            // Every element whose reference matches the class path and that implements IInstance
            // is updated; matches that are not instances are skipped.
            foreach (ICAEXReference reference in ServiceLocator.QueryService.ElementsWithCAEXPathReference(
                MainViewModel.Instance.CAEXDocument.CAEXFile,
                caexClass.CAEXPath())
                .Where(c => c.CaexObject is IInstance))
            {
                ((IInstance)reference.CaexObject).UpdateInstance();
            }

            MainViewModel.EndTransaction();
        }

        /// <summary>
        /// Same gating as UpdateAllInstanceCanExecute, but for a single instance.
        /// </summary>
        private bool UpdateInstanceCanExecute(object arg)
        {
            if (IsReadonly || MainViewModel.Instance.CAEXDocument is null || MainViewModel.IsElementInReadonlyLibrary(SelectedCAEXObject))
            {
                return false;
            }

            return SelectedCAEXObject is IInstance;
        }

        private void UpdateInstanceExecute(object arg)
        {
            if (SelectedCAEXObject is not IInstance caexInstance)
            {
                return;
            }

            // The single update gets its own transaction so it can be undone on its own.
            MainViewModel.BeginTransaction("Update Instance");

            caexInstance.UpdateInstance();

            MainViewModel.EndTransaction();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Offered for classes whose library records an older version; creates a new version of the
        /// selected class in the open document.
        /// </summary>
        public ICommand CreateNewVersionCommand =>
            _createNewVersionCommand ??= new RelayCommand<object>(CreateNewVersionCommandExecute, CreateNewVersionCommandCanExecute);

        /// <summary>
        /// Each step ends quietly on failure. It finds the library revision that names an old
        /// version, resolves that old version's alias to an external reference, and loads that
        /// document. It then makes sure the class exists at the same CAEX path there, and only then
        /// shows the version dialog.
        /// </summary>
        private void CreateNewVersionCommandExecute(object parameter)
        {
            var caexObject = SelectedCAEXObject as CAEXObject;
            if (caexObject is null)
            {
                return;
            }
            var libraryVersion = SelectedCAEXObject.Library().Revision.FirstOrDefault(r => !string.IsNullOrEmpty(r.OldVersion));
            if (libraryVersion is null)
            {
                return;
            }
            var externalReference = MainViewModel.Instance.CAEXDocument.ExternalReferenceFromAlias(libraryVersion.OldVersion.AliasFromReference(MainViewModel.Instance.CAEXDocument.Schema));
            if (externalReference is null)
            {
                return;
            }
            var result = MainViewModel.ReferenceResolverService.ResolveExternalDocument(externalReference.Path, true);
            if (result.Item1 is null)
            {
                return;
            }
            // A class missing from the old library version cannot be versioned; the user is told,
            // and nothing changes.
            if (result.Item1.FindByPath(caexObject.CAEXPath(), true) is null)
            {
                MessageBox.Show("This class is not part of the versioned library", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var dialog = new VersionEditViewModel(caexObject);
            var dialogBox = new EditVersionDialog(dialog);
            dialogBox.ShowDialog();
            if (dialog.Result != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // Version, ID and revision change in one transaction; the old document is also passed
            // to BeginTransaction. The class gets a new GUID as its ID, and the new revision's
            // OldVersion joins alias and class path with '@'. Example: alias "Lib_1" and path
            // "RoleLib/Robot" give "Lib_1@RoleLib/Robot".
            MainViewModel.BeginTransaction("Create Version", result.Item1);

            caexObject.Version = dialog.NewVersion;
            caexObject.AssignNewGuidAsID(false);
            caexObject.New_Revision(DateTime.Now, Environment.UserName).OldVersion = $"{libraryVersion.OldVersion.AliasFromReference(MainViewModel.Instance.CAEXDocument.Schema)}{'@'}{caexObject.CAEXPath()}";

            MainViewModel.EndTransaction();
        }

        private bool CreateNewVersionCommandCanExecute(object parameter)
        {
            // Also refused when the node already has a new version; see the return below.
            if (IsReadonly || SelectedNode is null || SelectedCAEXObject != null && MainViewModel.IsElementInReadonlyLibrary(SelectedCAEXObject))
            {
                return false;
            }

            return !SelectedNode.HasNewVersion && HasOldLibraryVersion(SelectedCAEXObject as CAEXObject);
        }

        /// <summary>
        /// Only a revision that names an old version and is not marked as an extension counts; null
        /// objects count as unversioned.
        /// </summary>
        private static bool HasOldLibraryVersion(CAEXObject cAEXObject)
        {
            if (cAEXObject is null)
            {
                return false;
            }

            var libraryVersion = cAEXObject.Library().Revision.FirstOrDefault(r => !string.IsNullOrEmpty(r.OldVersion));
            return libraryVersion is { IsExtension: false };
        }

        /// <summary>
        /// Occurs when the AttributeView should show an attribute
        /// </summary>
        public static event EventHandler<AMLNodeViewModel> AttributeSelectionChanged;

        /// <summary>
        ///   Command delegate to add ExternalInterface node to the selected AML object.
        /// </summary>
        /// <value>
        ///   The ICommand interface of the relay command.
        /// </value>
        public ICommand AddAMLInterface => _addAmlInterface ??= new RelayCommand<object>(AddAMLInterfaceExecute, AddAMLInterfaceCanExecute);

        /// <summary>
        ///   Command delegate to add AMLObject node to the selected AML object.
        /// </summary>
        /// <value>
        ///   The ICommand interface of the relay command.
        /// </value>
        public ICommand AddAMLObject => _addAmlObject ??= new RelayCommand<object>(AddAMLObjectExecute, AddAMLObjectCanExecute);

        /// <summary>
        ///   Command delegate to add an InternalElement or and Attribute node to an InstanceHierarchy.
        /// </summary>
        /// <value>
        ///   The ICommand interface of the relay command.
        /// </value>
        public ICommand AddCAEXObjectCommand => _addCommand ??= new RelayCommand<object>(AddCAEXObjectCommandExecute, AddCAEXObjectCommandCanExecute);

        /// <summary>
        /// Opens the online catalog search; FindOnlineCommandCanExecute needs a configured
        /// read-only library server.
        /// </summary>
        public ICommand FindOnlineCommand => _findOnlineCommand ??= new RelayCommand<object>(FindOnlineCommandExecute, FindOnlineCommandCanExecute);

        public ICommand AddLibraryExtensionCommand => _addLibraryExtensionCommand ??= new RelayCommand<object>(AddLibraryExtensionCommandExecute, AddLibraryExtensionCommandCanExecute);

        /// <summary>
        /// The parameter is the (library, alias) tuple stored on the submenu entry built in
        /// AddBaseCommands. A new empty library of the same kind is appended to the open document
        /// under a name from LibraryName. A revision links it to the extended library as
        /// "alias@path", and that revision is then marked as an extension under the same extension
        /// name.
        /// </summary>
        private void AddLibraryExtensionCommandExecute(object parameter)
        {
            string extension = ExtensionName;
            Tuple<CAEXObject, string> libRef = (Tuple<CAEXObject, string>)parameter;

            CAEXObject library = null;
            CAEXObject entry = libRef.Item1;
            switch (entry)
            {
                case RoleClassLibType roleClass:
                    library = MainViewModel.Instance.CAEXDocument.RoleClassLib.Append(@LibraryName(roleClass.Name, extension));
                    break;

                case SystemUnitClassLibType systemUnitClass:
                    library = MainViewModel.Instance.CAEXDocument.SystemUnitClassLib.Append(@LibraryName(systemUnitClass.Name, extension));
                    break;

                case InterfaceClassLibType interfaceClass:
                    library = MainViewModel.Instance.CAEXDocument.InterfaceClassLib.Append(@LibraryName(interfaceClass.Name, extension));
                    break;

                case AttributeTypeLibType attributeTypeLib:
                    library = MainViewModel.Instance.CAEXDocument.AttributeTypeLib.Append(@LibraryName(attributeTypeLib.Name, extension));
                    break;
            }

            var newRevision = library.New_Revision(DateTime.Now, Environment.UserName);
            newRevision.OldVersion = $"{libRef.Item2}{'@'}{entry.CAEXPath()}";
            newRevision.MakeExtension(ExtensionName);
        }

        /// <summary>
        /// Tries "name_extension" first, then inserts a growing run of x. With name "Lib" and
        /// extension "Ext", it tries "Lib_Ext", then "Lib_x.Ext", "Lib_xx.Ext" and so on, until no
        /// element of the CAEX file has that name.
        /// </summary>
        private string LibraryName(string name, string extension)
        {
            var libName = name+"_"+extension;
            var index = "x";
            // avoid a "library name duplication" error.
            while (MainViewModel.Instance.CAEXDocument.CAEXFile.Any(l => l.Name == libName))
            {
                libName = $"{name}_{index}.{extension}";
                index += "x";
            }

            return libName;
        }

        /// <summary>
        /// Uses the extension recorded in the current file's name metadata when the file exists on
        /// disk and has one. Otherwise, for example an unsaved document, it falls back to
        /// "Extension".
        /// </summary>
        private string ExtensionName
        {
            get
            {
                if (File.Exists(MainViewModel.Instance.FilePath))
                {
                    var fileModel = new AMLFileMetaModel(MainViewModel.Instance.FilePath);
                    if (!string.IsNullOrEmpty(fileModel.Extension))
                    {
                        return fileModel.Extension;
                    }
                }
                return "Extension";
            }
        }

        /// <summary>
        /// Always enabled: submenu entries only exist when HasExtendedLibraries found libraries to
        /// extend.
        /// </summary>
        private bool AddLibraryExtensionCommandCanExecute(object parameter)
        {
            return true;
        }

        private bool FindOnlineCommandCanExecute(object obj)
        {
            // Also refused in read-only trees and for selections inside read-only libraries.
            if (IsReadonly || AMLLibraryServerConfiguration.ReadOnlyServer == null || SelectedCAEXObject != null && MainViewModel.IsElementInReadonlyLibrary(SelectedCAEXObject))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Find the class online, VM knows the selected class or, if there is no, then root
        /// </summary>
        /// <param name="arg"></param>
        private async void FindOnlineCommandExecute(object arg)
        {
            // A selected object other than the file node is searched for directly. With no
            // selection, or the file selected, the search covers the library kind named by
            // DisplayName. The search completes before the modal result dialog opens.
            var vm = SelectedCAEXObject is not null and not CAEXFileType ? new FindOnlineViewModel(SelectedCAEXObject) : new FindOnlineViewModel(this.DisplayName);
            await vm.FindOnlineAsync(DisplayName);
            var window = new FindOnlineDialog(vm);
            window.ShowDialog();
        }

        /// <summary>
        /// Gets the translated strings of all CAEX Elements that could be added to the selected object
        /// </summary>
        /// <value>
        ///   The human readable translation of the available CAEX Elements
        /// </value>
        public ObservableCollection<string> AddibleItemsList { get; set; }

        /// <summary>
        /// Gets the the ICommand interface of the relay command for capture the tree .
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand CaptureCommand => _captureCommand ??= new RelayCommand<object>(CaptureCommandExecute, CaptureCommandCanExecute);

        /// <summary>
        /// Holds the last bitmap when a capture was asked for without clipboard; each capture first
        /// resets it to null.
        /// </summary>
        public Bitmap CaptureResult { get; private set; }

        /// <summary>
        /// CanExecute always allows the command; the execute method ignores objects without an ID.
        /// </summary>
        public ICommand CopyCAEXIDCommand => _copyCaexIDCommand ??= new RelayCommand<object>(CopyCAEXIDCommandExecute, o => true);

        public ICommand CopyCAEXPathCommand =>
            _copyCaexpathCommand ??= new RelayCommand<object>(CopyCAEXPathCommandExecute, CopyCAEXPathCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for copy invoking.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand CopyCommand => _copyCommand ??= new RelayCommand<object>(CopyCommandExecute, CopyCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for copy XML Markup.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand CopyToClipboardCommand =>
            _copyToClipboardCommand ??= new RelayCommand<object>(CopyToClipboardCommandExecute, CopyToClipboardCommandCanExecute);

        /// <summary>
        /// Gets the CAEX creator commands.
        /// </summary>
        /// <value>
        /// The CAEX creator commands.
        /// </value>
        public CreatorCommands CreatorCommands { get; protected set; }

        /// <summary>
        /// Gets the ICommand interface of the relay command for cut invoking.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand CutCommand => _cutCommand ??= new RelayCommand<object>(CutCommandExecute, CutCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for delete invoking.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand DeleteCommand => _deleteCommand ??= new RelayCommand<object>(DeleteCommandExecute, DeleteCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for delete inheritance.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand DeleteInheritedCommand => _deleteInheritedCommand ??= new RelayCommand<object>(DeleteInheritedCommandExecute, DeleteInheritedCommandCanExecute);

        /// <summary>
        /// This is the ICommand interface of the command EditCAEXObject.
        /// </summary>
        /// <value>The edit caex object command.</value>
        public ICommand EditCAEXObjectCommand => _editCaexObjectCommand ??= new RelayCommand<object>(EditCAEXObjectCommandExecute, EditCAEXObjectCommandCanExecute);

        /// <summary>
        ///   The edit command interface.
        /// </summary>
        /// <value>
        /// The edit command.
        /// </value>
        public ICommand EditCommand => _editCommand ??= new RelayCommand<object>(EditCommandExecute, EditCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for edit name.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand EditNameCommand => _editNameCommand ??= new RelayCommand<object>(EditNameCommandExecute, EditNameCommandCanExecute);

        /// <summary>
        /// Gets the caex editor commands.
        /// </summary>
        /// <value>
        /// The caex editor commands.
        /// </value>
        public EditorCommands EditorCommands { get; protected set; }

        /// <summary>
        ///   Gets the expand internal links command.
        /// </summary>
        /// <value>
        ///   The expand internal links command.
        /// </value>
        public ICommand ExpandInternalLinksCommand => _expandInternalLinksCommand ??= new RelayCommand<object>(ExpandInternalLinksCommandExecute, ExpandInternalLinksCommandCanExecute);

        /// <summary>
        /// Gets the external reference of the library.
        /// </summary>
        public ExternalReferenceType ExternalReference { get; internal set; }

        /// <summary>
        /// Gets the classes used to filter the tree.
        /// </summary>
        public override List<(bool, string)> FilteredClasses => MainViewModel.Instance.SelectedInterfaces;

        /// <summary>
        /// Gets the ICommand interface of the relay command for find next item from visible list.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand FindNextCommand => _findNextCommand ??= new RelayCommand<object>(FindNextCommandExecute, FindNextCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for go to referenced CAEX Object.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand GotoReferencedCAEXObject => _gotoReferencedCAEXObject ??= new RelayCommand<object>(GotoReferencedCAEXObjectExecute, GotoReferencedCAEXObjectCanExecute);

        /// <summary>
        /// Setting the display name also sets TagName, so for library trees the shown library tag
        /// is the tag that paste, drag-drop and the addible list compare against.
        /// </summary>
        public virtual string DisplayName
        {
            get => _displayName;
            set
            {
                Set(ref _displayName, value);
                TagName = value;
            }
        }

        /// <summary>
        /// Set while AddibleItems is enumerated. It ends up true for the node kinds that yield
        /// element names, and false for unknown kinds and when there is no selection.
        /// </summary>
        public bool IsMultipleChoice
        {
            get => _isMultipleChoice;
            set => Set(ref _isMultipleChoice, value);
        }

        /// <summary>
        /// Needs a non-empty addible list and multiple-choice mode; UpdateBinding and
        /// BuildAddibleItemsList both raise its change.
        /// </summary>
        public bool HasMultipleChoice => AddibleItemsList?.Count > 0 && IsMultipleChoice;

        public bool IsAttributeTree => this is AMLAttributeTreeViewModel;

        public bool IsEditable
        {
            get => _isEditable;
            set => Set(ref _isEditable, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => Set(ref _isEnabled, value);
        }

        public bool IsExternal { get; internal set; }

        /// <summary>
        /// Holds the source node only while ApplyPaste runs from a paste dialog, and is null
        /// otherwise.
        /// </summary>
        internal AMLNodeViewModel ActionSource { get; set; }

        /// <summary>
        /// A node counts as editable when it is selected and its object is neither deleted nor
        /// inherited, when it is not a group node, and when it lies in no read-only library.
        /// Delete, move and edit commands rely on this.
        /// </summary>
        bool IsEditableObjectSelected =>
            SelectedElements?.FirstOrDefault() is { } selectedNode
            && !SelectedCAEXObject.IsDeleted
            && !(SelectedNode?.IsDerived ?? false)
            && !(SelectedNode is AMLNodeGroupViewModel)
            && !MainViewModel.IsElementInReadonlyLibrary(SelectedCAEXObject);

        /// <summary>
        /// A read-only tree skips creator and edit commands, drag-drop and every editing menu
        /// entry, and its Root setter builds no commands at all.
        /// </summary>
        internal bool IsReadonly
        {
            get => _isReadonly;
            set
            {
                Set(ref _isReadonly, value);
                // The tree's own flag is what node-level checks such as CanEditName read.
                base.IsReadonly = value;
            }
        }

        /// <summary>
        /// Gets or sets the tag name of the library elements shown in this tree.
        /// </summary>
        internal virtual string TagName { get; set; }

        /// <summary>
        /// Gets or sets the ICommand interface of the relay command for move down invoking.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand MoveDownCommand => _moveDownCommand ??= new RelayCommand<object>(MoveDownCommandExecute, MoveDownCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for move up invoking.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand MoveUpCommand => _moveUpCommand ??= new RelayCommand<object>(MoveUpCommandExecute, MoveUpCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for override CAEX Object derived from ancestors.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand OverrideCommand => _overrideCommand ??= new RelayCommand<object>(OverrideCommandExecute, OverrideCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for paste invoking.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand PasteCommand => _command ??= new RelayCommand<object>(PasteCommandExecute, PasteCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for paste from clipboard.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand PasteFromClipboardCommand =>
            _pasteFromClipboardCommand ??= new RelayCommand<object>(PasteFromClipboardCommandExecute, PasteFromClipboardCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for remove the tagged CAEX Object from split points.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand RemoveSplitPointCommand => _removeSplitPointCommand ??= new RelayCommand<object>(SetRemoveSplitPointCommandExecute, RemoveSplitPointCommandCanExecute);

        /// <summary>
        /// Changing the root rebuilds the addible list and the root's commands. Read-only trees
        /// return before that, and assigning the same root again does nothing.
        /// </summary>
        public override AMLNodeViewModel Root
        {
            get => base.Root;
            set
            {
                if (!Equals(base.Root, value))
                {
                    base.Root = value;

                    // no methods on instance hierarchy!
                    if (IsReadonly)
                    {
                        return;
                    }
                    BuildAddibleItemsList();

                    if (Root is null)
                    {
                        return;
                    }

                    // Cleared first so that entries tagged by this class are not duplicated on the
                    // root.
                    ClearCommands(Root);
                    AddCommands(Root);
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the ICommand interface of the relay command for selecting all addible items.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand SelectAddibleItemsCommand => _selectAddibleItemsCommand ??= new RelayCommand<object>(SelectAddibleItemsCommandExecute, SelectAddibleItemsCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for go to base class.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand SelectBaseClassCommand => _selectBaseClassCommand ??= new RelayCommand<object>(SelectBaseClassCommandExecute, SelectBaseClassCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for go to referenced class by path.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand SelectClassReferenceCommand =>
            _selectClassReferenceCommand ??= new RelayCommand<object>(SelectClassReferenceCommandExecute, SelectClassReferenceCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for goto CAEX Elements derived from given path description.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand SelectElementFromNameCommand =>
            _selectElementFromNameCommand ??= new RelayCommand<object>(SelectElementFromNameCommandExecute, SelectElementFromNameCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for go to master.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand SelectMasterCommand => _selectMasterCommand ??= new RelayCommand<object>(SelectMasterCommandExecute, SelectMasterCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for go to all mirrored references.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand SelectMasterReferenceCommand =>
            _selectMasterReferenceCommand ??= new RelayCommand<object>(SelectMasterReferenceCommandExecute, SelectMasterReferenceCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for goto all related interfaces.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand SelectRelatedInterfaceCommand =>
            _selectRelatedInterfaceCommand ??= new RelayCommand<object>(SelectRelatedInterfaceCommandExecute, SelectRelatedInterfaceCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for goto reference data.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand SelectRoleClassReferenceCommand =>
            _selectRoleClassReferenceCommand ??= new RelayCommand<object>(SelectRoleClassReferenceCommandExecute, SelectRoleClassReferenceCommandCanExecute);

        /// <summary>
        /// Shares the toggling execute method with RemoveSplitPointCommand; only the CanExecute
        /// differs.
        /// </summary>
        public ICommand SetSplitPointCommand => _setSplitPointCommand ??= new RelayCommand<object>(SetRemoveSplitPointCommandExecute, SetSplitPointCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for hide / shows inheritance data.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand ShowInheritanceCommand => _showInheritanceCommand ??= new RelayCommand<object>(ShowInheritanceCommandExecute, ShowInheritanceCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for hide / shows mirrored data.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand ShowMirroredItemsCommand => _showMirroredItemsCommand ??= new RelayCommand<object>(ShowMirroredItemsCommandExecute, ShowMirroredItemsCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command for create split points (model parts).
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand SplitCommand => _splitCommand ??= new RelayCommand<object>(SplitCommandExecute, SplitCommandCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command to update all instances of the selected object.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand UpdateAllInstanceCommand => _updateAllInstanceCommand ??= new RelayCommand<object>(UpdateAllInstanceExecute, UpdateAllInstanceCanExecute);

        /// <summary>
        /// Gets the ICommand interface of the relay command to update an instance of the selected object.
        /// </summary>
        /// <value>
        /// The ICommand interface of the relay command.
        /// </value>
        public ICommand UpdateInstanceCommand => _updateInstanceCommand ??= new RelayCommand<object>(UpdateInstanceExecute, UpdateInstanceCanExecute);

        /// <summary>
        /// Gets the translated human readable strings of all suitable CAEX Elements.
        /// </summary>
        /// <value>
        /// The translated human readable string representation of the suitable CAEX Elements
        /// </value>
        internal IEnumerable<string> AddibleItems
        {
            // An iterator, so this code runs only when the sequence is enumerated, and
            // IsMultipleChoice is reset and set during that enumeration. BuildAddibleItemsList
            // enumerates it once and filters each name through IsAddible.
            get
            {
                IsMultipleChoice = false;

                // The case is chosen by the local name of the selected node's XML element, and
                // unknown names yield nothing. Without a selection, the tree's own TagName is
                // yielded, for example "RoleClassLib".
                AMLNodeViewModel selectedObject = SelectedElements.FirstOrDefault();

                if (selectedObject is not null)
                {
                    CAEXWrapper caexObject = selectedObject.CAEXObject;
                    switch (selectedObject.CAEXNode.Name.LocalName)
                    {
                        case "Attribute":
                            IsMultipleChoice = true;
                            yield return "Attribute";
                            break;

                        case "AttributeType":
                        case "AttributeTypeLib":
                            IsMultipleChoice = true;
                            yield return "AttributeType";
                            yield return "Attribute";
                            break;
                        case "InstanceHierarchy":
                            IsMultipleChoice = true;
                            yield return "InternalElement";
                            break;

                        case "RoleClassLib":
                            IsMultipleChoice = true;
                            yield return "RoleClass";
                            break;
                        case "SystemUnitClassLib":
                            IsMultipleChoice = true;
                            yield return "SystemUnitClass";
                            break;

                        case "InterfaceClassLib":
                            IsMultipleChoice = true;
                            yield return "InterfaceClass";
                            break;

                        case "InterfaceClass":
                            IsMultipleChoice = true;
                            yield return "InterfaceClass";
                            // ExternalInterfaces inside InterfaceClasses are only offered for
                            // schemas other than CAEX 2.15.
                            if (MainViewModel.Instance.CAEXDocument.Schema != CAEXDocument.CAEXSchema.CAEX2_15)
                            {
                                yield return "ExternalInterface";
                            }
                            yield return "Attribute";
                            break;

                        case "ExternalInterface":
                            IsMultipleChoice = true;
                            if (MainViewModel.Instance.CAEXDocument.Schema != CAEXDocument.CAEXSchema.CAEX2_15)
                            {
                                // Under CAEX 2.15 an ExternalInterface only offers attributes;
                                // newer schemas also offer nested interfaces where the
                                // restrictions allow one.
                                if (IsAddible(caexObject, selectedObject.Parent?.CAEXObject, "ExternalInterface"))
                                {
                                    IsMultipleChoice = true;
                                    yield return "ExternalInterface";
                                }
                            }
                            yield return "Attribute";

                            break;

                        case "SystemUnitClass":
                            IsMultipleChoice = true;
                            yield return "InternalElement";
                            yield return "SystemUnitClass";
                            yield return "ExternalInterface";
                            yield return "SupportedRoleClass";
                            yield return "Attribute";
                            break;

                        case "RoleClass":
                            IsMultipleChoice = true;
                            yield return "RoleClass";
                            yield return "ExternalInterface";
                            yield return "Attribute";

                            break;

                        case "InternalElement":
                            // When no InternalElement may be added below this element, nothing at
                            // all is offered for it, not even attributes.
                            if (!IsAddible(caexObject, selectedObject.Parent?.CAEXObject, "InternalElement"))
                            {
                                break;
                            }
                            IsMultipleChoice = true;
                            yield return "InternalElement";
                            yield return "ExternalInterface";
                            yield return "RoleRequirements";
                            yield return "Attribute";
                            if (MainViewModel.Instance.CAEXDocument.Schema == CAEXDocument.CAEXSchema.CAEX2_15)
                            {
                                yield return "MappingObject";
                            }

                            break;

                        case "MappingObject":
                            IsMultipleChoice = true;
                            yield return "AttributeNameMapping";
                            // Mapping objects offer InterfaceIDMapping for newer schemas and
                            // InterfaceNameMapping for CAEX 2.15; the inner break skips the 2.15
                            // name.
                            if (MainViewModel.Instance.CAEXDocument.Schema != CAEXDocument.CAEXSchema.CAEX2_15)
                            {
                                yield return "InterfaceIDMapping";
                                break;
                            }

                            yield return "InterfaceNameMapping";

                           break;

                        case "RoleRequirements":
                            IsMultipleChoice = true;
                            yield return "ExternalInterface";
                            if (MainViewModel.Instance.CAEXDocument.Schema != CAEXDocument.CAEXSchema.CAEX2_15)
                            {
                                yield return "MappingObject";
                            }
                            yield return "Attribute";

                            break;
                    }
                    // yield break keeps the TagName fallback below from being added for a selected
                    // node.
                    yield break;
                }
                yield return TagName;
            }
        }

        #endregion

        #region Explicit Interface Methods

        /// <inheritdoc />
        public override void ClearAll()
        {
            base.ClearAll();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds the selected node's commands and copies them into the root's list, so anything
        /// bound to Root.Commands shows the selection's menu. Without a selection, the root's own
        /// commands are rebuilt.
        /// </summary>
        public void ConfigureMethods()
        {
            if (SelectedNode is not null)
            {
                ClearCommands(SelectedNode);
                AddCommands(SelectedNode);
                SelectedNode.EnabledCommands.Refresh();
                // The root's list is cleared entirely before copying, including entries tagged
                // with other identifiers.
                Root.Commands.Clear();
                foreach (AMLNodeCommand command in SelectedNode.Commands)
                {
                    Root.Commands.Add(command);
                }

                Root.EnabledCommands.Refresh();
            }
            else
            {
                if (Root is not null)
                {
                    ClearCommands(Root);
                    AddCommands(Root);
                    Root.EnabledCommands.Refresh();
                }
            }
        }

        /// <summary>
        /// Governs whether GetObjectNameFromParameter accepts SelectionChangedEventArgs coming from
        /// the addible items dropdown.
        /// </summary>
        internal void AcceptSelection(bool accept)
        {
            _acceptSelection = accept;
        }

        internal bool CaptureCommandCanExecute(object parameter)
        {
            return Tree is not null;
        }

        /// <summary>
        /// A true bool parameter keeps the image in CaptureResult instead of the clipboard. Any
        /// other parameter, including null, sends it to the clipboard.
        /// </summary>
        internal void CaptureCommandExecute(object noClipboard)
        {
            CaptureResult = null;
            Capture(o => CaptureImageToClipboard(o, noClipboard is bool b && b));
        }

        /// <summary>
        /// Selects the node for element and asks the view to activate this tree through an
        /// "Activate" property notification; elements without a document fail.
        /// </summary>
        internal bool SelectAndActivate(XElement element)
        {
            if (element.Document is null)
            {
                return false;
            }

            // If the element is already selected, only activation is requested, and only when this
            // tree is not already the active hierarchy.
            if (SelectedElements?.FirstOrDefault()?.CAEXNode == element)
            {
                if (MainViewModel.Instance.ActiveHierarchy == this)
                {
                    return true;
                }

                RaisePropertyChanged("Activate");
                return true;
            }

            // A null result means the element was not found in this tree.
            if (SelectCaexNode(element) is null)
            {
                return false;
            }
            if (MainViewModel.Instance.ActiveHierarchy != this)
            {
                RaisePropertyChanged("Activate");
            }

            return true;
        }

        internal void UpdateBinding()
        {
            RaisePropertyChanged(nameof(IsEnabled));
            RaisePropertyChanged(nameof(HasMultipleChoice));
            // InvalidateRequerySuggested asks CommandManager to raise RequerySuggested, so bound
            // commands check CanExecute again.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Redraws the internal link adorner at Background priority, and only in trees showing
        /// instance hierarchies or SystemUnitClass libraries.
        /// </summary>
        internal void UpdateLines()
        {
            var dispatcher = View?.Dispatcher ?? Application.Current.Dispatcher;
            
            if (CAEXTagNames.Contains("InstanceHierarchy") ||
                CAEXTagNames.Contains("SystemUnitClassLib"))
            {
                dispatcher.BeginInvoke(
                    DispatcherPriority.Background,
                    new ThreadStart(
                        () =>
                            {
                                Tree?.AmlTreeView?.InternalLinksAdorner?.InvalidateVisual();
                            }));
            }
        }

        /// <summary>
        /// This method builds the mini menu with the possible editing options
        /// </summary>
        /// <param name="node">the node.</param>
        /// <param name="index">The index of the command</param>
        private void AddEditCommands(AMLNodeViewModel node, ref int index)
        {
            // EditorCommands supplies at most one edit entry per node. It is rebound to
            // EditCAEXObjectCommand and tagged AMLEDITOR, so ClearCommands can remove it and
            // EditCommand can find it by its command.
            AMLNodeCommand edit = EditorCommands?.CAEXObjectEditorCommand(node);
            if (edit is null)
            {
                return;
            }

            edit.Command = EditCAEXObjectCommand;
            edit.Identifier = AMLEDITOR;
            node.Commands.Insert(index, edit);
            index++;
        }

        /// <summary>
        /// Runs for each PasteApplied event, and only an OK result applies anything. The selected
        /// option, or the sole option when the user chose none, is mapped back to its PasteAction
        /// and executed in one transaction. The dialog's option list is then emptied, and a dialog
        /// still open is rebuilt for the same target through ChangePasteTarget.
        /// </summary>
        private void ApplyPaste(PasteDialogViewModel pasteDialog, PasteActionList options, CAEXWrapper caexSource, AMLNodeViewModel targetNode, bool continuePaste)
        {
            if (pasteDialog.Result != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            var selectedOption = pasteDialog.SelectedItem;
            if (selectedOption is null && pasteDialog.PasteOptions.Count == 1)
            {
                selectedOption = pasteDialog.PasteOptions[0];
            }

            pasteDialog.PasteOptions.Clear();

            if (selectedOption is not null)
            {
                PasteAction selectedAction = options.FirstOrDefault(o => o.Option == selectedOption);

                if (selectedAction is not null)
                {
                    // Example transaction caption: "Add a copy RoleClass:Robot to RoleLib".
                    MainViewModel.BeginTransaction($"{selectedOption.Name} {caexSource.TagName}:{caexSource.Name()} to {targetNode.Name}");
                    selectedAction.Execute(caexSource, targetNode);
                    MainViewModel.EndTransaction();
                }
            }

            if (!pasteDialog.IsClosed)
            {
                //We need a new instance of pasteDialogViewModel because properties of type AML Node could be updated and chaos in options could occur...
                ChangePasteTarget(pasteDialog, caexSource, pasteDialog.SourceNode, targetNode, pasteDialog.AllowedAction, selectedOption);
            }
        }

        /// <summary>
        /// Runs as the BackgroundWorker's DoWork, but at once queues the real work on the UI
        /// dispatcher. Updates are suspended while all links below the selection, or the root, are
        /// toggled. The empty Invoke at ContextIdle waits for the work of higher priority queued by
        /// that, and then the link adorner is asked to measure again.
        /// </summary>
        private void BackgroundWorkerExpandAllInternalLinks(object sender, DoWorkEventArgs e)
        {
            AMLNodeViewModel selectedItem = SelectedElements?.FirstOrDefault() ?? Root;
            if (selectedItem == null)
            {
                return;
            }

            var dispatcher = View?.Dispatcher ?? Application.Current.Dispatcher;
            dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new ThreadStart(
                    () =>
                        {
                            MainViewModel.SuspendUpdate();

                            // expand starts as null, so the first node with links decides the
                            // direction for all others; see ExpandAllInternalLinks.
                            bool? expand = null;
                            ExpandAllInternalLinks(selectedItem, ref expand);

                            MainViewModel.ResumeUpdate();
                            dispatcher.Invoke(
                                () =>
                                    {
                                    },
                                DispatcherPriority.ContextIdle);

                            Tree?.AmlTreeView?.InternalLinksAdorner?.InvalidateMeasure();
                        }));
        }

        private void BuildAddibleItemsList()
        {
            // Uses the first selected node, or the root; with neither, the list is empty. Each
            // name from AddibleItems must be non-empty and pass IsAddible against that node and
            // its tree parent.
            AMLNodeViewModel? selectedObject = SelectedElements?.FirstOrDefault() ?? Root;
            AddibleItemsList = selectedObject is null
                                   ? new ObservableCollection<string>()
                                   : new ObservableCollection<string>(
                                       AddibleItems.Where(a => !string.IsNullOrEmpty(a) && IsAddible(selectedObject.CAEXObject, selectedObject.Parent?.CAEXObject, a)));

            RaisePropertyChanged(nameof(AddibleItemsList));
            RaisePropertyChanged(nameof(HasMultipleChoice));
        }

        /// <summary>
        /// Renders the selection, or the whole tree when the root or nothing is selected, in a
        /// separate modal window with its own read-only tree model, and hands the image stream to
        /// captureClipboard.
        /// </summary>
        private void Capture(Action<Stream> captureClipboard)
        {
            AMLNodeViewModel selectedItem = SelectedElements?.FirstOrDefault() ?? Root;
            // A non-root selection is placed under a new wrapper node built on the same XML
            // element, so the render tree shows the selected subtree as one expanded branch.
            if (selectedItem != Root)
            {
                var wrapper = new AMLNodeViewModel(null, selectedItem.CAEXNode);
                wrapper.AddNode(selectedItem);
                wrapper.IsExpanded = true;
                selectedItem = wrapper;
            }

            // IsReadonly is assigned before Root in the initializer, so the Root setter returns
            // early and the render tree gets no commands. It shares this tree's layout object.
            var capturingTree = new AMLLibraryViewModel(CAEXTagNames) { IsReadonly = true, Root = selectedItem, TreeViewLayout = TreeViewLayout };
            var oldTree = AmlTreeView;

            var renderWindow = new RenderContainer(selectedItem, captureClipboard)
                                   {
                                       DataContext = capturingTree,
                                       Owner = MainViewModel.Instance.View,
                                       RenderTree = { TreeViewModel = capturingTree }
                                   };

            // View points at the render tree while the capture dialog is open, and is set back to
            // oldTree after ShowDialog returns.
            View = renderWindow.RenderTree;
            View.Name = "RenderTree";
            // Runs on the render window's dispatcher at Render priority. Layout is forced, a link
            // adorner is attached when the render tree has an adorner layer, and links are
            // refreshed. Deselection waits until the render tree raises Loaded.
            renderWindow.Dispatcher?.Invoke(
                () =>
                    {
                        renderWindow.RenderTree.UpdateLayout();
                        renderWindow.RenderTree.Loaded += (s, e) =>
                            {
                                renderWindow.RenderTree.DeselectAll();
                            };
                        var graphLayout = AdornerLayer.GetAdornerLayer(renderWindow.RenderTree);
                        if (graphLayout is not null)
                        {
                            renderWindow.RenderTree.InternalLinksAdorner = new TreeViewLinksAdorner(renderWindow.RenderTree);
                            graphLayout.Add(renderWindow.RenderTree.InternalLinksAdorner);
                        }

                        RefreshAllInternalLinks(selectedItem);
                    },
                DispatcherPriority.Render);
            renderWindow.RenderTree.InternalLinksAdorner?.InvalidateVisual();

            // The live tree's adorner is disabled while the modal capture window is open, and
            // enabled again after it closes.
            if(oldTree.InternalLinksAdorner != null)
            {
                oldTree.InternalLinksAdorner.IsEnabled = false;
            }
            renderWindow.ShowDialog();
            View = oldTree;
            if (oldTree.InternalLinksAdorner != null)
            {
                oldTree.InternalLinksAdorner.IsEnabled = true;
            }
            var dispatcher = View?.Dispatcher ?? Application.Current.Dispatcher;
            // HideExpander and HideInfo are cleared on the layout object that the render tree
            // shared; then the live tree's links are redrawn and its layout updated.
            dispatcher?.Invoke(DispatcherPriority.Render,
                new ThreadStart(() =>
                {
                    TreeViewLayout.HideExpander = false;
                    TreeViewLayout.HideInfo = false;
                    RefreshAllInternalLinks(Root);
                    View.UpdateLayout();
                }));
        }

        /// <summary>
        /// Draws the captured image onto a white bitmap of the same size and resolution, so
        /// transparent areas come out white.
        /// </summary>
        private void CaptureImageToClipboard(Stream stream, bool noClipboard)
        {
            var image = System.Drawing.Image.FromStream(stream);

            var bmp = new Bitmap(image.Width, image.Height);
            bmp.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (Graphics gfx = Graphics.FromImage(bmp))
            {
                gfx.Clear(System.Drawing.Color.White);
                gfx.DrawImage(image, 0, 0);
            }

            // Either the bitmap is kept in CaptureResult, or it is placed on the clipboard through
            // Windows Forms.
            if (noClipboard)
            {
                CaptureResult = bmp;
                return;
            }
            System.Windows.Forms.Clipboard.SetImage(bmp);
        }

        /// <summary>
        /// Rebuilds the paste options for a new target while keeping the open dialog. A null target
        /// means the current selection, and with no selection nothing happens.
        /// </summary>
        private void ChangePasteTarget(PasteDialogViewModel pasteDialog, CAEXWrapper caexSource, 
            AMLNodeViewModel sourceNode, AMLNodeViewModel targetNode, string allowedAction, 
            PasteOptionViewModel selectedOption = null)
        {
            if (targetNode == null)
            {
                targetNode = SelectedNode;
            }
            if(targetNode == null)
            {
                return;
            }
            // The target is selected in the tree when it is not, so a repeated call from
            // ApplyPaste reselects the old target.
            if (!targetNode.IsSelected)
            {
                targetNode.IsSelected = true;
            }
            PasteDialogViewModel newDialog = CreatePasteDialog(caexSource, sourceNode, targetNode, allowedAction, out PasteActionList newOptions);
            // When UpdateDialog rejects the new content, the paste dialog is cancelled.
            if (!pasteDialog.UpdateDialog(newDialog, selectedOption))
            {
                pasteDialog.CancelCommand.Execute(null);
                return;
            }

            // A PasteApplied handler is attached that applies the new options to this target and
            // selects the target again afterwards.
            pasteDialog.PasteApplied += (o, e) =>
                    {
                        ActionSource = sourceNode;
                        ApplyPaste(pasteDialog, newOptions, caexSource, targetNode, e);
                        if (!targetNode.IsSelected)
                        {
                            targetNode.IsSelected = true;
                        }
                        ActionSource = null;
                    };
        }

        /// <summary>
        /// Uses MainViewModel's current selection rather than this tree's selection; objects with
        /// no ID, or an empty one, are ignored.
        /// </summary>
        private void CopyCAEXIDCommandExecute(object parameter)
        {
            string id = (MainViewModel.Instance.CurrentSelectedObject as CAEXObject)?.ID;
            if (string.IsNullOrEmpty(id))
            {
                return;
            }
            System.Windows.Forms.Clipboard.SetText(id);
            MainViewModel.Instance.StatusText = id + " copied to clipboard";
        }

        /// <summary>
        /// Enabled only for classes and attributes, the objects whose CAEX path is copied.
        /// </summary>
        private bool CopyCAEXPathCommandCanExecute(object parameter)
        {
            return MainViewModel.Instance.DocumentExists && MainViewModel.Instance.CurrentSelectedObject is not null &&
                   (MainViewModel.Instance.CurrentSelectedObject.Node.IsCAEXClass() ||
                    MainViewModel.Instance.CurrentSelectedObject.Node.IsAttribute());
        }

        private void CopyCAEXPathCommandExecute(object parameter)
        {
            string path = ((CAEXObject)MainViewModel.Instance.CurrentSelectedObject)?.CAEXPath();
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            System.Windows.Forms.Clipboard.SetText(path);
            MainViewModel.Instance.StatusText = path + " copied to clipboard";
        }

        /// <summary>
        /// Copy needs an open document and a selected node that is neither deleted nor a group
        /// node; it also works in read-only trees.
        /// </summary>
        private bool CopyCommandCanExecute(object parameter)
        {
            if (MainViewModel.Instance.CAEXDocument is null ||  (SelectedNode?.IsDeleted ?? false))
            {
                return false;
            }
            return SelectedElements?.FirstOrDefault() is { } copiedNode
                   && copiedNode is not AMLNodeGroupViewModel;
        }

        /// <summary>
        /// Copy only records the node in MainViewModel.CopiedNode; nothing goes to the system
        /// clipboard, and Paste reads the node back from there.
        /// </summary>
        private void CopyCommandExecute(object parameter)
        {
            MainViewModel.Instance.CopiedNode = SelectedElements?.FirstOrDefault();
            MainViewModel.Instance.StatusText = $"{MainViewModel.Instance.CopiedNode?.CAEXNode.Name.LocalName} copied.";
        }

        private bool CopyToClipboardCommandCanExecute(object parameter)
        {
            return !IsReadonly && MainViewModel.Instance.DocumentExists && MainViewModel.Instance.CurrentSelectedObject is not null;
        }

        /// <summary>
        /// Puts the normalized XML markup of MainViewModel's current object on the clipboard as
        /// text.
        /// </summary>
        private void CopyToClipboardCommandExecute(object parameter)
        {
            DataObject dataObject = new DataObject();
            dataObject.SetText(XmlFormatter.NormalizedXmlFormat(MainViewModel.Instance.CurrentSelectedObject.Node));
            try
            {
                // The clipboard is closed through a native call before Clear. SetDataObject with
                // copy set to true leaves the data on the clipboard after the application exits.
                UnsafeNativeMethods.CloseClipboard();
                Clipboard.Clear();
                Clipboard.SetDataObject(dataObject, true);
            }
            catch (System.Runtime.InteropServices.ExternalException ex)
            {
                // Clipboard failures surface as ExternalException and are shown in a message box
                // owned by the main window; the status text below is still set afterwards.
                MessageBox.Show(Application.Current.MainWindow ?? throw new InvalidOperationException(), $"No access to Clipboard: {ex.Message}", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            MainViewModel.Instance.StatusText = $"{MainViewModel.Instance.CurrentSelectedObject.TagName} copied to clipboard!";
        }

        /// <summary>
        /// Builds the dialog content for one source and target pair. options holds the actions
        /// shown as choosable, and hiddenActions those shown disabled; both come from
        /// PasteActions.GetActions.
        /// </summary>
        private PasteDialogViewModel CreatePasteDialog(CAEXWrapper caexSource, AMLNodeViewModel sourceNode,
            AMLNodeViewModel targetNode, string allowedAction, out PasteActionList options)
        {
            PasteActionList hiddenActions;
            options = PasteActions.GetActions(caexSource, sourceNode, targetNode, out hiddenActions);

            // For semantic references the semantic action is appended, and allowedAction is
            // cleared so that it filters nothing.
            if (allowedAction == "Add semantic reference")
            {
                options.Add(PasteActions.SemanticReferenceAction);
                allowedAction = null;
            }

            // With no applicable action no dialog is built; callers treat null as nothing to
            // paste.
            if (options.Count == 0)
            {
                return null;
            }
            options.ForEach(o => o.Option.IsEnabled = true);

            // A named allowed action cuts the list down to that option, for example "Add a copy"
            // for clipboard pastes.
            if (!string.IsNullOrEmpty(allowedAction))
            {
                options.RemoveAll(action => action.Option.Name != allowedAction);
            }
            
            PasteActions.AddAdditionalInformation(caexSource, targetNode.CAEXObject, options);

            // An allowed action that matches no option leaves the list empty, and no dialog is
            // built.
            if (options.Count <= 0)
            {
                if (!options.Any(o => o.Option.HasAdditionalInformation || o.Option.HasAdditionalOptions))
                {
                    return null;
                }
            }

            // The dialog starts with the choosable options only; the hidden actions are appended
            // below as disabled entries.
            PasteDialogViewModel pasteDialog = new PasteDialogViewModel(targetNode,
                options.Select(o => o.Option).ToList())
                {
                    SourceNode = sourceNode,
                    AllowedAction = allowedAction
                };

            // The default action is preselected when it survived the filtering; otherwise the
            // first listed option is.
            PasteOptionViewModel chosen = options.DefaultAction.Option;
            
            if (!pasteDialog.PasteOptions.Contains(chosen))
            {
                chosen = pasteDialog.PasteOptions.First();
            }
            
            foreach (PasteAction option in hiddenActions)
            {
                pasteDialog.PasteOptions.Add(option.Option);
                option.Option.IsEnabled = false;
            }
            // Creating options with editable names get the source's name as default, and an empty
            // edited name is filled with it. ResetOptions empties unchanged names, so the next
            // dialog repeats this for its own source.
            foreach (PasteOptionViewModel option in pasteDialog.PasteOptions.Where(option =>
                option.HasEditableName && option.Name is "Create AML object" or "Create InternalElement" or "Create SystemUnitClass"))
            {
                option.DefaultName = (caexSource as CAEXObject)?.Name ?? "";
                if (string.IsNullOrEmpty(option.EditedName))
                {
                    option.EditedName = option.DefaultName;
                }
            }
            chosen.IsSelected = true;
            return pasteDialog;
        }

        /// <summary>
        /// Cut is allowed only where Delete is, since it deletes the element right after recording
        /// it.
        /// </summary>
        private bool CutCommandCanExecute(object parameter)
        {
            if (!DeleteCommandCanExecute(parameter))
            {
                return false;
            }

            if (IsReadonly || MainViewModel.Instance.CAEXDocument is null || (SelectedNode?.IsDeleted ?? false))
            {
                return false;
            }

            return SelectedElements?.FirstOrDefault() is {} copiedNode
                && copiedNode is not AMLNodeGroupViewModel;
        }

        /// <summary>
        /// The recorded node keeps its reference to the element that the delete detaches.
        /// PasteCaexObjectOnTarget later accepts this detached source as clipboard content.
        /// </summary>
        private void CutCommandExecute(object parameter)
        {
            MainViewModel.Instance.CopiedNode = SelectedElements?.FirstOrDefault();
            MainViewModel.Instance.StatusText = $"{MainViewModel.Instance.CopiedNode?.CAEXNode.Name.LocalName} cut.";
            DeleteCommandExecute(parameter);
        }

        private bool DeleteCommandCanExecute(object arg)
        {
            if (!IsEditableObjectSelected || IsReadonly)
            {
                return false;
            }

            return CanDelete(SelectedElements.FirstOrDefault());
        }

        /// <summary>
        /// ID references are collected before the element is removed; the loop below then uses them
        /// to find references to IDs that no longer exist.
        /// </summary>
        private void DeleteCommandExecute(object obj)
        {
            AMLNodeViewModel selectedObject = SelectedElements.FirstOrDefault();

            if (selectedObject is null || !CanDelete(selectedObject))
            {
                return;
            }

            ILookup<string, ICAEXReference> references = MainViewModel.LookupService.AllElementsWithIDReference(MainViewModel.Instance.CAEXDocument.CAEXFile);

            MainViewModel.BeginTransaction($"Delete {selectedObject.Name}");
            // Removal and cleanup share one transaction, so a single undo restores both.
            selectedObject.CAEXNode.RemoveElement();
            SelectedElements.Remove(selectedObject);
            foreach (var idReference in references)
            {
                // After removal, a referencing object is removed when three things hold: its
                // reference attribute value is empty, it still belongs to a document, and the ID
                // it refers to is no longer found in the open document.
                foreach (var mirror in idReference.ToList().Where(mirror => string.IsNullOrEmpty(mirror.ReferenceAttributeValue) && mirror.CaexObject?.Document is not null && MainViewModel.Instance.CAEXDocument.FindByID(idReference.Key) == null))
                {
                    mirror.CaexObject.Remove();
                }
            }

            MainViewModel.EndTransaction();
        }

        /// <summary>
        /// Needs an inheritable node passed as the parameter; the selection is not consulted.
        /// </summary>
        private bool DeleteInheritedCommandCanExecute(object parameter)
        {
            return parameter is AMLNodeInheritable;
        }

        /// <summary>
        /// Excluding means appending an element with the same name to the owning class and marking
        /// it with ChangeMode.Delete. The kind of element decides which collection receives it.
        /// </summary>
        private void DeleteInheritedCommandExecute(object parameter)
        {
            if (parameter is not AMLNodeInheritable node)
            {
                return;
            }

            if (node.Parent?.CAEXObject is null)
            {
                return;
            }

            var targetObject = node.CAEXObject as CAEXObject;

            if (node.Parent.CAEXObject is not IClassWithBaseClassReference parentClass)
            {
                return;
            }

            MainViewModel.BeginTransaction($"Delete inherited {targetObject?.Name}");
            // ExternalInterfaces need an owner with interfaces and InternalElements a
            // SystemUnitClass owner; otherwise, and for other kinds, result stays null and nothing
            // is marked.
            CAEXObject result = targetObject switch
            {
                AttributeType _ => parentClass.Attribute.Append(targetObject.Name),
                ExternalInterfaceType _ => (parentClass as IClassWithExternalInterface)?.ExternalInterface.Append(targetObject.Name),
                InternalElementType _ => (parentClass as SystemUnitClassType)?.InternalElement.Append(targetObject.Name),
                _ => null,
            };
            if (result is not null)
            {
                result.ChangeMode = ChangeMode.Delete;
                result.Name = targetObject.Name;
            }
            MainViewModel.EndTransaction();
        }

        private bool EditCAEXObjectCommandCanExecute(object parameter)
        {
            return !IsReadonly && IsEditableObjectSelected && MainViewModel.Instance.CAEXDocument is not null;
        }

        /// <summary>
        /// The parameter is the edit name set on the entry by EditorCommands, and it picks the
        /// action from EditorActions.EditElementDictionary; unknown names do nothing.
        /// </summary>
        private void EditCAEXObjectCommandExecute(object parameter)
        {
            string name = (string)parameter;
            AMLNodeViewModel node = SelectedElements?.FirstOrDefault();
            if (node is not null && EditorActions.EditElementDictionary.TryGetValue(name, out var editAction))
            {
                editAction.Invoke(node, name);
            }
        }
        /// <summary>
        /// Check if the edit command can be executed
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool EditCommandCanExecute(object parameter)
        {
            // Enabled only when the selected node's menu actually holds an edit entry bound to
            // EditCAEXObjectCommand by AddEditCommands.
            if (IsReadonly || MainViewModel.Instance.CAEXDocument is null || !IsEditableObjectSelected)
            {
                return false;
            }
            AMLNodeViewModel node = SelectedElements?.FirstOrDefault();
            return node is not null && node.Commands.Any(command => command.Command == EditCAEXObjectCommand);
        }
        /// <summary>
        /// Execute the common edit command by invoke the edit command related to the first selection node
        /// </summary>
        /// <param name="parameter">not used</param>
        private void EditCommandExecute(object parameter)
        {
            // Runs that edit entry's command with the entry's own parameter, so the generic Edit
            // command behaves like the node's specific edit entry.
            var editNode = SelectedElements?.FirstOrDefault()?.Commands.FirstOrDefault(command => command.Command == EditCAEXObjectCommand);

            editNode?.Command.Execute(editNode.Parameter);
        }

        /// <summary>
        /// Names of facet elements, frame attributes, and inherited or deleted nodes cannot be
        /// edited.
        /// </summary>
        private bool EditNameCommandCanExecute(object parameter)
        {
            if (IsReadonly || !IsEditableObjectSelected || SelectedElement.IsFacetElement() || IsReadOnlyFrameElementAttribute(SelectedCAEXObject) ||
                (SelectedNode?.IsDerived ?? false) || (SelectedNode?.IsDeleted ?? false))
            {
                return false;
            }
            return true;
        }

        private void EditNameCommandExecute(object parameter)
        {
            AMLNodeViewModel node = SelectedElements?.FirstOrDefault();
            if (node?.CAEXObject is CAEXObject)
            {
                // The node enters edit mode only when CanEditName allows it, and that check may
                // show a message box.
                node.IsInEditMode = CanEditName(node);
            }
        }

        /// <summary>
        /// Besides the fixed-name cases, a class with an old version may only be renamed once its
        /// major version exceeds the old one. Otherwise a message explains this and false is
        /// returned.
        /// </summary>
        internal static bool CanEditName(AMLNodeViewModel node)
        {
            if (node.Tree.IsReadonly || node is AMLNodeGroupViewModel || MainViewModel.IsElementInReadonlyLibrary(node.CAEXObject) || node.CAEXNode.IsFacetElement() ||
                IsReadOnlyFrameElementAttribute(node.CAEXObject) || node.IsDerived || node.IsDeleted)
            {
                return false;
            }
            // A class without an old version can always be renamed.
            if (node.CAEXNode?.IsCAEXClass() == true)
            {
                var caexObject = node.CAEXObject as CAEXObject;
                if (node.HasOldVersion)
                {
                    if (IsNewMajorVersion(caexObject))
                    {
                        return true;
                    }
                    MessageBox.Show("The name can only be changed if a new major version of the object is created.", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike the node overload this shows no message. A class with old versions stays
        /// renamable while its name still equals the old version's name, or when the major version
        /// grew. Example: old 1.4 named "Pump" and current 1.5 named "Pump2" gives false; at 2.0 it
        /// gives true.
        /// </summary>
        internal static bool CanEditName(CAEXObject caexObject)
        {
            if (MainViewModel.IsElementInReadonlyLibrary(caexObject) || caexObject.Node.IsFacetElement() ||
                IsReadOnlyFrameElementAttribute(caexObject) || caexObject.IsInherited || caexObject.IsDeleted)
            {
                return false;
            }
            return !caexObject.Node.IsCAEXClass() ||
                    !caexObject.OldVersions().Any() ||
                    !IsChangedName(caexObject) ||
                    IsNewMajorVersion(caexObject);
        }

        /// <summary>
        /// Applies the rule of CanEditName(CAEXObject) to IDs: a changed ID on a versioned class
        /// needs a new major version.
        /// </summary>
        internal static bool CanEditID(CAEXObject caexObject)
        {
            return !caexObject.Node.IsCAEXClass() ||
                    !caexObject.OldVersions().Any() ||
                    !IsChangedID(caexObject) ||
                    IsNewMajorVersion(caexObject);
        }

        /// <summary>
        /// Compares the major number of the object's semantic version with that of its first old
        /// version. A missing old version counts as 1.0.0, and an unparsable current version gives
        /// false. Example: 2.1.0 against 1.9.0 gives true, 1.9.0 against 1.0.0 gives false.
        /// </summary>
        private static bool IsNewMajorVersion(CAEXObject newVersionObject)
        {
            var version = newVersionObject.SemanticVersion();
            var oldVersion = newVersionObject.OldVersions().FirstOrDefault()?.SemanticVersion("1.0.0") ?? new SemanticVersion("1.0.0");
            if (oldVersion != null && version != null)
            {
                if (version.Version?.Major > oldVersion.Version?.Major)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when an old version exists and its ID differs; no old version, or an equal ID,
        /// gives false.
        /// </summary>
        private static bool IsChangedID(CAEXObject newVersionObject)
        {
            var newName = newVersionObject.ID;
            var oldName = (newVersionObject.OldVersions().FirstOrDefault() as CAEXObject)?.ID ?? null;
            return newName != oldName && oldName != null;
        }

        /// <summary>
        /// The same comparison, applied to names.
        /// </summary>
        private static bool IsChangedName(CAEXObject newVersionObject)
        {
            var newName = newVersionObject.Name;
            var oldName = (newVersionObject.OldVersions().FirstOrDefault() as CAEXObject)?.Name ?? null;
            return newName != oldName && oldName != null;
        }

        /// <summary>
        /// Toggles links on every linked node of the subtree in one direction. expand is shared by
        /// ref: the first node with links fixes it to that node's current ShowLinks, and every
        /// linked node gets the negation. Example: if the first linked node shows its links, expand
        /// becomes true and every linked node below gets UpdateLinks(false, ...). Nodes without
        /// links are expanded on the way down.
        /// </summary>
        internal void ExpandAllInternalLinks(AMLNodeViewModel node, ref bool? expand)
        {
            if (node is AMLNodeWithClassReference { HasLinks: true } n)
            {
                bool expState = expand ?? n.ShowLinks;
                if (expand == null)
                {
                    expand = expState;
                }

                n.UpdateLinks(expand is null ? true : !(bool)expand, true, false, true);

                foreach (AMLNodeViewModel child in node.Children)
                {
                    ExpandAllInternalLinks(child, ref expand);
                }
                return;
            }
            if(!node.IsExpanded)
            {
                node.IsExpanded = true;
            }
            foreach(AMLNodeViewModel child in node.Children)
            {
                ExpandAllInternalLinks(child, ref expand);
            }
        }

        /// <summary>
        /// Enabled when the selection, or the root when nothing is selected, has visible children.
        /// </summary>
        private bool ExpandInternalLinksCommandCanExecute(object parameter)
        {
            AMLNodeViewModel node = SelectedElements?.FirstOrDefault();
            if (node == null)
            {
                return Root != null && Root.VisibleChildren.Any();
            }
            return node.VisibleChildren.Any();
        }

        /// <summary>
        /// The work goes to BackgroundWorkerExpandAllInternalLinks, which in turn queues it on the
        /// UI dispatcher.
        /// </summary>
        private void ExpandInternalLinksCommandExecute(object parameter)
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += BackgroundWorkerExpandAllInternalLinks;
            backgroundWorker.RunWorkerAsync();
        }

        private bool FindNextCommandCanExecute(object parameter)
        {
            return IsSearchEnabled;
        }

        private void FindNextCommandExecute(object parameter)
        {
            // The parameter is the text "True" or "False", parsed and passed on to GotoNextResult.
            var parameterValue = bool.Parse((string)parameter);
            FilterItemViewModel.GotoNextResult(parameterValue);
        }

        private bool GetObjectNameFromParameter(object parameter, out string name)
        {
            name = null;

            switch (parameter)
            {
                // From the dropdown's selection event, the first added item's text is used, or the
                // first removed item's when nothing was added; an event with neither gives false.
                case SelectionChangedEventArgs e:
                    if (!_acceptSelection)
                    {
                        return false;
                    }

                    if (e.AddedItems.Count > 0)
                    {
                        name = e.AddedItems[0]?.ToString();
                    }
                    else if (e.RemovedItems.Count > 0)
                    {
                        name = e.RemovedItems[0]?.ToString();
                    }
                    else
                    {
                        return false;
                    }
                    break;

                // Any other parameter is taken as the name itself; null or empty names give false
                // through the check below.
                default:
                    name = (string)parameter;
                    break;
            }

            return !string.IsNullOrEmpty(name);
        }

        private bool GotoReferencedCAEXObjectCanExecute(object parameter)
        {
            return true;
        }

        private void GotoReferencedCAEXObjectExecute(object parameter)
        {
            if (SelectedCAEXObject is not AttributeType attribute)
            {
                return;
            }
            // The attribute value is the referenced ID, as tested by HasCAEXIDReference, and the
            // object with that ID in the attribute's document is selected.
            var targetObject = attribute.CAEXDocument.FindByID(attribute.Value);
            MainViewModel.Instance.Select(targetObject, true, false);
        }

        /// <summary>
        /// Three conditions: data type xs:IDREF, a non-empty value, and an ID that can be found in
        /// the attribute's document.
        /// </summary>
        private bool HasCAEXIDReference(AttributeType at)
        {
            return at.AttributeDataType == "xs:IDREF" &&
                  !string.IsNullOrEmpty(at.Value) &&
                  at.CAEXDocument.FindByID(at.Value) != null;
        }

        /// <summary>
        /// Determines whether the command MoveDownCommand is save for execution.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        /// <c>true</c> if [MoveDownCommand] [the specified parameter]; otherwise, <c>false</c>.
        /// </returns>
        private bool MoveDownCommandCanExecute(object parameter)
        {
            if (!IsEditableObjectSelected)
            {
                return false;
            }

            // Moving needs the element's sibling sequence; the command is disabled when the
            // element is already last.
            CAEXWrapper selectedObject = SelectedElements.First().CAEXObject;
            ICAEXSequence seq = selectedObject?.CAEXSequenceOfCAEXObject;

            return seq is not null && !seq.Last.Equals(selectedObject);
        }

        /// <summary>
        /// Executes the move down command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void MoveDownCommandExecute(object parameter)
        {
            CAEXWrapper selectedObject = SelectedElements.First()?.CAEXObject;
            ICAEXSequence seq = selectedObject?.CAEXSequenceOfCAEXObject;

            if (seq is not null)
            {
                // Moves one position later in the sibling sequence, for example from index 2 to 3,
                // then scrolls the node into view.
                int pos = seq.IndexOf(selectedObject);
                seq.Move(pos, pos + 1);
            }

            SelectedElements.First().BringIntoView();

            UpdateBinding();
        }

        /// <summary>
        /// Determines whether the command MoveUpCommand is save for execution.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        /// <c>true</c> if [MoveUpCommand] [the specified parameter]; otherwise, <c>false</c>.
        /// </returns>
        private bool MoveUpCommandCanExecute(object parameter)
        {
            if (!IsEditableObjectSelected)
            {
                return false;
            }

            CAEXWrapper selectedObject = SelectedElements.First().CAEXObject;
            ICAEXSequence seq = selectedObject?.CAEXSequenceOfCAEXObject;

            // Disabled when the element is already first in its sequence.
            return seq is not null && !seq.First.Equals(selectedObject);
        }

        /// <summary>
        /// Executes the move up command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void MoveUpCommandExecute(object parameter)
        {
            CAEXWrapper selectedObject = SelectedElements.First()?.CAEXObject;
            ICAEXSequence seq = selectedObject?.CAEXSequenceOfCAEXObject;

            if (seq is not null)
            {
                int pos = seq.IndexOf(selectedObject);
                // Moves one position earlier, for example from index 2 to 1.
                seq.Move(pos, pos - 1);
            }

            SelectedElements.First().BringIntoView();

            UpdateBinding();
        }

        /// <summary>
        /// Determines whether [is override command save] [the specified parameter].
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///   <c>true</c> if [is override command save] [the specified parameter]; otherwise, <c>false</c>.
        /// </returns>
        private bool OverrideCommandCanExecute(object parameter)
        {
            // AddBaseCommands passes the node itself as the parameter; only inheritable nodes
            // qualify.
            return parameter is AMLNodeInheritable;
        }

        /// <summary>
        /// Executes the override command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void OverrideCommandExecute(object parameter)
        {
            // Overriding imports a copy of the inherited element into the owning class under the
            // same name, in one transaction; parents that are not classes with base references are
            // left untouched.
            if (parameter is not AMLNodeInheritable node)
            {
                return;
            }

            if (node.Parent?.CAEXObject is null)
            {
                return;
            }

            var targetObject = node.CAEXObject as CAEXObject;

            if (node.Parent.CAEXObject is not IClassWithBaseClassReference parentClass)
            {
                return;
            }

            MainViewModel.BeginTransaction($"Override inherited {targetObject?.Name}");
            if (targetObject is not null)
            {
                parentClass.Import(targetObject, targetObject.Name);
            }

            MainViewModel.EndTransaction();
        }

        #endregion

        /// <summary>
        /// Marker image for nodes registered as split points. It is loaded once from the assembly's
        /// component resources by relative URI and shared by all trees.
        /// </summary>
        public static BitmapImage SplitPoint { get; } = new BitmapImage(new Uri("/AMLEditor;component/Resources/Images/SetSplitPoint.png", UriKind.Relative));
    }
}
