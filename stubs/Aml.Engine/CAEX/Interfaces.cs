// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.CAEX
{
    /// <summary>
    /// A CAEX object that holds attributes.
    /// </summary>
    public interface IObjectWithAttributes : ICAEXWrapper
    {
        NamedElementSequence<AttributeType> Attribute { get; }
    }

    /// <summary>
    /// A CAEX object that holds external interfaces.
    /// </summary>
    public interface IObjectWithExternalInterface : ICAEXWrapper
    {
        NamedElementSequence<ExternalInterfaceType> ExternalInterface { get; }
    }

    /// <summary>
    /// A CAEX class (role, interface and system unit classes) that holds external interfaces.
    /// </summary>
    public interface IClassWithExternalInterface : IObjectWithExternalInterface
    {
    }

    /// <summary>
    /// A CAEX object that holds internal elements.
    /// </summary>
    public interface IInternalElementContainer : ICAEXWrapper
    {
        NamedElementSequence<InternalElementType> InternalElement { get; }
    }

    /// <summary>
    /// A CAEX class (role, interface, system unit and attribute classes) that names its base
    /// class by a path. Instances (internal elements, external interfaces and attributes) name
    /// their class too, but are no classes.
    /// </summary>
    public interface IClassWithBaseClassReference : IObjectWithAttributes
    {
        string Name { get; set; }

        string ID { get; set; }

        string Version { get; set; }

        string Description { get; set; }

        /// <summary>
        /// The path of the base class (for attribute types, RefAttributeType).
        /// </summary>
        string RefBaseClassPath { get; set; }

        /// <summary>
        /// The name of the base class: the last part of its path.
        /// </summary>
        string ReferencedClassName { get; }
    }

    /// <summary>
    /// A CAEX class whose base class is of type T.
    /// </summary>
    public interface IClassWithBaseClassReference<T> : IClassWithBaseClassReference where T : CAEXObject
    {
        T BaseClass { get; set; }
    }
}
