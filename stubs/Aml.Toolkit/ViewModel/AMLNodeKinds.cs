// Stand-in for the toolkit library (Aml.Toolkit), which no registry here serves: working replacement of its kinds of tree nodes.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Aml.Engine.Xml.Extensions;

namespace Aml.Toolkit.ViewModel
{
    /// <summary>
    /// A node of an object that refers to a class (instances, interfaces, classes, attributes, role
    /// references). Its internal links are those that connect an interface, or that an element or
    /// class holds; the tree draws them while the node shows them.
    /// </summary>
    public class AMLNodeWithClassReference : AMLNodeViewModel
    {
        private List<InternalLinkType> _links;
        private bool _showLinks;

        public AMLNodeWithClassReference(AMLNodeViewModel parent, XElement caexNode, bool lazyLoadChildren = true)
            : base(parent, caexNode, lazyLoadChildren)
        {
        }

        public bool HasLinks => Links.Count > 0;

        /// <summary>
        /// The internal links of the node that pass the tree's class filter as it is now.
        /// </summary>
        public IReadOnlyList<InternalLinkType> Links =>
            (_links ??= FindLinks().ToList()).Where(link => !IsFilteredOut(link.AInterface) && !IsFilteredOut(link.BInterface)).ToList();

        public bool ShowLinks
        {
            get => _showLinks;
            set => Set(ref _showLinks, value);
        }

        /// <summary>
        /// Shows or hides the node's links. The links are looked up again when asked, the nodes of
        /// the linked interfaces are made visible when asked, and the change is announced when asked.
        /// </summary>
        public void UpdateLinks(bool showLinks, bool findLinks, bool revealPartners, bool notify)
        {
            if (findLinks)
            {
                _links = null;
            }

            ShowLinks = showLinks;
            if (showLinks && revealPartners && Tree is { } tree)
            {
                foreach (var partner in Links.SelectMany(link => new[] { link.AInterface, link.BInterface }).Where(partner => partner?.Node != null))
                {
                    tree.SelectCaexNode(partner.Node, false, false, true);
                }
            }

            if (notify)
            {
                RaisePropertyChanged(nameof(Links));
                RaisePropertyChanged(nameof(HasLinks));
            }
        }

        private IEnumerable<InternalLinkType> FindLinks()
        {
            if (CAEXNode?.Document == null)
            {
                return Enumerable.Empty<InternalLinkType>();
            }

            return CAEXObject switch
            {
                ExternalInterfaceType externalInterface => externalInterface.InternalLinksToInterface(),
                SystemUnitClassType => CAEXNode.Elements(CAEXNode.Name.Namespace + "InternalLink").Select(e => e.CreateCAEXWrapper()).OfType<InternalLinkType>(),
                _ => Enumerable.Empty<InternalLinkType>(),
            };
        }

        /// <summary>
        /// An interface is filtered out when the tree's class filter lists its class as not selected.
        /// </summary>
        private bool IsFilteredOut(ExternalInterfaceType linkedInterface)
        {
            var classPath = linkedInterface?.RefBaseClassPath;
            if (string.IsNullOrEmpty(classPath) || Tree?.FilteredClasses is not { } filter)
            {
                return false;
            }

            var className = classPath.Substring(classPath.LastIndexOf('/') + 1);
            return filter.Any(entry => !entry.Item1 && (entry.Item2 == className || entry.Item2 == classPath));
        }
    }

    /// <summary>
    /// A node of an element that a class inherits from a base class; it can be overridden or
    /// excluded in the class.
    /// </summary>
    public class AMLNodeInheritable : AMLNodeWithClassReference
    {
        public AMLNodeInheritable(AMLNodeViewModel parent, XElement caexNode, bool lazyLoadChildren = true)
            : base(parent, caexNode, lazyLoadChildren)
        {
        }
    }

    /// <summary>
    /// A node that groups children of one kind (the interfaces or the role references of an
    /// element) under a name; it stands for no element of its own and keeps its owner's element.
    /// </summary>
    public class AMLNodeGroupViewModel : AMLNodeViewModel
    {
        public AMLNodeGroupViewModel(AMLNodeViewModel parent, string groupName, IEnumerable<string> groupedTags)
            : base(parent, parent.CAEXNode)
        {
            GroupName = groupName;
            GroupedTags = new HashSet<string>(groupedTags);
        }

        public string GroupName { get; }

        public HashSet<string> GroupedTags { get; }

        public override string Name => GroupName;
    }
}
