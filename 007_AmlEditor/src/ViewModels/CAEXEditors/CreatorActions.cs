/*
 * Maps command keys to pairs of actions: one adds an AutomationML element (port, group, facet,
 * frame, list attribute, base-role internal element or base-interface external interface) to a
 * CAEX object, and one tells whether that add is possible. Both depend on finding the matching
 * AutomationML base library. It is looked for in the document itself, then in a referenced
 * document, then among public library versions, which yield an external reference whose alias
 * prefixes class paths. Add actions wrap their edits in
 * MainViewModel.BeginTransaction/EndTransaction, and some first collect input from a modal dialog.
 */
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Editor.ViewModels.Dialogs.ClassCatalog;
using Aml.Editor.ViewModels.LibraryServer;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Editor.ViewModels.EditorViewModels;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Resources.Catalogue;

namespace Aml.Editor.ViewModels.CAEXEditors
{
    public class CreatorActions
    {
        /// <summary>
        /// Keyed by command name, each entry pairs the add action with its availability check;
        /// filled once by the static constructor.
        /// </summary>
        internal static readonly Dictionary<string, (
    System.Action<Engine.CAEX.CAEXBasicObject, string> addAction, 
    System.Func<Engine.CAEX.CAEXBasicObject, string, bool> canAction)> AddElementDictionary = new();

        /// <summary>
        /// Prefix that marks the special commands; CanAddAMLSpecial and AddAMLSpecial strip it, so
        /// "+AML+InternalElement" becomes "InternalElement".
        /// </summary>
        internal const string AmlCmdIndex = "+AML+";
        internal const string AmlExternalInterfaceName = "+AML+ExternalInterface";
        internal const string AmlInternalElementName = "+AML+InternalElement";
        /// <summary>
        /// Port and Group share AddAMLObject, which switches on the key. Frame and ListType use the
        /// attribute type library check rather than the role class check.
        /// </summary>
        static CreatorActions()
        {
            AddElementDictionary.Add(AmlInternalElementName, (AddAMLSpecial, CanAddAMLSpecial));
            AddElementDictionary.Add(AmlExternalInterfaceName, (AddAMLSpecial, CanAddAMLSpecial));

            AddElementDictionary.Add("Port", (AddAMLObject, CanAddRoleClass));
            AddElementDictionary.Add("Group", (AddAMLObject, CanAddRoleClass));

            AddElementDictionary.Add("Facet", (AddAMLFacet, CanAddRoleClass));

            AddElementDictionary.Add("Frame", (AddAMLFrame, CanAddAttributeType));

            AddElementDictionary.Add("ListType", (AddAMLListType, CanAddAttributeType));
        }

        /// <summary>
        /// Compares the name against the libraries enumerated from the CAEXFile; it is also applied
        /// to referenced documents while LibraryReference searches them.
        /// </summary>
        static bool ContainsLibrary(CAEXBasicObject caex, string libName)
        {
            return caex.CAEXDocument.CAEXFile.Any(a => a.Name == libName);
        }

