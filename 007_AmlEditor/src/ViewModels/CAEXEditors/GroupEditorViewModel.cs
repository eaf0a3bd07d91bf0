/*
 * Backs a dialog that edits an AML group held by a selected tree node. While the dialog is open,
 * selecting an internal element in the source tree adds a mirror of it to the group. The dialog
 * also lists the group's mirrors, deletes one or clears all, and lets the user pick and rename the
 * group's associated facet. The constructor subscribes to the source tree's SelectionChanged and
 * TreeUpdated events, and CloseCommandExecute and Reset remove those handlers. Each document edit
 * runs inside a MainViewModel transaction. On each source tree update the facets are rebuilt, and
 * the dialog closes itself if the group element has left its document.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.EditorViewModels;
using Aml.Engine.AmlObjects;
using Aml.Engine.AmlObjects.Extensions;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Commands;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Services;
using Aml.Engine.Services.Interfaces;
using Aml.Engine.Xml.Extensions;
using Aml.Toolkit.ViewModel;

#nullable enable

namespace Aml.Editor.ViewModels.CAEXEditors
{
    public class GroupEditorViewModel : DialogViewModel
    {
        private RelayCommand<object>? _changeFacet;
        private RelayCommand<object>? _clearGroupCommand;
        private readonly AMLNodeViewModel _currentSelectedGroupNode;
        private RelayCommand<object>? _deleteGroupMember;
        private AMLGroup _group;
        private GroupTreeModel? _groupTree;
        private string? _errorMessage;


        /// <summary>
        /// Detaches the source tree handlers without closing the dialog. In C#, removing a handler
        /// that is not attached does nothing, so calling this after closing has no effect.
        /// </summary>
        internal void Reset()
        {
            _currentSelectedGroupNode.Tree.SelectionChanged -= SourceTreeSelectionChanged;
            _currentSelectedGroupNode.Tree.TreeUpdated -= SourceTreeUpdated;
        }

        protected override void CloseCommandExecute(object? parameter)
        {
            base.CloseCommandExecute(parameter);
            _currentSelectedGroupNode.Tree.SelectionChanged -= SourceTreeSelectionChanged;
            _currentSelectedGroupNode.Tree.TreeUpdated -= SourceTreeUpdated;
        }


        public GroupEditorViewModel(AMLNodeViewModel currentSelectedTreeNode)
        {
            _currentSelectedGroupNode = currentSelectedTreeNode;

            _currentSelectedGroupNode.Tree.SelectionChanged += SourceTreeSelectionChanged;
            _currentSelectedGroupNode.Tree.TreeUpdated += SourceTreeUpdated;

            _group = new AMLGroup(currentSelectedTreeNode.CAEXNode);

            // The group tree is rooted at the group's element and limited to InternalElement tags.
            // GroupTreeModel then filters the children down to mirrors.
            GroupTree = new GroupTreeModel(Group.Node, new HashSet<string>() { nameof(InternalElementType.InternalElement) })
            {
                IsExpanded = true
            };

            // IsUpdated fires after each CAEX change the group tree handles, and this re-notifies
            // bindings to GroupTree.
            GroupTree.IsUpdated += GroupUpdated;

            // Replaces the tree's node commands with the single delete-member command.
            GroupTree.Commands.Clear();
            GroupTree.Commands.Add(new AMLNodeCommand(DeleteGroupMember));

            // Builds Facets without raising notifications. Facets must be assigned here, because
            // HasFacets and FacetNamesAreUnique read it.
            UpdateFacets(raise:false);
        }

        private void GroupUpdated(object? sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(GroupTree));
        }


        public ICommand ChangeFacet => _changeFacet ??= new RelayCommand<object>(ChangeFacetExecute, ChangeFacetCanExecute);

        private bool ChangeFacetCanExecute(object? parameter)
        {
            return parameter is AmlObjectViewModel;
        }

        private void ChangeFacetExecute(object? parameter)
        {
            AmlObjectViewModel? aml = parameter as AmlObjectViewModel;

            // Stores the facet by name. A parameter that is not an AmlObjectViewModel would set it
            // to null, and ChangeFacetCanExecute rejects such parameters.
            Group.AssociatedFacet = aml?.Name;
        }

        public ICommand ClearGroup => _clearGroupCommand ??= new RelayCommand<object>(ClearGroupExecute, ClearGroupCanExecute);

        private bool ClearGroupCanExecute(object? parameter)
        {
            return HasItems;
        }

        private  void ClearGroupExecute(object? parameter)
        {
            // Removes all group mirrors as one transaction, so they are undone together.
            MainViewModel.BeginTransaction("Clear group");
            Group.AMLGroupInternalElement.Remove();
            MainViewModel.EndTransaction();
        }


        public ICommand DeleteGroupMember => _deleteGroupMember ??= new RelayCommand<object>(DeleteGroupMemberExecute, DeleteGroupMemberCanExecute);

        private bool DeleteGroupMemberCanExecute(object? parameter)
        {
            return parameter != null;
        }

        private void DeleteGroupMemberExecute(object? parameter)
        {
            // Only tree nodes are handled. The node's CAEX object is removed inside its own
            // transaction.
            if (parameter is not AMLNodeViewModel node)
                return;

            MainViewModel.BeginTransaction("Remove mirror from group");
            node.CAEXObject.Remove(false);
            MainViewModel.EndTransaction();
        }


        public ObservableCollection<AmlObjectViewModel> Facets { get; set; }

        public AMLGroup Group
        {
            get => _group;
            set => Set(ref _group, value);
        }

        public GroupTreeModel? GroupTree
        {
            get => _groupTree;
            set
            {
                // Assigning the same instance returns early, so TreeUpdated is not subscribed
                // twice on one tree.
                if (_groupTree == value)
                    return;
                _groupTree = value;
                if (_groupTree != null)
                {
                    _groupTree.TreeUpdated += GroupTreeTreeUpdated;
                }
                RaisePropertyChanged(nameof(GroupTree));
            }
        }

        private void GroupTreeTreeUpdated(object? sender, AmlNodeEventArgs e)
        {
            RaisePropertyChanged(nameof(Group));
        }

        public bool HasFacets => Facets.Count > 0;

        public bool HasItems => Group.AMLGroupInternalElement.Count > 0;
        
        /// <summary>
        /// Rejects groups and mirrors, then elements the group already mirrors (a member's MasterID
        /// equal to the element's ID). Otherwise the element must have the same nearest
        /// SystemUnitClass ancestor as the group. When the group has no such ancestor, the element
        /// must sit in a library of the same type.
        /// </summary>
        private bool IsValidGroupMember(InternalElementType? ie)
        {
            if (ie.IsAMLGroup() || ie.IsMirror)
                return false;

            if (Group.AMLGroupInternalElement.FirstOrDefault(m => m.MasterID != null && m.MasterID.Equals(ie.ID)) !=
                null)
                return false;

            if (Group == null)
            {
                return false;
            }

            SystemUnitClassType suc = Group.FirstAncestor<SystemUnitClassType>();

            if (suc != null)
            {
                return suc.Equals(ie.FirstAncestor<SystemUnitClassType>());
            }

            return ie.Library().GetType() == Group.Library().GetType();
        }

        private void SourceTreeSelectionChanged(object? sender, AmlNodeEventArgs nodeEvents)
        {
            // Ignores a null source and any selected object that is not an internal element.
            if (nodeEvents.Source?.CAEXObject is not InternalElementType ie)
                return;

            if (!IsValidGroupMember(ie))
                return;

            MainViewModel.BeginTransaction("Add mirror to group");
            Group.Insert(ie.CreateMirror());
            MainViewModel.EndTransaction();
        }

        private void SourceTreeUpdated(object? sender, AmlNodeEventArgs e)
        {
            // A null Document means the group element is no longer part of a loaded document, so
            // the dialog marks itself closed and skips the refresh.
            if (Group.Node.Document == null)
            {
                IsClosed = true;
                return;
            }

            RaisePropertyChanged(nameof(Group));
            UpdateFacets(raise: true);
        }

        public string? ErrorMessage
        {
            get => _errorMessage;
            set
            {
                // Set returns true only when the value changed, so FacetNamesAreUnique is
                // re-notified only then.
                if (Set(ref _errorMessage, value))
                {
                    RaisePropertyChanged(nameof(FacetNamesAreUnique));
                }
            }
        }

        /// <summary>
        /// Compares distinct names with the entry count; e.g. names A, A, B give 2 against 3, so
        /// false.
        /// </summary>
        public bool FacetNamesAreUnique => Facets.Select(f => f.Name).Distinct().Count() == Facets.Count;

        private void UpdateFacets(bool raise = true)
        {
            ErrorMessage = null;
            
            // A new collection replaces the old one on every update, which is why Facets must be
            // notified when raise is true. Each entry's command sets the associated facet, and
            // EvaluateName checks renames.
            Facets = new ObservableCollection<AmlObjectViewModel>(Group.AssociableFacets().Select(f =>
                new AmlObjectViewModel(f, "Facet")
                {
                    Command = ChangeFacet,
                    EvaluateName = EvaluateFacet
                }));

            // Preselects the entry whose name equals AssociatedFacet. Nothing is selected when no
            // name matches.
            var selected = Facets.FirstOrDefault(f => f.Name == Group.AssociatedFacet);
            if (selected != null)
            {
                selected.IsSelected = true;
            }

            if (raise)
            {
                RaisePropertyChanged(nameof(Facets));
                RaisePropertyChanged(nameof(HasFacets));
            }
        }

        private string? EvaluateFacet(AmlObjectViewModel facet)
        {

            // The validator service check runs first. Its error text goes to the entry, while
            // ErrorMessage gets a group-wide message.
            var (isValid, error) = ServiceLocator.GetService<IValidator>().NameValidation(facet.Caex, facet.Name);
            if (!isValid)
            {
                ErrorMessage = "Facets of all group members must have unique names.";
                return error;
            }

            // Next, rejects a name that any other entry already uses.
            if (Facets.Any(f => f != facet && f.Name == facet.Name))
            {
                ErrorMessage = "Facets of all group members must have unique names.";
                return "Name shall be unique for all facets";
            }

            ((CAEXObject)facet.Caex).Name = facet.Name;
            // Reached only after both checks pass, so the rename above writes only valid, unique
            // names. The empty message clears an earlier error and re-notifies
            // FacetNamesAreUnique.
            ErrorMessage = "";

            return "";
        }
        
        /// <summary>
        /// Tree for the group view. It shows only children that are internal element mirrors, and
        /// it raises IsUpdated after the base class handles each CAEX element change.
        /// </summary>
        public class GroupTreeModel : AMLTreeViewModel
        {
            public GroupTreeModel(XElement rootNode, HashSet<string> caexTagNames) : base(rootNode, caexTagNames)
            {
            }

            public event EventHandler? IsUpdated;

            public override IEnumerable<XElement> ModelChilds(AMLNodeViewModel node, bool expand)
            {
                return base.ModelChilds(node, expand).Where(i => i.IsIEMirror());
            }

            protected override void OnCAEXElementChanged(object? sender, CAEXElementChangeEventArgs e)
            {
                base.OnCAEXElementChanged(sender, e);
                IsUpdated?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
