// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// The values of the CAEX ChangeMode attribute (state, create, delete, change), and the mark
    /// the editor gives imported content.
    /// </summary>
    public enum ChangeMode
    {
        State,
        Create,
        Delete,
        Change,
        Import,
    }

    /// <summary>
    /// A CAEX element with the header that every CAEX object has: Description, Version, Revision,
    /// Copyright, AdditionalInformation and the ChangeMode attribute.
    /// </summary>
    public abstract partial class CAEXBasicObject : CAEXWrapper
    {
        protected CAEXBasicObject(XElement node) : base(node)
        {
        }

        public string Description
        {
            get => ChildValue("Description");
            set => SetChildValue("Description", value);
        }

        public string Version
        {
            get => ChildValue("Version");
            set => SetChildValue("Version", value);
        }

        public string Copyright
        {
            get => ChildValue("Copyright");
            set => SetChildValue("Copyright", value);
        }

        public CAEXSequence<RevisionType> Revision => new(this, "Revision");

        /// <summary>
        /// Where the object comes from (CAEX 3.0).
        /// </summary>
        public CAEXSequence<SourceObjectInformationType> SourceObjectInformation => new(this, "SourceObjectInformation");
    }

    /// <summary>
    /// A CAEX object with a Name and an ID.
    /// </summary>
    public abstract partial class CAEXObject : CAEXBasicObject
    {
        protected CAEXObject(XElement node) : base(node)
        {
        }

        /// <summary>
        /// A new, unique ID.
        /// </summary>
        public static string NewGUID => Guid.NewGuid().ToString();

        public string Name
        {
            get => GetXAttributeValue("Name");
            set => SetXAttributeValue("Name", value);
        }

        public string ID
        {
            get => GetXAttributeValue("ID");
            set => SetXAttributeValue("ID", value);
        }

        /// <summary>
        /// Gives the object a new ID; with deep, the objects below it too (and the internal links
        /// below it follow their new IDs).
        /// </summary>
        public void AssignNewGuidAsID(bool deep = true)
        {
            if (deep) AssignNewIDs(Node);
            else ID = NewGUID;
        }

        /// <summary>
        /// Gives every element with an ID below and at the element a new ID, and points the
        /// internal links inside at the new IDs.
        /// </summary>
        internal static void AssignNewIDs(XElement element)
        {
            var map = new Dictionary<string, string>();
            foreach (var id in element.DescendantsAndSelf().Select(e => e.Attribute("ID")).Where(a => a != null))
            {
                var newId = NewGUID;
                map[id.Value] = newId;
                id.Value = newId;
            }
            foreach (var side in element.DescendantsAndSelf().Where(e => e.Name.LocalName == "InternalLink")
                         .SelectMany(l => new[] { l.Attribute("RefPartnerSideA"), l.Attribute("RefPartnerSideB") }).Where(a => a != null))
            {
                var separator = side.Value.IndexOf(':');
                var id = separator < 0 ? side.Value : side.Value.Substring(0, separator);
                if (map.TryGetValue(id, out var newId)) side.Value = newId + side.Value.Substring(id.Length);
            }
        }
    }
}