        /// <summary>
        /// Finds a reference to the library in three stages: an existing external reference whose
        /// path matches a download link of a public version, then any external reference whose
        /// loaded document contains the library, then a public version. With several public
        /// versions it takes the highest SemanticVersion, or asks the user when Max finds none.
        /// cancel is set only when public versions exist but none was chosen. Null with cancel
        /// false means nothing was found at all.
        /// </summary>
        static ExternalReferenceType LibraryReference(CAEXBasicObject caex, string libName, string tagName,
            out bool cancel)
        {
            cancel = false;
            ExternalReferenceType res = null;
            // Versions are filtered by library name, tag and the document's schema version; each
            // entry is a tuple whose Item1 holds the version data.
            var available = AMLLibraryServerConfiguration.AllPublicLibraryVersions(libName, tagName, caex.CAEXDocument.SchemaVersionString);

            foreach (var version in available)
            {
                var found = caex.CAEXDocument.CAEXFile.ExternalReference.FirstOrDefault(ext =>
                    version.Item1.AllDownloadLinks.Any(l => ext.PathAreEqual(l.Item1)));
                if(found != null)
                {
                    res = found;
                    break;
                }
            }

            if (res != null)
            {
                return res;
            }

            foreach (var externalReference in caex.CAEXDocument.CAEXFile.ExternalReference)
            {
                // Item1 is null when the referenced document cannot be loaded; such references are
                // skipped.
                var reference = MainViewModel.ReferenceResolverService.LoadOrGetReferencedDocument(externalReference);
                if(reference.Item1 != null && ContainsLibrary(reference.Item1.CAEXFile, libName)) 
                {
                    return externalReference;
                }
            }

            if (available.Count > 0)
            {
                if (available.Count == 1)
                {
                    return ReferenceFromPublicLibraryVersion(available[0]);
                }
                else
                {
                    var maxVersion = available.Max(v => v.Item1.SemanticVersion);
                    if (maxVersion != null)
                    {
                        return ReferenceFromPublicLibraryVersion(available.First(v => v.Item1.SemanticVersion == maxVersion));
                    }

                    ListSelectionViewModel vm = new ListSelectionViewModel(available.Select(p => p.Item1.LibraryName() + " - " + p.Item1.Version))
                    {
                        Title = "Select a library version"
                    };
                    var dialog = new SelectionDialog(vm);
                    dialog.ShowDialog();
                    if (vm.Result == DialogResult.OK)
                    {
                        return ReferenceFromPublicLibraryVersion(available.First(p => p.Item1.LibraryName() + " - " + p.Item1.Version == vm.Selected));
                    }
                }


                // Reached only when the dialog was not confirmed.
                cancel = true;
            }        
            return null;
        }

        /// <summary>
        /// Uses the first download link for which IsFromLibraryServer holds and passes it to
        /// FindOnlineViewModel.AddReference with the tag "CreateAML".
        /// </summary>
        static ExternalReferenceType ReferenceFromPublicLibraryVersion((PublicLibraryCatalog.LibraryVersion, string) value) =>
            FindOnlineViewModel.AddReference(value.Item1.AllDownloadLinks.FirstOrDefault(l => AMLLibraryServerConfiguration.IsFromLibraryServer(l.Item1)).Item1, "CreateAML");

        /// <summary>
        /// The name argument is unused. The check succeeds when the document holds the base role
        /// library or LibraryReference finds a reference to it.
        /// </summary>
        static bool CanAddRoleClass(CAEXBasicObject caex, string name)
        {
            if (ContainsLibrary(caex, "AutomationMLBaseRoleClassLib"))
            {
                return true;
            }

            return LibraryReference(caex, "AutomationMLBaseRoleClassLib", "RoleClassLib", out _) != null;
        }

        /// <summary>
        /// CAEX 3.0 documents pass without looking for an attribute type library.
        /// </summary>
        static bool CanAddAttributeType(CAEXBasicObject caex, string name)
        {
            if (caex.CAEXDocument.Schema == Engine.CAEX.CAEXDocument.CAEXSchema.CAEX3_0)
            {
                return true;
            }

            if (ContainsLibrary(caex, "AutomationMLBaseAttributeTypeLib"))
            {
                return true;
            }

            return LibraryReference(caex, "AutomationMLBaseAttributeTypeLib", "AttributeTypeLib", out _) != null;
        }

        static bool CanAddInterfaceClass(CAEXBasicObject caex)
        {
            if (ContainsLibrary(caex, "AutomationMLInterfaceClassLib"))
            {
                return true;
            }

            return LibraryReference(caex, "AutomationMLInterfaceClassLib", "InterfaceClassLib", out _) != null;
        }

        /// <summary>
        /// Returns false only when the user cancelled the version choice. alias stays null when the
        /// library is local or nothing was found, so callers build unprefixed class paths.
        /// </summary>
        static bool AddRoleClassWithAlias(CAEXBasicObject caex, out string alias)
        {
            alias = null;
            if (ContainsLibrary(caex, "AutomationMLBaseRoleClassLib"))
            {
                return true;
            }

            var t = LibraryReference(caex, "AutomationMLBaseRoleClassLib", "RoleClassLib", out var cancel);
            if (t != null)
            {
                alias = t.Alias;
            }
            return !cancel;
        }

