// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves.
using System.Collections;
using System.Xml.Linq;
using Aml.Engine.Schema;
using Aml.Engine.Services;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// A live view of the child elements with one tag below a CAEX element.
    /// </summary>
    public partial class CAEXSequence<T> : IEnumerable<T> where T : CAEXWrapper
    {
        public CAEXSequence(CAEXWrapper owner, string tagName)
        {
            CAEXOwner = owner;
            ElementName = owner.XName(tagName);
        }

        public CAEXWrapper CAEXOwner { get; }

        public CAEXWrapper Owner => CAEXOwner;

        public XName ElementName { get; }

        protected IEnumerable<XElement> Elements => CAEXOwner.Node.Elements(ElementName);

        public int Count => Elements.Count();

        public T this[int index] => index >= 0 ? Elements.ElementAtOrDefault(index)?.CreateCAEXWrapper() as T : null;

        public bool Exists => Elements.Any();

        public T First => this[0];

        public T Last => Elements.LastOrDefault()?.CreateCAEXWrapper() as T;

        public int IndexOf(T element) => Elements.ToList().IndexOf(element?.Node);

        /// <summary>
        /// Adds a new, empty element at the end of the sequence.
        /// </summary>
        public virtual T Append()
        {
            var element = new XElement(ElementName);
            AMLSchemaManager.AddChild(CAEXOwner.Node, element);
            return element.CreateCAEXWrapper() as T;
        }

        /// <summary>
        /// Inserts the element into the sequence (at its start with asFirst); an element that
        /// belongs to another parent is moved. Returns the inserted element.
        /// </summary>
        public virtual T Insert(T element, bool asFirst = false)
        {
            return CAEXOwner.InsertNode(element, asFirst)?.CreateCAEXWrapper() as T;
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

        public bool Remove(T element)
        {
            if (element?.Node?.Parent != CAEXOwner.Node) return false;
            element.Remove();
            return true;
        }

        public void RemoveAt(int index) => this[index]?.Remove();

        /// <summary>
        /// Removes every element of the sequence.
        /// </summary>
        public void Remove() => Elements.ToList().ForEach(e => e.Remove());

        public IEnumerator<T> GetEnumerator() => Elements.ToList().Select(e => e.CreateCAEXWrapper() as T).Where(e => e != null).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Whether named sequences give appended and inserted elements names that are unique among
    /// their siblings.
    /// </summary>
    public static class NamedElementSequence
    {
        public static bool UniqueName { get; set; } = true;
    }

    /// <summary>
    /// A sequence of named CAEX objects, found by name, whose new elements get a name and an ID.
    /// </summary>
    public partial class NamedElementSequence<T> : CAEXSequence<T> where T : CAEXObject
    {
        public NamedElementSequence(CAEXWrapper owner, string tagName) : base(owner, tagName)
        {
        }

        public T this[string name] => Elements.FirstOrDefault(e => e.Attribute("Name")?.Value == name)?.CreateCAEXWrapper() as T;

        public bool Contains(string name) => this[name] != null;

        /// <summary>
        /// Adds a new element with the name (made unique among its siblings when
        /// NamedElementSequence.UniqueName is set) and, where the schema gives it one, a new ID.
        /// </summary>
        public T Append(string name)
        {
            var element = base.Append();
            element.Name = NamedElementSequence.UniqueName ? UniqueNameService.UniqueName(this, name, element) : name;
            if (CAEXWrapperFactory.HasID(element)) element.ID = CAEXObject.NewGUID;
            return element;
        }

        public override T Append() => Append(ElementName.LocalName);

        public override T Insert(T element, bool asFirst = false)
        {
            var inserted = base.Insert(element, asFirst);
            if (inserted != null && NamedElementSequence.UniqueName) inserted.Name = UniqueNameService.UniqueName(this, inserted.Name, inserted);
            return inserted;
        }
    }
}
