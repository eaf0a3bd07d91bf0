/*
 * Presents the attributes of a CAEX class as a tree, including those inherited through base class
 * references, and lets the user delete or override inherited ones. ModelChilds supplies the child
 * elements: for a mirror showing mirror data the master's attributes are used, otherwise the
 * node's own class, with its attributes in ChangeMode Delete appended. Both inheritance commands
 * change the parent class inside a MainViewModel transaction. Tree editing is switched off while
 * the AMLConfig setting "AttributeTabularEditor" is on, and paste reuses the drag-and-drop rules.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Aml.Editor.Plugin.Contracts;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Commands;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Xml.Extensions;
using Aml.Toolkit.ViewModel;

namespace Aml.Editor.ViewModels
{
    public class AMLAttributeTreeViewModel : AMLLibraryViewModel
    {
        #region Members

        private RelayCommand<object> _deleteInheritedAttributeCommand;
        private RelayCommand<object> _overrideAttributeCommand;

        #endregion

        #region Constructor

        public AMLAttributeTreeViewModel(AMLNodeViewModel rootNode, HashSet<string> caexTagNames)
            : base(rootNode, caexTagNames)
        {
            // Tree editing and the tabular editor exclude each other; the IsInTabularEditMode
            // setter keeps IsEditable in step afterwards.
            this.IsEditable = !IsInTabularEditMode;
            this.IsSearchEnabled = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created on first access and reused for every later binding.
        /// </summary>
        public ICommand DeleteInheritedAttributeCommand
        {
            get
            {
                return _deleteInheritedAttributeCommand
                   ?? (_deleteInheritedAttributeCommand = new RelayCommand<object>(DeleteInheritedAttributeCommandExecute, DeleteInheritedAttributeCommandCanExecute));
            }
        }

        /// <summary>
        /// The setter ignores the given value and always stores "Attribute", so the name cannot be
        /// changed.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return "Attribute";
            }

            set
            {
                base.DisplayName = "Attribute";
            }
        }

        /// <summary>
        /// The getter returns "Attribute" whatever the setter passed to the base.
        /// </summary>
        internal override string TagName
        {
            get
            {
                return "Attribute";
            }

            set
            {
                base.TagName = value;
            }
        }

        public bool IsInTabularEditMode
        {
            get
            {
                // Read from the shared config on every get; the cast expects a stored bool.
                return (bool)Aml.Editor.Util.AMLConfig.Instance.GetPropertyValue("AttributeTabularEditor");
            }
            set
            {
                // Only a real change writes the config, updates IsEditable and raises the
                // notification.
                if (IsInTabularEditMode != value)
                {
                    Aml.Editor.Util.AMLConfig.Instance.SetPropertyValue("AttributeTabularEditor", value);
                    this.IsEditable = !IsInTabularEditMode;
                    this.RaisePropertyChanged(nameof(IsInTabularEditMode));
                }
            }
        }

        public ICommand OverrideAttributeCommand
        {
            get
            {
                return _overrideAttributeCommand
                   ?? (_overrideAttributeCommand = new RelayCommand<object>(OverrideAttributeCommandExecute, OverrideAttributeCommandCanExecute));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Nodes whose CAEX object has no base class reference are left to the base implementation.
        /// </summary>
        public override IEnumerable<XElement> ModelChilds(AMLNodeViewModel node, bool expand)
        {
            var iClass = node.CAEXObject as IClassWithBaseClassReference;
            if (iClass == null)
                return base.ModelChilds(node, expand);

            var iMirror = node.CAEXObject as IMirror;
            // A mirror with mirror data shown uses its master's attributes; if the master is not a
            // class with a base reference, the node's own class is used instead.
            if (iMirror != null && iMirror.IsMirror && node.ShowMirrorData)
            {
                var master = iMirror.Master as IClassWithBaseClassReference;
                if (master != null)
                    return ModelChilds(master, node.IsDerived, node.ShowMirrorData, node.ShowInheritance);
            }

            return ModelChilds(iClass, node.IsDerived, node.ShowMirrorData, node.ShowInheritance);
        }

        /// <summary>
        /// Result is the inherited attributes from GetInheritedAttributes(true), followed by the
        /// class's own attributes marked ChangeMode Delete; the deleted list is taken at call time.
        /// </summary>
        private IEnumerable<XElement> ModelChilds(IClassWithBaseClassReference iClass, bool isDerived, bool showMirrorData, bool showInheritance)
        {
            IEnumerable<XElement> caexNodes = iClass.GetInheritedAttributes(true).Select(e => e.Node);

            var deleted = iClass.Attribute.Where(a => a.ChangeMode == ChangeMode.Delete).ToList();
            if (deleted.Any())
                caexNodes = caexNodes.Concat(deleted.Select(n => n.Node));

            return caexNodes;
        }

        protected override void OnCAEXElementChanged(object sender, CAEXElementChangeEventArgs e)
        {
            // Deleting a basic attribute refreshes the affected tree node and skips the base
            // handling; if no node is found, the base handles it.
            if ((e.ChangeMode == Commands.ElementStated.Deleted)
                && e.CAEXElement.IsBasicAttribute())
            {
                var node = ChangedTreeNode(e);
                if (node != null)
                {
                    node.RefreshTree(true, false);
                    return;
                }
            }

            base.OnCAEXElementChanged(sender, e);
        }

        protected override bool PasteCommandCanExecute(object parameter)
        {
            if (IsReadonly || MainViewModel.Instance.CAEXDocument == null)
                return false;

            if (MainViewModel.Instance.CopiedNode == null || MainViewModel.Instance.CopiedNode.CAEXNode == null)
                return false;

            // With nothing selected the root is the paste target; group nodes never accept a
            // paste.
            AMLNodeViewModel pasteOnNode = SelectedElements.FirstOrDefault() ?? Root;

            if (pasteOnNode is AMLNodeGroupViewModel)
                return false;

            // A paste is allowed exactly when dragging the copied node onto the target would be.
            return DragDropCanExecute(this, MainViewModel.Instance.CopiedNode, pasteOnNode);
        }

        protected override void PasteCommandExecute(object parameter)
        {
            // No checks are repeated here; the command relies on PasteCommandCanExecute having
            // passed.
            AMLNodeViewModel pasteOnNode = SelectedElements.FirstOrDefault() ?? Root;
            DragDropExecute(this, MainViewModel.Instance.CopiedNode, pasteOnNode);
        }

        private bool DeleteInheritedAttributeCommandCanExecute(object parameter)
        {
            // Only inheritable nodes qualify; the parent and class checks happen at execution.
            return parameter is AMLNodeInheritable;
        }

        private void DeleteInheritedAttributeCommandExecute(object parameter)
        {
            var inheritedNode = parameter as AMLNodeInheritable;
            if (inheritedNode == null)
                return;

            if (inheritedNode.Parent?.CAEXObject == null)
                return;

            var attr = inheritedNode.CAEXObject as AttributeType;
            var clazz = inheritedNode.Parent.CAEXObject as IClassWithBaseClassReference;
            if (clazz == null)
                return;

            // The change is grouped in one transaction named after the attribute.
            MainViewModel.BeginTransaction($@"Delete inherited attribute {attr?.Name}", null);
            // Adds an attribute with the inherited name to the parent class and marks it
            // ChangeMode Delete, recording the deletion of the inherited one.
            clazz.Attribute.Append(attr?.Name).ChangeMode = ChangeMode.Delete;
            MainViewModel.EndTransaction();
        }

        private bool OverrideAttributeCommandCanExecute(object parameter)
        {
            return parameter is AMLNodeInheritable;
        }

        private void OverrideAttributeCommandExecute(object parameter)
        {
            var inheritedNode = parameter as AMLNodeInheritable;
            if (inheritedNode == null)
                return;

            if (inheritedNode.Parent?.CAEXObject == null)
                return;

            var attr = inheritedNode.CAEXObject as AttributeType;
            var clazz = inheritedNode.Parent.CAEXObject as IClassWithBaseClassReference;
            if (clazz == null)
                return;

            MainViewModel.BeginTransaction($@"Override inherited attribute {attr?.Name}", null);
            // If the node holds no AttributeType, the transaction opens and closes with no change.
            if (attr != null)
                clazz.Attribute.Insert((AttributeType)attr.Copy(true, true, false), false);
            MainViewModel.EndTransaction();

        }
        #endregion
    }
}