        /// <summary>
        /// Same contract as AddRoleClassWithAlias, but CAEX 3.0 documents succeed at once with a
        /// null alias.
        /// </summary>
        static bool AddAttributeTypeWithAlias(CAEXBasicObject caex, out string alias)
        {
            alias = null;
            if (caex.CAEXDocument.Schema == Engine.CAEX.CAEXDocument.CAEXSchema.CAEX3_0)
            {
                return true;
            }

            if (ContainsLibrary(caex, "AutomationMLBaseAttributeTypeLib"))
            {
                return true;
            }

            var t = LibraryReference(caex, "AutomationMLBaseAttributeTypeLib", "AttributeTypeLib", out var cancel);
            if(t!= null)
            {
                alias = t.Alias;
            }
            return !cancel;
        }

        /// <summary>
        /// Same contract as AddRoleClassWithAlias, for the interface class library.
        /// </summary>
        static bool AddInterfaceClassWithAlias(CAEXBasicObject caex, out string alias)
        {
            alias = null;
            if (ContainsLibrary(caex, "AutomationMLInterfaceClassLib"))
            {
                return true;
            }

            var t = LibraryReference(caex, "AutomationMLInterfaceClassLib", "InterfaceClassLib", out var cancel);
            if (t != null)
            {
                alias = t.Alias;
            }

            return !cancel;
        }

        /// <summary>
        /// Both supported kinds require a document; any other key returns false.
        /// </summary>
        static bool CanAddAMLSpecial(CAEXBasicObject caex, string name)
        {
            name = name.Replace(AmlCmdIndex, "");
            switch (name)
            {
                case "ExternalInterface" when caex.CAEXDocument() != null:
                    return CanAddInterfaceClass(caex);
                case "InternalElement" when caex.CAEXDocument() != null:
                    return CanAddRoleClass(caex, name);
            }

            return false;
        }

        /// <summary>
        /// The transaction opens before the library lookup and closes even when the lookup is
        /// cancelled, so a cancel leaves an empty transaction. The element is named after the
        /// command key.
        /// </summary>
        internal static void AddAMLObject(CAEXBasicObject caex, string name)
        {
            MainViewModel.BeginTransaction("Add " + name + " to " + caex.Node.Name.LocalName);
            if (AddRoleClassWithAlias(caex, out var alias))
            {
                CAEXWrapper newElement = null;

                switch (name)
                {
                    case "Port" when caex.CAEXDocument() != null:
                        newElement = AMLPort.Create(caex.CAEXDocument(), name, alias);
                        break;
                    case "Group" when caex.CAEXDocument() != null:
                        newElement = AMLGroup.Create(caex.CAEXDocument(), name, alias);
                        break;
                }

                caex.Insert(newElement);
            }
            MainViewModel.EndTransaction();
        }

        /// <summary>
        /// An ExternalInterface is created only when the interface library lookup is not cancelled.
        /// An InternalElement is always created, and gets its base role reference only when the
        /// role lookup is not cancelled.
        /// </summary>
        internal static void AddAMLSpecial(CAEXWrapper caex, string name)
        {
            CAEXWrapper newElement = null;
            MainViewModel.BeginTransaction("Add " + name + " to " + caex.Node.Name.LocalName);

            name = name.Replace(AmlCmdIndex, "");
            switch (name)
            {
                case "ExternalInterface" when caex.CAEXDocument() != null && AddInterfaceClassWithAlias(caex as CAEXBasicObject, out var alias):
                    newElement = CAEXElementFactory.Create(caex.CAEXDocument(), "ExternalInterface");
                    AutomationMLInterfaceClassLib.MakeAutomationMLBaseInterface((ExternalInterfaceType)newElement, alias);
                    break;
                case "InternalElement" when caex.CAEXDocument() != null:
                    newElement = CAEXElementFactory.Create(caex.CAEXDocument(), "InternalElement");
                    if (AddRoleClassWithAlias(caex as CAEXBasicObject, out var externalAlias))
                    {
                        // With alias "Lib1" the reference becomes
                        // "Lib1@AutomationMLBaseRoleClassLib/AutomationMLBaseRole"; with no alias
                        // the plain path is used.
                        string alias = string.IsNullOrEmpty(externalAlias) ? 
                            "AutomationMLBaseRoleClassLib/AutomationMLBaseRole" : 
                            externalAlias + "@AutomationMLBaseRoleClassLib/AutomationMLBaseRole"; 
                        ((InternalElementType)newElement).AddRoleClassReference(alias);
                    }
                    break;
            }

            if (newElement != null)
            {
                ((CAEXBasicObject)caex).Insert(newElement);
            }
            MainViewModel.EndTransaction();
        }

