/*
 * Builds a read-only property-grid view of how the selected CAEX object relates to other objects:
 * its mirror master and mirrors, the InternalLinks that reach it, its base-class chain, the
 * classes derived from it and the instances that reference it. The constructor picks which of
 * these lists to build from the runtime type of the wrapped object. Each list is a
 * CAEXReadOnlyElementSequenceEditor given a query method, which it keeps for later refreshes, and
 * the editors for the items that query returns now. The queries run through ServiceLocator
 * services and the MainViewModel document. IsVisible hides every list that is null or empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Aml.Engine.Services;
using Infragistics.Controls.Editors;

namespace Aml.Editor.ViewModels.PropertyEditor;

/// <summary>
/// Categories: Class-Class, Class-Instance, Instance-Instance
/// Details: Mirrors, Links/Triples, Inheritance Relations
/// Mirrors: Relations in MasterMirror Tree
/// Links/Triples: RoleRequirements, InternalLinks, SupportedRoleClasses
/// Inheritance Relations: Derived, Based Classes
/// </summary>
[CategorySortOrder("Instance-Instance", 40)]
[CategorySortOrder("Relations", 50)]
[CategorySortOrder("Class-Class", 60)]
public sealed class CAEXRelationEditor : CAEXPropertyEditor
{
    /// <summary>
    /// Shows the base-class list in the grid as one fixed caption, whatever the value is.
    /// </summary>
    public class ClassTypeConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return "Inheritance tree";
        }
    }

    /// <summary>
    /// Shows a list property as its element count, so a list of three items reads "Count (3)".
    /// </summary>
    public class ListTypeConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // A property that was never built is shown as an empty list rather than failing the
            // cast below.
            if (value == null)
                return "Count (0)";
            return "Count (" + ((System.Collections.IList)value).Count + ")";
        }
    }
    /// <summary>
    /// The master object when the wrapped object is a mirror, otherwise null; it decides whether
    /// Master is shown and validated.
    /// </summary>
    private readonly CAEXObject _master;

    /// <summary>
    /// Lists are built once here, and the query methods they keep are what lets them refresh later.
    /// </summary>
    [RefreshProperties(RefreshProperties.All)]
    public CAEXRelationEditor(ICAEXWrapper caex, HashSet<(XElement element, string propertyName)> expansions) : base(new PropertyEditorUpdater(expansions), caex)
    {
        _master = null;
        // Only IMirror objects have a master, and the mirror list is built only when this object
        // is itself the master; for other types, or for a non-master mirror, Mirrors stays null
        // and is hidden.
        if (caex is IMirror mirrorObject)
        {
            _master = mirrorObject.Master;
            if (mirrorObject.IsMaster)
            {
                // collect mirrors of requested type
                Mirrors = caex switch
                {
                    InternalElementType => new CAEXReadOnlyElementSequenceEditor<CAEXObjectEditor, CAEXObject>(Updater, GetMirrors, GetMirrors().Select(il => new CAEXObjectEditor(Updater, il)), "InternalElement"),
                    ExternalInterfaceType => new CAEXReadOnlyElementSequenceEditor<CAEXObjectEditor, CAEXObject>(Updater, GetMirrors, GetMirrors().Select(il => new CAEXObjectEditor(Updater, il)), "ExternalInterface"),
                    AttributeType => new CAEXReadOnlyElementSequenceEditor<CAEXObjectEditor, CAEXObject>(Updater, GetMirrors, GetMirrors().Select(il => new CAEXObjectEditor(Updater, il)), "Attribute"),
                    _ => null
                };
            }
        }

        // collect internallinks
        switch (caex)
        {
            // InternalElements and ExternalInterfaces get the list of InternalLinks that connect
            // to them, opened by default.
            case InternalElementType:
                InternalLinksToElement = new CAEXReadOnlyElementSequenceEditor<CAEXInternalLinkEditor, InternalLinkType>(Updater, GetRelatedLinks, GetRelatedLinks().Select(il => new CAEXInternalLinkEditor(Updater, il)), "InternalLink") { IsExpanded = true };
                break;
            
            case ExternalInterfaceType:
                InternalLinksToElement = new CAEXReadOnlyElementSequenceEditor<CAEXInternalLinkEditor, InternalLinkType>(Updater, GetRelatedLinks, GetRelatedLinks().Select(il => new CAEXInternalLinkEditor(Updater, il)), "InternalLink") { IsExpanded = true };
                break;
            
            // Classes get three lists: the chain of base classes, the non-class objects that
            // reference them and the classes derived from them, each labelled with the class's tag
            // name.
            case IClassWithBaseClassReference:
                // collect inheritance tree
                InheritanceRelations = new CAEXReadOnlyElementSequenceEditor<CAEXClassReferenceEditor, CAEXObject>(Updater, GetClassHierarchy, GetClassHierarchy().Select(iclass => new CAEXClassReferenceEditor(Updater, iclass)), caex.TagName);
                if (InheritanceRelations.Count > 0)
                    InheritanceRelations.IsExpanded = true;
                // instances references
                Instances = new CAEXReadOnlyElementSequenceEditor<CAEXInstanceEditor, CAEXBasicObject>(Updater, GetRelatedInstances, GetRelatedInstances().Select(iclass => new CAEXInstanceEditor(Updater, iclass)), caex.TagName);
                // derivations and references
                DerivedClasses = new CAEXReadOnlyElementSequenceEditor<CAEXInstanceEditor, CAEXBasicObject>(Updater, GetDerivedClasses, GetDerivedClasses().Select(iclass => new CAEXInstanceEditor(Updater, iclass)), caex.TagName) { IsExpanded = true };
                InheritanceRelations.IsExpanded = true;
                break;
        }

        // Instances exists only in the class branch; the condition limits its refreshes to changes
        // of the element kind that can instantiate this class.
        if (Instances != null)
            Instances.UpdateCondition = InstanceUpdateCondition;
    }

    /// <summary>
    /// Only the Master column has its own check, which validates the name against the master
    /// object; without a master it returns an empty string, and other columns go to the base
    /// editor.
    /// </summary>
    public override string this[string columnName] => columnName switch
    {
        nameof(Master) => _master != null ? ValidateName(_master, Master) : "",
        _ => base[columnName]
    };

    /// <summary>
    /// A relation list that was never built gives null for Count &gt; 0, which counts as false, so
    /// a property is shown only when it holds at least one entry.
    /// </summary>
    internal override bool IsVisible(string propertyName) => propertyName switch
    {
        nameof(Mirrors) => Mirrors?.Count > 0,
        nameof(Master) => _master != null,
        nameof(InternalLinksToElement) => InternalLinksToElement?.Count > 0,
        nameof(InheritanceRelations) => InheritanceRelations?.Count > 0,
        nameof(Instances) => Instances?.Count > 0,
        nameof(DerivedClasses) => DerivedClasses?.Count > 0,
        _ => base.IsVisible(propertyName)
    };

    /// <summary>
    /// Empty because every relation list is already built in the constructor.
    /// </summary>
    protected override void Init()
    {
    }

    [Category("Class-Class"), ReadOnly(true), PropertySortOrder(12), TypeConverter(typeof(ListTypeConverter)), DisplayName("Derived Classes"), Browsable(true), Description("The inheritance tree, showing all derived classes of the selected CAEX object.")]
    public CAEXReadOnlyElementSequenceEditor<CAEXInstanceEditor, CAEXBasicObject> DerivedClasses { get; }

    [Category("Class-Class"), ReadOnly(true), PropertySortOrder(10), TypeConverter(typeof(ClassTypeConverter)), DisplayName("Base classes"), Browsable(true), Description("The inheritance tree, showing all base classes of the selected CAEX object.")]
    public CAEXReadOnlyElementSequenceEditor<CAEXClassReferenceEditor, CAEXObject> InheritanceRelations { get; }

    [Category("Class-Instance"), ReadOnly(true), PropertySortOrder(21), TypeConverter(typeof(ListTypeConverter)), Browsable(true), Description("All identified Instances of the selected CAEX object, which is either a CAEX class or a CAEX Attribute type.")]
    public CAEXReadOnlyElementSequenceEditor<CAEXInstanceEditor, CAEXBasicObject> Instances { get; set; }

    [Category("Instance-Instance"), ReadOnly(true), PropertySortOrder(0), TypeConverter(typeof(ListTypeConverter)), DisplayName("Internal Links"), Browsable(true), Description("All identified InternalLinks, which contains the selected object as an instance.")]
    public CAEXReadOnlyElementSequenceEditor<CAEXInternalLinkEditor, InternalLinkType> InternalLinksToElement { get; }

    [Category("Instance-Instance"), PropertySortOrder(10), ReadOnly(true), Browsable(true), Description("The identified master object of the selected CAEX object. The selected CAEX object is a mirror.")]
    public string Master
    {
        // Null when the object is not a mirror.
        get => _master?.Name;
        set
        {
            // Without a master the edit is dropped; otherwise it renames the master object itself
            // and notifies the grid.
            if (_master == null)
                return;
            _master.Name = value;
            RaisePropertyChanged("Master");
        }
    }

    [Category("Instance-Instance"), ReadOnly(true), PropertySortOrder(11), TypeConverter(typeof(ListTypeConverter)), Browsable(true), Description("All identified mirror objects of the selected CAEX object.")]
    public CAEXReadOnlyElementSequenceEditor<CAEXObjectEditor, CAEXObject> Mirrors { get; set; }

    /// <summary>
    /// Finds the objects whose CAEX path reference names the given class. With no open document, or
    /// when the object is not a class, it returns an empty sequence.
    /// </summary>
    private static IEnumerable<CAEXBasicObject> GetRelatedInstances(CAEXObject classWithInstance)
    {
        if (MainViewModel.Instance.CAEXDocument != null && classWithInstance is IClassWithBaseClassReference)
        {
            string referJoker = classWithInstance.CAEXPath();
            // For a class that lives in an external document, the search key is the file name, '@'
            // and the class path, so a class at "Lib/Pump" in "Ext.aml" is searched as
            // "Ext.aml@Lib/Pump".
            if (MainViewModel.ReferenceResolverService.IsExternal(null, classWithInstance.Node, out var fileName, out _))
                referJoker = $"{fileName}{'@'}{referJoker}";
            // Null wrappers, revisions and other classes are dropped; referencing classes are
            // listed by GetDerivedClasses instead.
            return ServiceLocator.QueryService.ElementsWithCAEXPathReference(MainViewModel.Instance.CAEXDocument.CAEXFile, referJoker).Where(c => c.CaexObject != null && !(c.CaexObject is RevisionType) && !(c.CaexObject is IClassWithBaseClassReference)).Select(c => c.CaexObject);
        }

        return Enumerable.Empty<CAEXObject>();
    }

    /// <summary>
    /// All referenced classes
    /// </summary>
    private IEnumerable<CAEXObject> GetClassHierarchy()
    {
        // Skip(1) leaves out the first entry that GetReferenceHierarchy yields.
        if (CAEXObject is IClassWithBaseClassReference cls )
            return cls.GetReferenceHierarchy(true).OfType<CAEXObject>().Skip(1);

        return Enumerable.Empty<CAEXObject>();
    }

    /// <summary>
    /// All derived classes
    /// </summary>
    private IEnumerable<CAEXBasicObject> GetDerivedClasses()
    {
        // Two sources are chained lazily with Concat, so the queries run each time the result is
        // enumerated.
        IEnumerable<CAEXBasicObject> retval = Array.Empty<CAEXBasicObject>();
        if (CAEXObject is IClassWithBaseClassReference classCAEXObject && classCAEXObject is CAEXObject caex && caex.CAEXDocument != null)
        {
            string referJoker = null;
            // When the class comes from an external document, classes in the main document that
            // reach it through an alias and name it as their ReferencedClassName are added. If the
            // resolver service is absent, the null-conditional and ?? skip this step.
            if (ServiceLocator.ExternalReferenceResolverService?.IsExternal(MainViewModel.Instance.CAEXDocument, caex.Node, out referJoker, out _) ?? false)
            {
                var alias = ServiceLocator.QueryService.ElementsWithAliasReference(MainViewModel.Instance.CAEXDocument.CAEXFile, referJoker, caex.TagName);
                retval = retval.Concat(alias.Where(caexRef => caexRef.CaexObject is IClassWithBaseClassReference cls && cls.ReferencedClassName == caex.Name).Select(c => c.CaexObject));
            }

            // Adds the classes in the class's own document that reference its CAEX path; non-class
            // references go to GetRelatedInstances.
            retval = retval.Concat(ServiceLocator.QueryService.ElementsWithCAEXPathReference(caex.CAEXDocument.CAEXFile, caex.CAEXPath()).Where(c => c.CaexObject is IClassWithBaseClassReference).Select(c => c.CaexObject));
        }

        return retval;
    }

    /// <summary>
    /// All mirrors of this CAEXObject
    /// </summary>
    private IEnumerable<CAEXObject> GetMirrors()
    {
        // Only InternalElements, ExternalInterfaces and Attributes can have mirrors; any other
        // type gives an empty sequence.
        IEnumerable<CAEXObject> mirrors = CAEXObject switch
        {
            InternalElementType ie => ServiceLocator.QueryService.InternalElementMirrors(ie),
            ExternalInterfaceType ei => ServiceLocator.QueryService.ExternalInterfaceMirrors(ei),
            AttributeType at => ServiceLocator.QueryService.AttributeMirrors(at),
            _ => Enumerable.Empty<CAEXObject>()
        };

        return mirrors;
    }

    /// <summary>
    /// Returns an empty list for objects that are not classes, and otherwise runs the deep
    /// class-reference search of the LookupService, read out into a list.
    /// </summary>
    private List<CAEXObject> AllClassReferences()
    {
        if (CAEXObject is not IClassWithBaseClassReference classCAEXObject || classCAEXObject is not CAEXObject caex)
            return new List<CAEXObject>();

        // The query service is cast to LookupService to reach AllClassReferencesDeep, so it must
        // be that type.
        return ((LookupService)ServiceLocator.QueryService).AllClassReferencesDeep(MainViewModel.Instance.CAEXDocument, caex.CAEXPath()).ToList();
    }

    /// <summary>
    /// These instances contains the CAEXObject
    /// </summary>
    private IEnumerable<CAEXBasicObject> GetRelatedInstances()
    {
        // Returns an empty sequence for objects that are not classes.
        if (CAEXObject is not IClassWithBaseClassReference classCAEXObject || classCAEXObject is not CAEXObject caex)
            return Enumerable.Empty<CAEXObject>();

        var retval = GetRelatedInstances(caex);
        // Instances of every class that AllClassReferences returns are appended; duplicates are
        // not removed.
        foreach (var cAEXObject in AllClassReferences())
            retval = retval.Concat(GetRelatedInstances(cAEXObject));

        return retval;
    }

    /// <summary>
    /// All InternalLinks containing this CAEXObject
    /// </summary>
    private IEnumerable<InternalLinkType> GetRelatedLinks()
    {
        // Only InternalElements and ExternalInterfaces can be InternalLink partners; other types
        // give no links.
        IEnumerable<InternalLinkType> links = CAEXObject switch
        {
            InternalElementType ie => ServiceLocator.QueryService.InternalLinksToElement(ie),
            ExternalInterfaceType ei => ServiceLocator.QueryService.InternalLinksToInterface(ei),
            _ => Enumerable.Empty<InternalLinkType>()
        };

        return links;
    }

    /// <summary>
    /// Maps the kind of class to the element name whose changes should refresh Instances; for
    /// example, a RoleFamilyType refreshes on "RoleRequirements" or "SupportedRoleClass", and a
    /// class of any other kind never does.
    /// </summary>
    private bool InstanceUpdateCondition(string name)
    {
        return CAEXObject switch
        {
            SystemUnitFamilyType => name == "InternalElement",
            RoleFamilyType => (name == "RoleRequirements") || (name == "SupportedRoleClass"),
            InterfaceFamilyType => name == "ExternalInterface",
            AttributeFamilyType => name == nameof(AttributeType),
            _ => false
        };
    }
}
