using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Aml.Engine.PLCopen.Extensions;

namespace Aml.Engine.PLCopen
{
    /// <summary>
    /// The child elements of one tag name below a parent element, each wrapped on enumeration; the
    /// children are read anew on every access, so later changes of the XML are seen.
    /// </summary>
    public class PLCopenSequence<T> : IEnumerable<T> where T : PLCopenWrapper
    {
        private readonly XElement _parent;
        private readonly string _tagName;
        private readonly Func<XElement, T> _constructor;

        public PLCopenSequence(XElement parent, string tagName, Func<XElement, T> constructor)
        {
            _parent = parent;
            _tagName = tagName;
            _constructor = constructor;
        }

        private IEnumerable<XElement> Elements => _parent?.Elements(_parent.XName(_tagName)) ?? Enumerable.Empty<XElement>();

        public bool Exists => Elements.Any();

        /// <summary>
        /// The first element of the sequence, or null when there is none.
        /// </summary>
        public T First => _constructor(Elements.FirstOrDefault());

        public IEnumerator<T> GetEnumerator()
        {
            return Elements.Select(_constructor).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
