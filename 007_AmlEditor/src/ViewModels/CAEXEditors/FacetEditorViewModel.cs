/*
 * Backs a dialog that creates or edits a facet of a system unit class. It offers the class's
 * attributes and external interfaces as selectable lists, holds a facet name, and checks that name
 * through IDataErrorInfo. The edit constructor first runs the create constructor, which builds the
 * lists. It then selects the entries whose names match the existing facet's attributes and
 * interfaces, and copies the facet's name. The name check compares against the class's other
 * facets and leaves out the facet being edited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.EditorViewModels;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Services;
using Aml.Engine.Services.Interfaces;

#nullable enable

namespace Aml.Editor.ViewModels.CAEXEditors
{
    public class FacetEditorViewModel : DialogViewModel, IDataErrorInfo
    {
        private string _name;

        public FacetEditorViewModel(SystemUnitClassType suc, AMLFacet facet):this(suc)
        {
            foreach (AttributeType attribute in facet.FacetAttribute)
            { 
                // First throws when no entry has a matching name, so each facet attribute must
                // appear in the lists built by the chained constructor. Matching is by name only.
                Attributes.CAEXObjectCollection.First(a => a.Name == attribute.Name).IsSelected = true;
            } 
            foreach (ExternalInterfaceType extInterface in facet.FacetExternalInterface)
            { 
                Interfaces.CAEXObjectCollection.First(a => a.Name == extInterface.Name).IsSelected = true;
            } 

            Name = facet.Name;
            // Facet stays null when only the create constructor runs. The name check uses this to
            // decide whether an existing facet must be left out of the comparison.
            Facet = facet;
        }

        public FacetEditorViewModel(SystemUnitClassType suc)
        {
            SystemUnitClass = suc;
            Title = "Facet of " + suc.Name;

            // Default name, e.g. a class named Pump gives "PumpFacet".
            _name = suc.Name + "Facet";
            HasCancelButton = true;
            HasOkButton = true;
            HasCloseButton = false;

            // A family type gets its lists from the inherited-interface and inherited-attribute
            // queries. Any other class uses only its own ExternalInterface and Attribute
            // collections.
            if (suc is SystemUnitFamilyType fam)
            {
                Interfaces = new CAEXCollectionSelectionViewModel<CAEXObjectSelectionViewModel>(
                    fam.GetInheritedInterfaces(true).Select(ei => new CAEXObjectSelectionViewModel(ei)).ToList());

                Attributes = new CAEXCollectionSelectionViewModel<CAEXObjectSelectionViewModel>(
                    fam.GetInheritedAttributes(true).Select(ei => new CAEXObjectSelectionViewModel(ei)).ToList());
            }
            else
            {
                Interfaces = new CAEXCollectionSelectionViewModel<CAEXObjectSelectionViewModel>(
                    SystemUnitClass.ExternalInterface.Select(ei => new CAEXObjectSelectionViewModel(ei)).ToList());

                Attributes = new CAEXCollectionSelectionViewModel<CAEXObjectSelectionViewModel>(
                    SystemUnitClass.Attribute.Select(ei => new CAEXObjectSelectionViewModel(ei)).ToList());
            }
        }

        public string Error => "";

        public CAEXCollectionSelectionViewModel<CAEXObjectSelectionViewModel> Attributes { get; }
        public CAEXCollectionSelectionViewModel<CAEXObjectSelectionViewModel> Interfaces { get; }

        public string Name
        {
            get => _name;
            set => Set(ref _name, value);
        }

        public AMLFacet? Facet { get; }
        public SystemUnitClassType SystemUnitClass { get; }

        /// <summary>
        /// Only the Name column is checked. Any other column returns an empty string, which means
        /// no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (nameof(Name) == columnName)
                {
                    if (string.IsNullOrEmpty(Name))
                    {
                        return "Names shoud not be empty";
                    }

                    var otherNames = Facet == null
                        ? new AMLSystemUnitClass(SystemUnitClass).AMLFacets.Select(f => f.Name)
                        : new AMLSystemUnitClass(SystemUnitClass).AMLFacets.Where(f => f != Facet)
                            .Select(f => f.Name);

                    // The set is seeded with the current name, so HashSet.Add returns false for
                    // the first other facet that shares it, or for any duplicate among the other
                    // facets. All stops at that first false. For example, other names A and B with
                    // current name A fail at A.
                    var uniqueNames = new HashSet<string>();
                    uniqueNames.Add(Name);
                    if (!otherNames.All(uniqueNames.Add))
                    {
                        return "All names of facets in a collection should be unique";
                    }
                }

                return "";
            }
        }
    }
}
