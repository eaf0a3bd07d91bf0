/*
 * Builds and filters the "Add" menu commands for a node in the AML tree. The constructor fills
 * ElementCreatorCommands with one AMLNodeCommand per CAEX element name, and each command carries
 * that name as both Name and Parameter. CAEXObjectCreatorCommands asks the node's schema manager
 * which child elements may appear under the node. It keeps those that have a dictionary entry and
 * pass Restrictions.CanAddNewObject, and yields the shared command instances. UpdateCommandStatus
 * repeats the same restriction check for a single command name. Because the dictionary entries are
 * shared, a change to a command, such as its Info text, is seen by every later caller.
 */
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.CAEX;
using Aml.Editor.Util;
using Aml.Toolkit.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Converters;
using System.Windows.Forms;

namespace Aml.Editor.ViewModels.CAEXEditors
{
    /// <summary>
    /// Commands for creating new nodes
    /// </summary>
    public class CreatorCommands
    {
        /// <summary>
        /// Same value that CreateAddObjectCommand writes into each command's Identifier.
        /// </summary>
        private const Int16 AmlEditor = 13971;
        /// <summary>
        /// Dictionary with Name of AMLElement for New Menu Add Commands. Note that is is also used to get default names
        /// </summary>
        public Dictionary<string, AMLNodeCommand> ElementCreatorCommands = new Dictionary<string, AMLNodeCommand>();
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public CreatorCommands()
        {
            //CreateObjectCommand
            ElementCreatorCommands.Add("SystemUnitClass", CreateAddObjectCommand("SystemUnitClass"));
            // Keys are CAEX element local names, and both lookup methods match them as exact
            // strings. Dictionary.Add throws on a duplicate key, so each name can appear only
            // once.
            ElementCreatorCommands.Add("InternalElement", CreateAddObjectCommand("InternalElement"));
            ElementCreatorCommands.Add("ExternalInterface", CreateAddObjectCommand("ExternalInterface"));
            ElementCreatorCommands.Add("AttributeType", CreateAddObjectCommand("AttributeType"));
            ElementCreatorCommands.Add("Attribute", CreateAddObjectCommand("Attribute"));
            ElementCreatorCommands.Add("AttributeNameMapping", CreateAddObjectCommand("AttributeNameMapping"));
            ElementCreatorCommands.Add("AttributeTypeLib", CreateAddObjectCommand("AttributeTypeLib"));
            ElementCreatorCommands.Add("InterfaceClass", CreateAddObjectCommand("InterfaceClass"));
            ElementCreatorCommands.Add("InterfaceClassLib", CreateAddObjectCommand("InterfaceClassLib"));
            ElementCreatorCommands.Add("InstanceHierarchy", CreateAddObjectCommand("InstanceHierarchy"));
            ElementCreatorCommands.Add("InterfaceNameMapping", CreateAddObjectCommand("InterfaceNameMapping"));
            ElementCreatorCommands.Add("InterfaceIDMapping", CreateAddObjectCommand("InterfaceIDMapping"));
            ElementCreatorCommands.Add("MappingObject", CreateAddObjectCommand("MappingObject"));
            ElementCreatorCommands.Add("RoleClass", CreateAddObjectCommand("RoleClass"));
            ElementCreatorCommands.Add("RoleClassLib", CreateAddObjectCommand("RoleClassLib"));
            ElementCreatorCommands.Add("RoleRequirements", CreateAddObjectCommand("RoleRequirements"));
            ElementCreatorCommands.Add("SupportedRoleClass", CreateAddObjectCommand("SupportedRoleClass"));
            ElementCreatorCommands.Add("SystemUnitClassLib", CreateAddObjectCommand("SystemUnitClassLib"));
            // InternalLink has an entry, but CAEXObjectCreatorCommands skips it in the schema loop
            // and offers it only for ExternalInterface nodes.
            ElementCreatorCommands.Add("InternalLink", CreateAddObjectCommand("InternalLink"));
            ElementCreatorCommands.Add("Revision", CreateAddObjectCommand("Revision"));
            // Constraint is never yielded itself. Its entry only lets the schema child pass the
            // lookup, after which the nested element kinds that also have entries, such as
            // NominalScaledType, OrdinalScaledType or UnknownType, are offered instead.
            ElementCreatorCommands.Add("Constraint", CreateAddObjectCommand("Constraint"));
            ElementCreatorCommands.Add("NominalScaledType", CreateAddObjectCommand("NominalScaledType"));
            ElementCreatorCommands.Add("OrdinalScaledType", CreateAddObjectCommand("OrdinalScaledType"));
            ElementCreatorCommands.Add("UnknownType", CreateAddObjectCommand("UnknownType"));
            ElementCreatorCommands.Add("RefSemantic", CreateAddObjectCommand("RefSemantic"));
        }

