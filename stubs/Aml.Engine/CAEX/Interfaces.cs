// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves.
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
    /// A CAEX object that holds internal elements.
    /// </summary>
    public interface IInternalElementContainer : ICAEXWrapper
    {
        NamedElementSequence<InternalElementType> InternalElement { get; }
    }

    /// <summary>
    /// A CAEX class that names its base class by a path.
    /// </summary>
    public interface IClassWithBaseClassReference : IObjectWithAttributes
    {
        string Name { get; set; }

        string RefBaseClassPath { get; set; }
    }

    /// <summary>
    /// A CAEX class whose base class is of type T.
    /// </summary>
    public interface IClassWithBaseClassReference<T> : IClassWithBaseClassReference where T : CAEXObject
    {
    }
}