        /// <summary>
        /// Only system unit classes receive facets. The dialog runs before the transaction, so
        /// cancelling it leaves the document and the undo history untouched.
        /// </summary>
        static void AddAMLFacet(CAEXBasicObject caex, string name)
        {
            if (caex is not SystemUnitClassType sucltCaexClass)
                return;

            var vm = new FacetEditorViewModel(sucltCaexClass);
            var editFacet = new EditFacet(vm)
            {
                Owner = MainViewModel.Instance.View
            };
            editFacet.ShowDialog();
            if (vm.Result != DialogResult.OK)
                return;

            if (caex.CAEXDocument() != null)
            {
                MainViewModel.BeginTransaction("Add " + name + " to " + caex.Node.Name.LocalName);
                if (AddRoleClassWithAlias(caex, out var alias))
                {
                    var element = AMLFacet.Create(caex.CAEXDocument(), vm.Name, alias);
                    caex.Insert(element);
                    // Selected attributes and interfaces are linked to the facet by name only.
                    foreach (CAEXObjectSelectionViewModel attribute in vm.Attributes.CAEXObjectCollection
                                 .Where(a => a.IsSelected))
                    {
                        element.FacetAttribute.Append(attribute.Name);
                    }

                    foreach (CAEXObjectSelectionViewModel attribute in vm.Interfaces.CAEXObjectCollection.Where(a => a.IsSelected))
                    {
                        element.FacetExternalInterface.Append(attribute.Name);
                    }
                }
                MainViewModel.EndTransaction();
            }
        }

        /// <summary>
        /// The transaction is opened only after the library lookup succeeds, so a cancelled lookup
        /// records nothing.
        /// </summary>
        static void AddAMLFrame(CAEXWrapper caex, string name)
        {
            if (caex.CAEXDocument() != null)
            {
                if (AddAttributeTypeWithAlias(caex as CAEXBasicObject, out var alias))
                {
                    MainViewModel.BeginTransaction("Add " + name + " to " + caex.Node.Name.LocalName);
                    (caex as CAEXBasicObject)?.Insert(FrameAttributeType.Create(caex.CAEXDocument(), alias));
                    MainViewModel.EndTransaction();
                }
            }
        }

        /// <summary>
        /// The dialog supplies the name, item count, data type, item name and ordering; caex must
        /// implement IObjectWithAttributes or the cast throws.
        /// </summary>
        static void AddAMLListType(CAEXBasicObject caex, string name)
        {
            var vm = new ListAttributeEditorViewModel();
            var window = new EditListAttribute(vm)
            {
                Owner = MainViewModel.Instance.View
            };
            window.ShowDialog();
            if (vm.Result != DialogResult.OK)
                return;

            MainViewModel.BeginTransaction("Add " + name + " to " + caex.Node.Name.LocalName);
            if (AddAttributeTypeWithAlias(caex, out var alias))
            {
                var newAttribute = ListAttribute.CreateListAttribute((IObjectWithAttributes)caex, vm.Name,
                    vm.ListAttribute.ItemCount, vm.AttributeDataType, vm.ListAttribute.ItemName,
                    vm.ListAttribute.IsOrdered, alias);

                // Every item gets the same default value; for ItemCount 3, Attribute[0] to
                // Attribute[2] are set.
                for (int i = 0; i < vm.ListAttribute.ItemCount; i++)
                {
                    newAttribute.Attribute[i].DefaultValue = vm.ListAttribute.DefaultValue;
                }
            }
            MainViewModel.EndTransaction();
        }

    }
}
