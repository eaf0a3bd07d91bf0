/*
 * Builds the option list for a dialog that instantiates role references of a system unit class:
 * one RoleReferenceOption per supported role class, with the first preset as the role requirement
 * and the rest as supported role classes. Each option keeps a back reference to the dialog, so it
 * can remove itself from RoleReferences and, under the CAEX 3.0 schema, clear the role-requirement
 * flag on its siblings. ShowInstanciateRolereferenceDialog decides up front whether the dialog is
 * worth showing, using static helpers that gather supported role classes from the class and its
 * base classes.
 */
using Aml.Engine.CAEX;
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Xml.Extensions;

namespace Aml.Editor.ViewModels.CAEXEditors;

public class InstanciateRolereferenceDialogViewModel : OptionsDialogViewModel
{
		
    public InstanciateRolereferenceDialogViewModel(SystemUnitClassType suc)
    {
        RoleReferences = new ObservableCollection<RoleReferenceOption>();

        // A family gets its roles through GetInheritedSupportedRoles; any other class uses only
        // its own SupportedRoleClass entries.
        var supportedRoles = suc is SystemUnitFamilyType family
            ? family.GetInheritedSupportedRoles()
            : suc.SupportedRoleClass;
        foreach (var srt in supportedRoles)
            RoleReferences.Add(new RoleReferenceOption
            {
                Owner = this,
                SupportedRoleClass = srt,

                UseRoleRequirement = false,
                UseSupportedRoleClass = true
            });

        // With no supported roles the list stays empty and no default is chosen.
        if (!RoleReferences.Any()) return;

        // set first as default
        RoleReferences.First().UseRoleRequirement = true;
        // When the flag is set just above, no sibling is marked yet, so nothing is cleared;
        // UseSupportedRoleClass is turned off separately because the UseRoleRequirement setter
        // never touches it on its own option.
        RoleReferences.First().UseSupportedRoleClass = false;
    }

    public ObservableCollection<RoleReferenceOption> RoleReferences { get; set; }
    public override bool HasOptions => true;

    internal static IEnumerable<XElement> ExistingElementsFromBaseClassAndSelf<T>(IClassWithBaseClassReference<T> caexClass, string tagName, IEqualityComparer<XElement> elementsAreEqual = null) where T : CAEXObject
    {
        // Elements whose ChangeMode attribute is "delete" are dropped; elements without that
        // attribute are kept.
        return caexClass.AllElementsFromBaseClassAndSelf<T>(tagName, elementsAreEqual).Where(e => e.Attribute("ChangeMode")?.Value != "delete");
    }

    internal static IEnumerable<SupportedRoleClassType> GetSupportedRoleClassWithInheritence(SystemUnitFamilyType suc)
    {
        // Entries from the class and its bases count as equal when their RefRoleClassPath
        // attribute values match.
        var query = ExistingElementsFromBaseClassAndSelf(suc, "SupportedRoleClass", new AttributeValueComparer("RefRoleClassPath"));

        // MakeDistinctPath reduces the query on RefRoleClassPath before each remaining element is
        // wrapped as a SupportedRoleClassType.
        return suc.CAEXDocument.MakeDistinctPath<RoleFamilyType>(query, "RefRoleClassPath").Select(r => new SupportedRoleClassType(r));
    }

    public static bool ShowInstanciateRolereferenceDialog(SystemUnitFamilyType suc)
    {
        // The dialog is offered only for CAEX 3.0 documents with at least two distinct supported
        // role classes; with one there is nothing to choose.
        return suc.CAEXDocument.Schema == CAEXDocument.CAEXSchema.CAEX3_0
            && GetSupportedRoleClassWithInheritence(suc).Count() > 1;
    }

    public class RoleReferenceOption : ViewModelBase
    {

        #region Fields

        RelayCommand<object> _deleteFromReferenceCommand;
        bool _useRoleRequirement;
        bool _useSupportedRoleClass;
        #endregion
        #region Properties

        public SupportedRoleClassType SupportedRoleClass { get; set; }

        public string RoleClassName => SupportedRoleClass.RefRoleClassPath;

        public bool UseSupportedRoleClass
        {
            get { return _useSupportedRoleClass; }
            set { base.Set(ref _useSupportedRoleClass, value, "UseSupportedRoleClass"); }
        }

        public ICommand DeleteFromReferenceCommand
        {
            // The command is created on first access and reused afterwards; it can always execute.
            get => _deleteFromReferenceCommand ?? (_deleteFromReferenceCommand = new RelayCommand<object>(DeleteFromReferenceCommandExecute, DeleteFromReferenceCommandCanExecute));
        }

        public bool UseRoleRequirement
        {
            get { return _useRoleRequirement; }
            set
            {
                if (_useRoleRequirement == value) return;
                // Under CAEX 3.0 only one option may hold the role requirement, so switching this
                // one on first switches every marked sibling back to supported role class. Setting
                // a sibling to false re-enters this setter with false, which skips this branch, so
                // the clearing does not recurse.
                if (value && OnlyOne && Owner.RoleReferences.Any(r => r.UseRoleRequirement))
                {
                    Owner.RoleReferences.ToList().ForEach(r=>
                    {
                        if (!r.UseRoleRequirement) return;
                        r.UseRoleRequirement = false;
                        r.UseSupportedRoleClass = true;
                    });
                }
                _useRoleRequirement = value;
                RaisePropertyChanged("UseRoleRequirement");
            }
        }

        /// <summary>
        /// True exactly when the option's role class lies in a CAEX 3.0 document, which is what
        /// enables the single-requirement rule in the setter above.
        /// </summary>
        public bool OnlyOne => SupportedRoleClass.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX3_0;

        internal InstanciateRolereferenceDialogViewModel Owner { get; set; }

        #endregion

        #region Methods

        void DeleteFromReferenceCommandExecute(object parameter)
        {
            // Owner must be set, as the constructor does for every option it creates.
            Owner.RoleReferences.Remove(this);
        }

        bool DeleteFromReferenceCommandCanExecute(object parameter)
        {
            return true;
        }

        #endregion Methods
    }
}
