// Stand-in for the toolkit library (Aml.Toolkit), which no registry here serves: working replacement of its tree search.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Aml.Toolkit.ViewModel
{
    /// <summary>
    /// The search of a tree: the elements below the tree's root whose name contains the search text,
    /// among the tags chosen for the search. With the filter on, the tree shows only the found
    /// elements and the nodes above them; the next and previous result are selected in turn.
    /// </summary>
    public class AmlSearchViewModel : INotifyPropertyChanged
    {
        private readonly List<XElement> _results = new();
        private HashSet<XElement> _shown = new();
        private string _searchText;
        private bool _filterOn;
        private bool _isCaseSensitive;
        private bool _searchAllTags;
        private int _current = -1;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Whether the tree shows only the found elements and the nodes above them.
        /// </summary>
        public bool FilterOn
        {
            get => _filterOn;
            set => Set(ref _filterOn, value);
        }

        public bool IsCaseSensitive
        {
            get => _isCaseSensitive;
            set => Set(ref _isCaseSensitive, value);
        }

        public IReadOnlyList<XElement> Results => _results;

        /// <summary>
        /// Whether every tag of <see cref="SearchTags"/> is searched, not only the selected ones.
        /// </summary>
        public bool SearchAllTags
        {
            get => _searchAllTags;
            set => Set(ref _searchAllTags, value);
        }

        /// <summary>
        /// The tags that can be searched, each with whether it is selected.
        /// </summary>
        public ObservableCollection<AmlSearchTag> SearchTags { get; } = new();

        public string SearchText
        {
            get => _searchText;
            set => Set(ref _searchText, value);
        }

        internal AMLTreeViewModel Tree { get; set; }

        public static void CreateAttributeTypeLibTagnameCollection(AmlSearchViewModel search, bool isSelected) =>
            Fill(search, AMLTreeViewTemplate.AttributeTypeLibTree, isSelected);

        public static void CreateInstanceHierarchyTagnameCollection(AmlSearchViewModel search, bool isSelected) =>
            Fill(search, AMLTreeViewTemplate.CompleteInstanceHierarchyTree, isSelected);

        public static void CreateInterfaceClassLibTagnameCollection(AmlSearchViewModel search, bool isSelected) =>
            Fill(search, AMLTreeViewTemplate.InterfaceClassLibTree, isSelected);

        public static void CreateRoleClassLibTagnameCollection(AmlSearchViewModel search, bool isSelected) =>
            Fill(search, AMLTreeViewTemplate.ExtendedRoleClassLibTree, isSelected);

        public static void CreateSystemUnitClassLibTagnameCollection(AmlSearchViewModel search, bool isSelected) =>
            Fill(search, AMLTreeViewTemplate.CompleteSystemUnitClassLibTree, isSelected);

        /// <summary>
        /// Selects the next (or the previous) result in the tree, going round at the ends.
        /// </summary>
        public void GotoNextResult(bool forward)
        {
            if (_results.Count == 0 || Tree == null)
            {
                return;
            }

            _current = forward ? (_current + 1) % _results.Count : (_current - 1 + _results.Count) % _results.Count;
            Tree.SelectCaexNode(_results[_current], true, true, true);
        }

        /// <summary>
        /// Searches the tree again and shows or hides its nodes by the result.
        /// </summary>
        public void Search()
        {
            _results.Clear();
            _current = -1;
            var root = Tree?.Root?.CAEXNode;
            if (root != null && !string.IsNullOrEmpty(SearchText))
            {
                var comparison = IsCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                var tags = new HashSet<string>(SearchTags.Where(tag => SearchAllTags || tag.IsSelected).Select(tag => tag.TagName));
                _results.AddRange(root.Descendants().Where(e => tags.Contains(e.Name.LocalName) && (e.Attribute("Name")?.Value.Contains(SearchText, comparison) ?? false)));
            }

            _shown = new HashSet<XElement>(_results.SelectMany(e => e.AncestorsAndSelf()));
            foreach (var node in Tree?.LoadedNodes().Skip(1).ToList() ?? new List<AMLNodeViewModel>())
            {
                node.IsVisible = Passes(node);
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Results)));
        }

        /// <summary>
        /// Whether the tree shows the node: always without the filter; with it, when the node's
        /// element is found or lies above a found one (a group when one of its nodes is shown).
        /// </summary>
        internal bool Passes(AMLNodeViewModel node)
        {
            if (!FilterOn || string.IsNullOrEmpty(SearchText) || node.CAEXNode == null)
            {
                return true;
            }

            return node is AMLNodeGroupViewModel group
                ? Tree.ModelChilds(group, false).Any(_shown.Contains)
                : _shown.Contains(node.CAEXNode);
        }

        private static void Fill(AmlSearchViewModel search, IEnumerable<string> tagNames, bool isSelected)
        {
            search.SearchTags.Clear();
            foreach (var tagName in tagNames.Where(tag => tag != "InternalLink").OrderBy(tag => tag))
            {
                search.SearchTags.Add(new AmlSearchTag(tagName) { IsSelected = isSelected });
            }
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            Search();
        }
    }

    /// <summary>
    /// A tag that a search can look in.
    /// </summary>
    public class AmlSearchTag
    {
        public AmlSearchTag(string tagName)
        {
            TagName = tagName;
        }

        public bool IsSelected { get; set; }

        public string TagName { get; }
    }
}
