/*
 * Holds the edit actions for special CAEX nodes, keyed by Group, Facet or InternalLink in the
 * static EditElementDictionary, plus AddInternalLink for creating a link. Each action first checks
 * that the node really is of the matching kind and returns silently otherwise. It then opens an
 * editor window owned by the tree view's window. The facet editor is modal, and its changes are
 * written back here inside one transaction. The group and link editors are modeless and are given
 * the node itself.
 */
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.EditorViewModels;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Toolkit.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Aml.Editor.ViewModels.CAEXEditors
{
    public class EditorActions
    {
        public EditorActions()
        {        }

        /// <summary>
        /// Initializes static members of the <see cref="EditorActions"/> class.
        /// </summary>
        static EditorActions()
        {
            // Filled once in the static constructor. The keys are the same names that
            // CreateEditObjectCommand puts into the Parameter of the edit commands.
            EditElementDictionary = new Dictionary<string, Action<AMLNodeViewModel, string>>();

            EditElementDictionary.Add("Group", EditAMLGroup);
            EditElementDictionary.Add("Facet", EditAMLFacet);
            EditElementDictionary.Add("InternalLink", EditInternalLink);
        }

        /// <summary>
        /// Gets the edit actions. Maps string to actuall edit commands
        /// Used for constraint elements
        /// </summary>
        /// <value>
        /// The edit element dictionary.
        /// </value>
        public static Dictionary<string, Action<AMLNodeViewModel, string>> EditElementDictionary { get; }

        /// <summary>
        /// Edits the AML facet.
        /// </summary>
        /// <param name="amlNode">The AML node.</param>
        /// <param name="name">The name.</param>
        private static void EditAMLFacet(AMLNodeViewModel amlNode, string name)
        {
            var facet = new AMLFacet(amlNode.CAEXNode);
            if (!facet.IsFacet)
            {
                return;
            }

            var caex = amlNode.CAEXObject;

            // Facet editing needs the owning SystemUnitClassType, so a facet under any other
            // parent is left unchanged.
            if (!(caex.CAEXParent is SystemUnitClassType parentSystemUnitClassType)) { return;}
            var facetViewModel = new FacetEditorViewModel(parentSystemUnitClassType, facet);
            var edit = new EditFacet(facetViewModel)
            {
                Owner = Window.GetWindow(amlNode.Tree.View)
            };
            edit.ShowDialog();// owner will close with Facet Editor

            // ShowDialog blocks until the editor closes. Any result other than OK, e.g. Cancel or
            // None, discards the edits.
            if (facetViewModel.Result != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // All changes below share one undo transaction named after the element, e.g. "Edit
            // InternalElement".
            MainViewModel.BeginTransaction($"Edit {caex.Node.Name.LocalName}");
            facet.Name = facetViewModel.Name;

            // Existing attribute and interface references are removed first, so the facet's lists
            // are rebuilt from the current selection rather than merged with it.
            facet.Attribute.Remove();
            facet.ExternalInterface.Remove();

            foreach (var attributeEditor in facetViewModel.Attributes.CAEXObjectCollection.Where(a => a.IsSelected))
            {
                facet.FacetAttribute.Append(attributeEditor.Name);
            }
            foreach (var interfaceEditor in facetViewModel.Interfaces.CAEXObjectCollection.Where(a => a.IsSelected))
            {
                facet.FacetExternalInterface.Append(interfaceEditor.Name);
            }

            MainViewModel.EndTransaction();
        }

        /// <summary>
        /// Edits the AML group.
        /// </summary>
        /// <param name="amlNode">The AML node.</param>
        /// <param name="name">The name.</param>
        private static void EditAMLGroup(AMLNodeViewModel amlNode, string name)
        {
            var group = new AMLGroup(amlNode.CAEXNode);
            if (!group.IsGroup)
            {
                return;
            }

            var edit = new EditGroup(new GroupEditorViewModel(amlNode))
            {
                Owner = Window.GetWindow(amlNode.Tree.View)
            };
            // Show is modeless and returns at once; the group editor view model works on the node
            // directly.
            edit.Show();
        }
        /// <summary>
        /// Edits the InternalLink
        /// </summary>
        /// <param name="amlNode">The AML node.</param>
        /// <param name="name">The name.</param>
        private static void EditInternalLink(AMLNodeViewModel amlNode, string name)
        {
            if (!(amlNode?.CAEXObject is ExternalInterfaceType))
            {
                return;
            }
            // The true flag here and false in AddInternalLink are the only difference between
            // editing and adding a link through the same dialog.
            var edit = new EditLink(new InternalLinkEditorViewModel(amlNode, true))
            {
                Owner = Window.GetWindow(amlNode.Tree.View)
            };
            edit.Show();
        }

        internal static void AddInternalLink(AMLNodeViewModel amlNode, string name, Action closeAction)
        {
            if (!(amlNode?.CAEXObject is ExternalInterfaceType))
            {
                return;
            }
            var edit = new EditLink(new InternalLinkEditorViewModel(amlNode,false))
            {
                Owner = Window.GetWindow(amlNode.Tree.View)
            };
            // closeAction runs whenever the link window closes, whether or not a link was added; a
            // null action is skipped.
            edit.Closed += (object o, EventArgs e) => closeAction?.Invoke();
            edit.Show();
        }
    }
}
