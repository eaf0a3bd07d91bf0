// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Collections;
using System.Xml.Linq;
using Aml.Engine.CAEX.Commands;
using Aml.Engine.Schema;
using Aml.Engine.Services;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// A live view of the child elements with one tag below a CAEX element.
    /// </summary>
    public partial class CAEXSequence<T> : IEnumerable<T>, ICAEXSequence where T : CAEXWrapper
    {
        private readonly Func<XElement, T> _wrap;

        private readonly Predicate<XElement> _filter;

        public CAEXSequence(CAEXWrapper owner, string tagName) : this(owner.Node, tagName, null, null)
        {
        }

        /// <summary>
        /// The children with the tag of the owner that the filter accepts, wrapped by wrap.
        /// </summary>
        protected CAEXSequence(XElement owner, string tagName, Func<XElement, T> wrap, Predicate<XElement> filter)
        {
            Owner = owner;
            ElementName = owner.Name.Namespace + tagName;
            _wrap = wrap ?? (e => e.CreateCAEXWrapper() as T);
            _filter = filter ?? (_ => true);
        }

        public CAEXWrapper CAEXOwner => Owner.CreateCAEXWrapper();

        /// <summary>
        /// The element that holds the sequence.
        /// </summary>
        public XElement Owner { get; }

        public XName ElementName { get; }

        protected IEnumerable<XElement> Elements => Owner.Elements(ElementName).Where(e => _filter(e));

        private T Wrap(XElement element) => element == null ? null : _wrap(element);

        public int Count => Elements.Count();

        public T this[int index] => index >= 0 ? Wrap(Elements.ElementAtOrDefault(index)) : null;

        /// <summary>
        /// The first element whose value with the name (an XML attribute, or the child element
        /// that holds it, as Append writes it) is the value; null when none is.
        /// </summary>
        public T this[(string Name, object Value) value]
        {
            get
            {
                var text = XmlTypeCodeExtensions.Encode(value.Value);
                return Wrap(Elements.FirstOrDefault(e => (e.Attribute(value.Name)?.Value ?? e.Element(e.Name.Namespace + value.Name)?.Value) == text));
            }
        }

        public bool Exists => Elements.Any();

        public T First => this[0];

        public T Last => Wrap(Elements.LastOrDefault());

        public int IndexOf(T element) => Elements.ToList().IndexOf(element?.Node);

        int ICAEXSequence.IndexOf(CAEXWrapper element) => Elements.ToList().IndexOf(element?.Node);

        CAEXWrapper ICAEXSequence.First => First;

        CAEXWrapper ICAEXSequence.Last => Last;

        /// <summary>
        /// Moves the element at from to the place of the element at to, as one change.
        /// </summary>
        public void Move(int from, int to)
        {
            var elements = Elements.ToList();
            if (from < 0 || to < 0 || from >= elements.Count || to >= elements.Count || from == to) return;
            var target = elements[to];
            CaexCommand.Move(elements[from], moved =>
            {
                if (to > from) target.AddAfterSelf(moved);
                else target.AddBeforeSelf(moved);
            });
        }

        /// <summary>
        /// Adds a new, empty element at the end of the sequence.
        /// </summary>
        public virtual T Append()
        {
            var element = new XElement(ElementName);
            AMLSchemaManager.AddChild(Owner, element);
            return Wrap(element);
        }

        /// <summary>
        /// Adds a new element with the values: each name is an XML attribute of the element, or
        /// the child element (such as Version) that holds the value.
        /// </summary>
        public T Append(params (string Name, object Value)[] values)
        {
            var element = Append();
            foreach (var (name, value) in values)
            {
                var text = XmlTypeCodeExtensions.Encode(value);
                if (AMLSchemaManager.AnyChildTags(element.TagName).Contains(name))
                {
                    var child = new XElement(element.XName(name), text);
                    AMLSchemaManager.AddChild(element.Node, child);
                }
                else element.Node.SetAttributeValue(name, text);
            }
            return element;
        }

        /// <summary>
        /// Inserts the element into the sequence (at its start with asFirst); an element that
        /// belongs to another parent is moved. Returns the inserted element.
        /// </summary>
        public virtual T Insert(T element, bool asFirst = false)
        {
            return Wrap(CAEXOwner.InsertNode(element, asFirst));
        }

        /// <summary>
        /// Inserts the element (a copy, when it belongs to a parent) before the element at the
        /// index, or at the end past the last one.
        /// </summary>
        public virtual T InsertAt(int index, T element)
        {
            var before = this[index];
            var inserted = Insert(element);
            if (inserted != null && before != null && before.Node != inserted.Node)
            {
                inserted.Node.Remove();
                before.Node.AddBeforeSelf(inserted.Node);
            }
            return inserted;
        }

        /// <summary>
        /// Removes every element of the sequence.
        /// </summary>
        public void Remove() => Elements.ToList().ForEach(e => e.Remove());

        public IEnumerator<T> GetEnumerator() => Elements.ToList().Select(Wrap).Where(e => e != null).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A sequence of CAEX elements, seen without their type.
    /// </summary>
    public interface ICAEXSequence
    {
        CAEXWrapper First { get; }

        CAEXWrapper Last { get; }

        int IndexOf(CAEXWrapper element);

        void Move(int from, int to);
    }

    /// <summary>
    /// The children with one tag of an element that a filter accepts, made by a constructor.
    /// </summary>
    public class CAEXSequenceOfCAEXObjects<T> : NamedElementSequence<T> where T : CAEXObject
    {
        public CAEXSequenceOfCAEXObjects(XElement owner, string tagName, Func<XElement, T> constructor, Predicate<XElement> filter) : base(owner, tagName, constructor, filter)
        {
        }
    }

    /// <summary>
    /// The CAEX objects of type T among XML elements.
    /// </summary>
    public class CAEXEnumerable<T> : IEnumerable<T> where T : CAEXWrapper
    {
        private readonly IEnumerable<XElement> _elements;

        public CAEXEnumerable(IEnumerable<XElement> elements) => _elements = elements;

        public IEnumerator<T> GetEnumerator() => _elements.Select(e => e.CreateCAEXWrapper()).OfType<T>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Whether named sequences give appended and inserted elements names that are unique among
    /// their siblings even while no unique name service makes them unique.
    /// </summary>
    public static class NamedElementSequence
    {
        public static bool UniqueName { get; set; }
    }

    /// <summary>
    /// A sequence of named CAEX objects, found by name, whose new elements get a name and an ID.
    /// </summary>
    public partial class NamedElementSequence<T> : CAEXSequence<T> where T : CAEXObject
    {
        public NamedElementSequence(CAEXWrapper owner, string tagName) : base(owner, tagName)
        {
        }

        protected NamedElementSequence(XElement owner, string tagName, Func<XElement, T> wrap, Predicate<XElement> filter) : base(owner, tagName, wrap, filter)
        {
        }

        public T this[string name] => this.FirstOrDefault(e => e.Name == name);

        /// <summary>
        /// Adds a new element with the name (made unique among its siblings while the unique name
        /// service is active or NamedElementSequence.UniqueName is set) and, where the schema
        /// gives it one, a new ID.
        /// </summary>
        public T Append(string name)
        {
            var element = base.Append();
            element.Name = UniqueNameService.UniqueName(this, name, element);
            if (CAEXWrapperFactory.HasID(element)) element.ID = CAEXObject.NewGUID;
            return element;
        }

        public override T Append() => Append(ElementName.LocalName);

        public override T Insert(T element, bool asFirst = false)
        {
            var inserted = base.Insert(element, asFirst);
            if (inserted != null) inserted.Name = UniqueNameService.UniqueName(this, inserted.Name, inserted);
            return inserted;
        }
    }
}