        /// <summary>
        /// Returns whether the command called name may currently add a child to caex. Names in
        /// ElementCreatorCommands are checked with the shared command. Any other name is searched
        /// across the node's own command groups, and a name found nowhere yields false.
        /// </summary>
        internal bool UpdateCommandStatus(AMLNodeViewModel node, CAEXBasicObject caex, string name)
        {
            if (ElementCreatorCommands.TryGetValue(name, out AMLNodeCommand amlNodeCommand))
            {
                return Restrictions.CanAddNewObject(null, caex, name, node.Parent?.CAEXObject, amlNodeCommand, AMLConfig.ResolveExternals);
            }
            else
            {
                var cmd = node.Commands.SelectMany(c => c.Commands).FirstOrDefault(c => c.Name == name);
                if (cmd == null)
                    return false;
                // For Frame, the command's IsEnabled is set from CanAddAMLFrame, while the
                // returned value still comes from CanAddNewObject below.
                if (cmd.Name == "Frame")
                {
                    cmd.IsEnabled = Restrictions.CanAddAMLFrame(caex);
                }
                return Restrictions.CanAddNewObject(null, caex, name, node.Parent?.CAEXObject, cmd, AMLConfig.ResolveExternals);
            }

        }
        /// <summary>
        /// Generate the menu commands that create objects in AMLNodeViewModel amlNode
        /// </summary>
        /// <param name="amlNode"></param>
        /// <returns></returns>
        public IEnumerable<AMLNodeCommand> CAEXObjectCreatorCommands(AMLNodeViewModel amlNode)
        {
            var caexObject = amlNode.CAEXObject;
            var schemaManager = caexObject.AMLSchemaManager();
            var nodeParentName = amlNode.CAEXNode.Parent?.Name;
            // The allowed child names depend on both the node's element name and its parent's
            // element name. Distinct ensures each name is processed once.
            var availableElements = schemaManager.ChildElementNames(nodeParentName, amlNode.CAEXNode.Name, true).Distinct();
            foreach (var child in availableElements)
            {
                if (child.LocalName == "InternalLink")
                {
                    // internalLink adding through handled differently
                    continue;
                }
                if (child.LocalName == "Revision" && caexObject is CAEXFileType)
                {
                    //CAEXFileType can be created without Revision which it up top the editor, to create revision manually, and then user can remove it
                    continue;
                }
                if (ElementCreatorCommands.TryGetValue(child.LocalName, out var creator))
                {
                    // A child rejected by the restrictions produces no command at all, rather than
                    // a disabled one.
                    if (Restrictions.CanAddNewObject(null,caexObject, child.LocalName, amlNode.Parent?.CAEXObject, creator, AMLConfig.ResolveExternals))
                    {


                        // For Constraint, the schema is asked again with the node name as parent
                        // and Constraint as element, giving the kinds allowed inside it. The out
                        // variable creator is reused for each of these kinds.
                        if (child.LocalName == "Constraint")
                        {
                            var constraints = schemaManager.ChildElementNames(amlNode.CAEXNode.Name, child, true);
                            foreach (var constrain in constraints)
                            {
                                //Constraint need some helper info added
                                if (ElementCreatorCommands.TryGetValue(constrain.LocalName, out creator))
                                {
                                    // Info is rewritten on the shared dictionary instance, e.g.
                                    // "Add OrdinalScaledType Constraint", and keeps that text for
                                    // later callers.
                                    creator.Info = "Add " + constrain.LocalName + " " + child.LocalName;
                                    yield return creator;
                                }
                            }
                        }
                        else
                        {
                            yield return creator;
                        }

                       
                    }

                }
            }

            // Runs after the schema loop, so InternalLink always comes last and only for external
            // interfaces, with no CanAddNewObject check.
            if (caexObject is ExternalInterfaceType externalInterface)
            {
                if (ElementCreatorCommands.TryGetValue("InternalLink", out var creator))
                {
                    yield return creator;
                }
                
            }
        }

        /// <summary>
        /// Creates a AMLNodeCommand with name, element to create and optional command as delegate
        /// </summary>
        /// <param name="name"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public static AMLNodeCommand CreateAddObjectCommand(string name, ICommand command = null)
        {
            // No action is passed to the constructor, so when command is null the result has only
            // these settings. Parameter equals Name so a handler can tell which element to create.
            AMLNodeCommand newNodeCommand = new AMLNodeCommand(null)
            {
                Name = name,
                IsEnabled = true,
                Parameter = name,
                Identifier = 13971,
                Info = $"Add {name}",
            };
            if (command != null)
            {
                newNodeCommand.Command = command;
            }
            return newNodeCommand;
        }
    }
}
