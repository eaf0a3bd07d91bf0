using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    /// <summary>
    /// Maps the local tag name of a PLCopen element to the creator of its wrapper class; filled
    /// from the wrapper classes of this assembly, each under the tag name its class name gives.
    /// </summary>
    public class PLCopenTypeDictionary
    {
        private readonly Dictionary<string, Func<XElement, PLCopenWrapper>> _creators;

        private PLCopenTypeDictionary()
        {
            _creators = typeof(PLCopenWrapper).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(PLCopenWrapper)) && !t.IsAbstract)
                .Select(t => (type: t, ctor: t.GetConstructor(new[] { typeof(XElement) })))
                .Where(c => c.ctor != null)
                .ToDictionary(c => PLCopen_CLASSModel_TagNames.TagName(c.type),
                    c => (Func<XElement, PLCopenWrapper>)(e => (PLCopenWrapper)c.ctor.Invoke(new object[] { e })));
        }

        public static PLCopenTypeDictionary Instance { get; } = new PLCopenTypeDictionary();

        public bool TryGetCreator(string localName, out Func<XElement, PLCopenWrapper> creator)
        {
            return _creators.TryGetValue(localName, out creator);
        }
    }
}
