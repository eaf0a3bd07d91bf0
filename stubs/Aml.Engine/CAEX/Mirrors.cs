// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.Services;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// A mirror object stands for its master: it names the master's ID where a base class path
    /// would be (RefBaseSystemUnitPath, RefBaseClassPath or RefAttributeType).
    /// </summary>
    public interface IMirror : ICAEXWrapper
    {
        bool IsMirror { get; }

        /// <summary>
        /// Whether other objects mirror this one.
        /// </summary>
        bool IsMaster { get; }

        CAEXObject Master { get; }

        /// <summary>
        /// A new, detached mirror of the object: its name, a new ID and the object's ID as reference.
        /// </summary>
        CAEXObject CreateMirror();
    }

    internal static class Mirrors
    {
        public static string MasterID(string reference) => LookupService.IsID(reference) ? reference : null;

        public static CAEXObject Master(CAEXObject mirror, string reference)
            => MasterID(reference) is { } id && mirror.CAEXDocument is { } document ? document.FindByID(id, true) : null;

        public static T Create<T>(T master, string referenceAttribute) where T : CAEXObject
        {
            var mirror = new XElement(master.Node.Name, new XAttribute("Name", master.Name ?? string.Empty), new XAttribute("ID", CAEXObject.NewGUID), new XAttribute(referenceAttribute, master.ID ?? string.Empty));
            if (master.CAEXDocument is { } document) mirror.AddAnnotation(document);
            return (T)mirror.CreateCAEXWrapper();
        }
    }

    public partial class InternalElementType : IMirror
    {
        public bool IsMirror => Mirrors.MasterID(RefBaseSystemUnitPath) != null;

        public bool IsMaster => ServiceLocator.QueryService.InternalElementMirrors(this).Any();

        public string MasterID => Mirrors.MasterID(RefBaseSystemUnitPath);

        public InternalElementType Master => Mirrors.Master(this, RefBaseSystemUnitPath) as InternalElementType;

        CAEXObject IMirror.Master => Master;

        public CAEXObject CreateMirror() => Mirrors.Create(this, "RefBaseSystemUnitPath");
    }

    public partial class ExternalInterfaceType : IMirror
    {
        public bool IsMirror => Mirrors.MasterID(RefBaseClassPath) != null;

        public bool IsMaster => ServiceLocator.QueryService.ExternalInterfaceMirrors(this).Any();

        public ExternalInterfaceType Master => Mirrors.Master(this, RefBaseClassPath) as ExternalInterfaceType;

        CAEXObject IMirror.Master => Master;

        public CAEXObject CreateMirror() => Mirrors.Create(this, "RefBaseClassPath");
    }

    public partial class AttributeType : IMirror
    {
        public bool IsMirror => Mirrors.MasterID(RefAttributeType) != null;

        public bool IsMaster => ServiceLocator.QueryService.AttributeMirrors(this).Any();

        public AttributeType Master => Mirrors.Master(this, RefAttributeType) as AttributeType;

        CAEXObject IMirror.Master => Master;

        public CAEXObject CreateMirror() => Mirrors.Create(this, "RefAttributeType");
    }

    /// <summary>
    /// The class libraries and classes that hold classes of one kind.
    /// </summary>
    public interface ISystemUnitClassContainer : ICAEXWrapper
    {
        NamedElementSequence<SystemUnitFamilyType> SystemUnitClass { get; }
    }

    public interface IRoleClassContainer : ICAEXWrapper
    {
        NamedElementSequence<RoleFamilyType> RoleClass { get; }
    }

    public interface IInterfaceClassContainer : ICAEXWrapper
    {
        NamedElementSequence<InterfaceFamilyType> InterfaceClass { get; }
    }

    public interface IAttributeTypeContainer : ICAEXWrapper
    {
        NamedElementSequence<AttributeFamilyType> AttributeType { get; }
    }

    public partial class SystemUnitClassLibType : ISystemUnitClassContainer { }
    public partial class SystemUnitFamilyType : ISystemUnitClassContainer { }
    public partial class RoleClassLibType : IRoleClassContainer { }
    public partial class RoleFamilyType : IRoleClassContainer { }
    public partial class InterfaceClassLibType : IInterfaceClassContainer { }
    public partial class InterfaceFamilyType : IInterfaceClassContainer { }
    public partial class AttributeTypeLibType : IAttributeTypeContainer { }
    public partial class AttributeFamilyType : IAttributeTypeContainer { }
}
