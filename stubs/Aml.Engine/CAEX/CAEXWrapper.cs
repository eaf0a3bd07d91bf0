// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.Schema;
using Aml.Engine.XML;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// A CAEX element seen through its wrapper.
    /// </summary>
    public interface ICAEXWrapper : IXMLWrapper
    {
        string TagName { get; }

        ICAEXWrapper CAEXParent { get; }

        void Remove(bool removeRelations = false);
    }

    /// <summary>
    /// The base of all CAEX wrappers: one XML element, read and written through its attributes and
    /// child elements. Two wrappers are equal when they wrap the same element.
    /// </summary>
    public abstract partial class CAEXWrapper : ICAEXWrapper
    {
        protected CAEXWrapper(XElement node)
        {
            Node = node;
        }

        public XElement Node { get; }

        public string TagName => Node?.Name.LocalName;

        public CAEXDocument CAEXDocument => CAEXDocument.Document(Node);

        public ICAEXWrapper CAEXParent => Node?.Parent?.CreateCAEXWrapper();

        /// <summary>
        /// True when the element is part of a document (it has not been removed).
        /// </summary>
        public bool Exists => Node?.Document != null;

        /// <summary>
        /// Whether the element is marked deleted (ChangeMode "delete") or has been removed from its
        /// document (an inherited copy, which has no parent, is not removed).
        /// </summary>
        public bool IsDeleted => ChangeMode == ChangeMode.Delete
                                 || (Node?.Annotation<InheritedElement>() == null && Node?.Parent == null && Node?.Document == null && CAEX.CAEXDocument.Document(Node) == null);

        /// <summary>
        /// The element that holds this one: its parent, or for an inherited copy the class it was
        /// inherited into.
        /// </summary>
        public XElement Owner => Node?.Annotation<InheritedElement>()?.Owner ?? Node?.Parent;

        /// <summary>
        /// The full name of a child element or attribute in this element's namespace.
        /// </summary>
        public XName XName(string localName) => Node.Name.Namespace + localName;

        public string GetXAttributeValue(string name) => Node?.Attribute(name)?.Value;

        /// <summary>
        /// Sets an XML attribute; a null value removes it.
        /// </summary>
        public void SetXAttributeValue(string name, string value) => SetXAttributeValue((XName)name, value);

        /// <summary>
        /// Sets an XML attribute to the lexical form of the value; null removes it.
        /// </summary>
        public void SetXAttributeValue(string name, object value) => SetXAttributeValue((XName)name, XmlTypeCodeExtensions.Encode(value));

        public void SetXAttributeValue(XName name, string value)
        {
            if (Node.Attribute(name)?.Value == value) return;
            Node.SetAttributeValue(name, value);
        }

        /// <summary>
        /// The text of the first child element with the name, or null.
        /// </summary>
        protected string ChildValue(string tagName) => Node.Element(XName(tagName))?.Value;

        /// <summary>
        /// Sets the text of the first child element with the name, creating it at its schema place;
        /// a null value removes the element.
        /// </summary>
        protected void SetChildValue(string tagName, string value)
        {
            var child = Node.Element(XName(tagName));
            if (value == null)
            {
                child?.Remove();
                return;
            }
            if (child == null)
            {
                child = new XElement(XName(tagName));
                AMLSchemaManager.AddChild(Node, child);
            }
            if (child.Value != value) child.Value = value;
        }

        /// <summary>
        /// The first child element with the name, created when asked for and missing.
        /// </summary>
        protected XElement Child(string tagName, bool create)
        {
            var child = Node.Element(XName(tagName));
            if (child == null && create)
            {
                child = new XElement(XName(tagName));
                AMLSchemaManager.AddChild(Node, child);
            }
            return child;
        }

        /// <summary>
        /// Inserts a CAEX element as a child at its place in the schema's order (before the
        /// siblings with its tag when asFirst is set). A detached element is inserted itself; an
        /// element that belongs to a parent is copied, and the copy gets new IDs. False when the
        /// schema allows no such child here.
        /// </summary>
        public virtual bool Insert(CAEXWrapper element, bool asFirst = false) => InsertNode(element, asFirst) != null;

        /// <summary>
        /// Inserts the element (or its copy) and returns the inserted node, or null.
        /// </summary>
        internal XElement InsertNode(CAEXWrapper element, bool asFirst)
        {
            if (element?.Node == null || !AllowsChild(element.Node.Name.LocalName)) return null;
            AttachPending();
            var node = element.Node;
            if (node.Parent != null)
            {
                node = new XElement(node);
                CAEXObject.AssignNewIDs(node);
            }
            node.RemoveAnnotations<InheritedElement>();
            CAEX.CAEXDocument.AdoptNamespace(node, Node.Name.Namespace);
            AMLSchemaManager.AddChild(Node, node, asFirst);
            return node;
        }

        /// <summary>
        /// A child element that is made only when something is put into it: its wrapper can be
        /// handed out before the element exists, and it joins its parent on the first insert.
        /// </summary>
        protected T LazyChild<T>(string tagName) where T : CAEXWrapper
        {
            var child = Node.Element(XName(tagName));
            if (child != null) return child.CreateCAEXWrapper() as T;
            child = new XElement(XName(tagName));
            child.AddAnnotation(new PendingParent(Node));
            if (CAEXDocument is { } document) child.AddAnnotation(document);
            return child.CreateCAEXWrapper() as T;
        }

        internal sealed record PendingParent(XElement Parent);

        /// <summary>
        /// Joins a lazily made element to its parent.
        /// </summary>
        private void AttachPending()
        {
            if (Node.Parent != null || Node.Annotation<PendingParent>() is not { } pending) return;
            Node.RemoveAnnotations<PendingParent>();
            AMLSchemaManager.AddChild(pending.Parent, Node);
        }

        /// <summary>
        /// The ChangeMode attribute; "state", the schema's default, when it is not set.
        /// </summary>
        public ChangeMode ChangeMode
        {
            get => Enum.TryParse<ChangeMode>(GetXAttributeValue("ChangeMode"), true, out var mode) ? mode : ChangeMode.State;
            set => SetXAttributeValue("ChangeMode", value == ChangeMode.State ? null : value.ToString().ToLowerInvariant());
        }

        /// <summary>
        /// The sequence of the element and its siblings with its tag; null for the root.
        /// </summary>
        public ICAEXSequence CAEXSequenceOfCAEXObject => Node?.Parent?.CreateCAEXWrapper() is { } parent ? new CAEXSequence<CAEXWrapper>(parent, TagName) : null;

        /// <summary>
        /// The XML document of the element, null for a detached or removed one.
        /// </summary>
        public XDocument Document => Node?.Document;

        /// <summary>
        /// Whether the schema of the document lets this element hold a child with the tag.
        /// </summary>
        private bool AllowsChild(string tag)
            => AMLSchemaManager.AnyChildTags(Node.Name.LocalName).Count == 0 || AMLSchemaManager.For(CAEX.CAEXDocument.SchemaOf(Node)).IsParent(Node, tag);

        /// <summary>
        /// Removes the element from its parent. With removeRelations, the internal links that
        /// reference the element or its interfaces go as well.
        /// </summary>
        public virtual void Remove(bool removeRelations = false)
        {
            if (Node?.Parent == null) return;
            if (removeRelations && CAEXDocument is { } document)
            {
                foreach (var link in Services.LookupService.InternalLinksTo(document.XDocument, Node).ToList())
                    link.Node.Remove();
            }
            Node.Remove();
        }

        /// <summary>
        /// A detached copy of the element. With deepCopy, child elements are copied too; with
        /// assignNewIDs, every ID in the copy is replaced by a new one; without copyChangeMode, the
        /// copy carries no ChangeMode attributes.
        /// </summary>
        public virtual CAEXWrapper Copy(bool deepCopy = true, bool assignNewIDs = true, bool copyChangeMode = true)
        {
            var copy = new XElement(Node.Name, Node.Attributes());
            if (deepCopy) copy.Add(Node.Nodes());
            else copy.Add(Node.Nodes().Where(n => n is not XElement || AMLSchemaManager.IsHeader(((XElement)n).Name.LocalName)));
            if (assignNewIDs) CAEXObject.AssignNewIDs(copy);
            if (!copyChangeMode)
            {
                foreach (var element in copy.DescendantsAndSelf()) element.Attribute("ChangeMode")?.Remove();
            }
            var document = CAEXDocument;
            if (document != null) copy.AddAnnotation(document);
            return copy.CreateCAEXWrapper();
        }

        public override bool Equals(object obj) => obj is IXMLWrapper other && other.Node == Node;

        public override int GetHashCode() => Node?.GetHashCode() ?? 0;

        public static bool operator ==(CAEXWrapper a, CAEXWrapper b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(CAEXWrapper a, CAEXWrapper b) => !(a == b);
    }
}
