/*
 * Shows the attributes of a CAEX class as a tree and lets the user delete or override the
 * attributes that the class inherits. A node's children are the attributes returned by
 * GetInheritedAttributes, followed by the class's own attributes whose ChangeMode is Delete. For a
 * mirror node that shows mirror data, the master's attributes are listed instead. Deleting an
 * inherited attribute adds a same-named attribute marked Delete to the parent class. Overriding
 * imports a copy of the attribute into that class, and both edits run inside a MainViewModel
 * transaction. Paste reuses the drag-drop checks and action, with the first selected element or
 * the root as target.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.Util;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Commands;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Xml.Extensions;
using Aml.Toolkit.ViewModel;

namespace Aml.Editor.ViewModels.TreeViewModels
{
    public class AMLAttributeTreeViewModel : AMLLibraryViewModel
    {
        /// <summary>
        /// Created on the first read of DeleteInheritedAttributeCommand and reused after that.
        /// </summary>
        private RelayCommand<object> _deleteInheritedAttributeCommand;
        private RelayCommand<object> _overrideAttributeCommand;

        public AMLAttributeTreeViewModel(AMLNodeViewModel rootNode, HashSet<string> caexTagNames)
            : base(rootNode, caexTagNames)
        {
            // The tree can be edited only while the tabular attribute editor is off, and search is
            // disabled for this tree.
            IsEditable = !IsInTabularEditMode;
            IsSearchEnabled = false;
        }

        public ICommand DeleteInheritedAttributeCommand =>
            _deleteInheritedAttributeCommand ??= new RelayCommand<object>(
                DeleteInheritedAttributeCommandExecute, DeleteInheritedAttributeCommandCanExecute);

        /// <summary>
        /// The getter always returns "Attribute", and the setter passes that same constant to the
        /// base, so any value assigned is discarded.
        /// </summary>
        public override string DisplayName { get => "Attribute"; set => base.DisplayName = "Attribute"; }

        internal override string TagName { get => "Attribute"; set => base.TagName = value; }

        public bool IsInTabularEditMode
        {
            // The mode is stored in the global AMLConfig, so every instance reads the same
            // setting, and the stored value must be a bool for this cast to succeed.
            get => (bool)AMLConfig.Instance.GetPropertyValue("AttributeTabularEditor");
            set
            {
                // Returning early on an unchanged value skips writing the config and raising a
                // change notification.
                if (IsInTabularEditMode == value)
                    return;

                AMLConfig.Instance.SetPropertyValue("AttributeTabularEditor", value);
                // IsEditable is set again only after the new mode is stored, so it follows the new
                // value.
                IsEditable = !IsInTabularEditMode;
                RaisePropertyChanged(nameof(IsInTabularEditMode));
            }
        }

        public ICommand OverrideAttributeCommand =>
            _overrideAttributeCommand ??= new RelayCommand<object>(
                OverrideAttributeCommandExecute, OverrideAttributeCommandCanExecute);

        /// <summary>
        /// The source is picked in this order: a non-class node goes to the base logic, a
        /// non-mirror or a hidden-mirror node uses its own class, a mirror whose master is a class
        /// uses the master, and any other mirror falls back to its own class.
        /// </summary>
        public override IEnumerable<XElement> ModelChilds(AMLNodeViewModel node, bool expand)
        {
            var iClass = node.CAEXObject as IClassWithBaseClassReference;
            if (iClass == null)
                return base.ModelChilds(node, expand);

            var mirror = node.CAEXObject as IMirror;
            if (mirror is not { IsMirror: true } || !node.ShowMirrorData)
                return ModelChilds(iClass, node.IsDerived, node.ShowMirrorData, node.ShowInheritance);

            return mirror.Master is IClassWithBaseClassReference masterClass
                ? ModelChilds(masterClass, node.IsDerived, node.ShowMirrorData, node.ShowInheritance)
                : ModelChilds(iClass, node.IsDerived, node.ShowMirrorData, node.ShowInheritance);
        }

        private IEnumerable<XElement> ModelChilds(
            IClassWithBaseClassReference iClass, bool isDerived, bool showMirrorData, bool showInheritance)
        {
            IEnumerable<XElement> children = iClass.GetInheritedAttributes(true).Select(e => e.Node);
            // Deletion markers are appended after the inherited list, so a class that inherits "A"
            // and marks "B" as Delete yields A then B.
            var markAsDeletedAttributes = iClass.Attribute.Where(a => a.ChangeMode == ChangeMode.Delete).ToList();
            if (markAsDeletedAttributes.Any())
                children = children.Concat(markAsDeletedAttributes.Select(n => n.Node));

            return children;
        }

        protected override void OnCAEXElementChanged(object sender, CAEXElementChangeEventArgs e)
        {
            // When a basic attribute is deleted and its tree node is found, only that node's tree
            // is refreshed and base handling is skipped; every other change goes to the base
            // handler.
            if (e.ChangeMode == CAEXElementChangeMode.Delete && e.CAEXElement.IsBasicAttribute())
            {
                var changedNode = ChangedTreeNode(e);
                if (changedNode != null)
                {
                    changedNode.RefreshTree(true, false);
                    return;
                }
            }

            base.OnCAEXElementChanged(sender, e);
        }

        protected override bool PasteCommandCanExecute(object parameter)
        {
            // Paste is unavailable when the tree is read-only, when no document is open, or when
            // nothing with a CAEX node has been copied.
            if (IsReadonly || MainViewModel.Instance.CAEXDocument == null)
                return false;

            if (MainViewModel.Instance.CopiedNode == null || MainViewModel.Instance.CopiedNode.CAEXNode == null)
                return false;

            // With nothing selected, the root is the paste target, and group nodes are always
            // rejected as targets.
            var relative = SelectedElements.FirstOrDefault() ?? Root;
            return relative is not AMLNodeGroupViewModel && DragDropCanExecute(this, MainViewModel.Instance.CopiedNode, relative);
        }

        protected override void PasteCommandExecute(object parameter)
        {
            var relative = SelectedElements.FirstOrDefault() ?? Root;
            // No checks are repeated here; this relies on PasteCommandCanExecute having allowed
            // the paste.
            DragDropExecute(this, MainViewModel.Instance.CopiedNode, relative);
        }

        /// <summary>
        /// Only the parameter's type is checked, so the parent checks in the execute method can
        /// still turn the command into a no-op.
        /// </summary>
        private bool DeleteInheritedAttributeCommandCanExecute(object parameter) => parameter is AMLNodeInheritable;

        private void DeleteInheritedAttributeCommandExecute(object parameter)
        {
            var node = parameter as AMLNodeInheritable;
            if (node == null)
                return;

            // The attribute's parent must hold a CAEX object that is a class with a base class
            // reference, because the edits go into that class's Attribute collection.
            if (node.Parent?.CAEXObject == null)
                return;

            var attribute = node.CAEXObject as AttributeType;
            var iClass = node.Parent.CAEXObject as IClassWithBaseClassReference;
            if (iClass == null)
                return;

            MainViewModel.BeginTransaction("Delete inherited attribute " + attribute?.Name, null);
            // For an inherited attribute "Length", this adds an own attribute "Length" with
            // ChangeMode Delete, which ModelChilds then lists among the deletion markers.
            var newAttribute = iClass.Attribute.Append(attribute?.Name);
            newAttribute.ChangeMode = ChangeMode.Delete;
            // Ending the transaction here groups the append and the ChangeMode change into one
            // edit.
            MainViewModel.EndTransaction();
        }

        private bool OverrideAttributeCommandCanExecute(object parameter) => parameter is AMLNodeInheritable;

        private void OverrideAttributeCommandExecute(object parameter)
        {
            var node = parameter as AMLNodeInheritable;
            if (node == null)
                return;

            if (node.Parent?.CAEXObject == null)
                return;

            var attribute = node.CAEXObject as AttributeType;
            var iClass = node.Parent.CAEXObject as IClassWithBaseClassReference;
            if (iClass == null)
                return;

            MainViewModel.BeginTransaction("Override inherited attribute " + attribute?.Name, null);
            // Import copies the inherited attribute into the parent class under the same name; if
            // the node holds no AttributeType, the transaction stays empty.
            if (attribute != null)
                iClass.Attribute.Import(attribute, attribute.Name, false);

            MainViewModel.EndTransaction();
        }
    }
}
