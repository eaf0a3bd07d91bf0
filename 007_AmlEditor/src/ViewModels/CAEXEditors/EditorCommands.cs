using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.CAEX;
using Aml.Editor.Util;
using Aml.Toolkit.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media.Converters;
using System.Windows.Forms;
using Aml.Engine.Schema;
using System.Xaml;
using Aml.Engine.XML;
using Aml.Editor.Views.Dialogs;

namespace Aml.Editor.ViewModels.CAEXEditors
{
    /// <summary>
    /// Commands for editing existing nodes
    /// </summary>
    public class EditorCommands
    {
        /// <summary>
        /// Identifier used to know what command is pressed
        /// </summary>
        private const Int16 AmlEditorID = 13971;
        /// <summary>
        /// Dictionary with element name and edited object for the edit commands
        /// </summary>
        public Dictionary<(string,string), AMLNodeCommand> ElementEditorCommands = new Dictionary<(string, string), AMLNodeCommand>();

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public EditorCommands()
        {
            ElementEditorCommands.Add(("InternalElement", "Facet"), CreateEditObjectCommand("Edit", "Facet"));
            ElementEditorCommands.Add(("InternalElement", "Group"), CreateEditObjectCommand("Edit", "Group"));
            ElementEditorCommands.Add(("ExternalInterface", "InternalLink"), CreateEditObjectCommand("Edit", "InternalLink"));
        }

        /// <summary>
        /// Gives the key of the edit command for caex. Facet is checked before Group, so a node
        /// that is both gets the facet editor.
        /// </summary>
        private static bool IsEditable(IXMLWrapper caex, out (string, string) cmdKey)
        {
            cmdKey = ("","");
            AMLFacet facet = new AMLFacet(caex.Node);
            if (facet.IsFacet)
            {
                cmdKey = ("InternalElement", "Facet");
                return true;
            }
            if (caex is ExternalInterfaceType externalInterface)
            {
                // An ExternalInterface only offers link editing when it belongs to a
                // SystemUnitClass.
                if (externalInterface.AssociatedObject is SystemUnitClassType)
                {
                    cmdKey = ("ExternalInterface", "InternalLink");
                    return true;
                }
            }
            AMLGroup group = new AMLGroup(caex.Node);
            if (group.IsGroup)
            {
                cmdKey = ("InternalElement", "Group");
                return true;
            }
            return false;

        }

        /// <summary>
        /// Gets the menu command that edits the object of AMLNodeViewModel amlNode
        /// </summary>
        /// <param name="amlNode"></param>
        /// <returns></returns>
        public AMLNodeCommand CAEXObjectEditorCommand(AMLNodeViewModel amlNode)
        {
            // Returns the shared command for the node, or null when no edit command applies.
            var caexObject = amlNode.CAEXObject;
           
            if (IsEditable(caexObject, out var cmdKey))
            {
                if( ElementEditorCommands.TryGetValue(cmdKey, out var command))
                {
                    return command; 
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a AMLNodeCommand with name, element to edit and optional command as delegate
        /// </summary>
        /// <param name="commandName"></param>
        /// <param name="elementName"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public static AMLNodeCommand CreateEditObjectCommand(string commandName, string elementName, ICommand command = null)
        {
            // All edit commands use the name "Edit"; Parameter holds the element name that selects
            // the action in EditorActions.EditElementDictionary.
            AMLNodeCommand newNodeCommand = new AMLNodeCommand(null)
            {
                Name = commandName,
                IsEnabled = true,
                Parameter = elementName,
                Identifier = AmlEditorID,
                Info = $"Edit {elementName}",
            };
            if (command != null)
            {
                newNodeCommand.Command = command;
            }
            return newNodeCommand;
        }
    }
}
