/*
 * Keeps a searchable catalogue of CAEX classes of one repository kind, grouped by lower-cased
 * class name, with an ID-to-name table and a character trie of the names. Classes enter from a
 * CAEX object tree through AddClasses or RecreateClasses, which walk the object and its
 * descendants of the matching family type. They also enter from a JSON list through LoadFromStream
 * or LoadFromString. SearchSimilar first tries the exact lower-cased name, then runs the
 * configured algorithm, which fills _matches with names bucketed by cost, and finally expands
 * those names into items. The items can be written back as an indented JSON list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Catalogue;
using Aml.Engine.Services.Interfaces;
using Microsoft.PhoneticMatching;
using Microsoft.PhoneticMatching.Matchers.FuzzyMatcher.Normalized;

namespace Aml.Engine.Services.LibraryService;

public class ClassRepository : IClassRepository
{
    /// <summary>
    /// Trie of the lower-cased names; the Levenshtein and prefix searches walk it through Next and
    /// read Word at nodes that end a name.
    /// </summary>
    private readonly CaexTrie _caexTree;
    /// <summary>
    /// Keyed by lower-cased class name; one set holds items of the same name from different
    /// libraries, versions or paths.
    /// </summary>
    private readonly Dictionary<string, HashSet<ClassRepositoryItem>> _items;
    /// <summary>
    /// Maps a class ID to its key in _items, so an ID lookup only has to scan one name's set.
    /// </summary>
    private readonly Dictionary<string, string> _idTable;
    /// <summary>
    /// Cost buckets for the current search: key is the cost, value the matched names; SearchSimilar
    /// clears it on each call and reads keys upward from 0.
    /// </summary>
    private readonly Dictionary<int, List<string>> _matches;

    /// <summary>
    /// Overwritten by every SearchSimilar call; SearchImpl reads it during recursion both to accept
    /// a word and to prune branches.
    /// </summary>
    private int _maxCost = 3;
    private int _minCost;
    /// <summary>
    /// Built lazily from a snapshot of the name keys on the first phonetic search and kept until
    /// Reset clears it.
    /// </summary>
    private EnPhoneticFuzzyMatcher<string> _fuzzyMatcher;
    private readonly JsonSerializerOptions _jsonSerializerOptions;
    private readonly object tableLock;

    public ClassRepository(ClassRepositoryEnum repositoryType)
    {
        _caexTree = new CaexTrie();
        _items = new Dictionary<string, HashSet<ClassRepositoryItem>>();
        _idTable = new Dictionary<string, string>();
        _matches = new Dictionary<int, List<string>>();
        RepositoryType = repositoryType;
        _jsonSerializerOptions = new JsonSerializerOptions
        {
            WriteIndented = true
        };
        
        tableLock = new object();
    }

    public string FileName => RepositoryType.ClassRepositoryFileName();

    public ClassRepositoryEnum RepositoryType { get; }
    
    /// <summary>
    /// Deserializes a JSON list and adds each entry through AddClassItem; a JSON null gives an
    /// empty repository.
    /// </summary>
    public static ClassRepository LoadFromStream(Stream stream, ClassRepositoryEnum repositoryType)
    {
        var repository = new ClassRepository(repositoryType);
        var items =
            JsonSerializer.Deserialize<List<ClassRepositoryItem>>(stream);
        if (items != null)
        {
            foreach (var item in items)
                repository.AddClassItem(item);
        }

        return repository;
    }

    /// <summary>
    /// Same as LoadFromStream, but reads the JSON from text.
    /// </summary>
    public static ClassRepository LoadFromString(string jsonString, ClassRepositoryEnum repositoryType)
    {
        var repository = new ClassRepository(repositoryType);
        var items =
            JsonSerializer.Deserialize<List<ClassRepositoryItem>>(jsonString);
        if (items != null)
        {
            foreach (var item in items)
                repository.AddClassItem(item);
        }

        return repository;
    }

    public StringComparisonAlgorithmEnum StringComparisonAlgorithm { get; set; } =
        StringComparisonAlgorithmEnum.Levensthein;

    public IEnumerable<ClassRepositoryItem> Items => _items.Values.SelectMany(v => v); 
    
    /// <summary>
    /// Returns false when the object belongs to another repository kind; otherwise it returns true
    /// only if the object or one of its descendants has the family type.
    /// </summary>
    public bool AddClasses(CAEXObject caexObject)
    {
        var isSupported = caexObject.ClassRepository() == RepositoryType;
        if (isSupported)
        {
            isSupported = RepositoryType switch
            {
                ClassRepositoryEnum.System => AddClasses<SystemUnitFamilyType>(caexObject),
                ClassRepositoryEnum.Role => AddClasses<RoleFamilyType>(caexObject),
                ClassRepositoryEnum.Interface => AddClasses<InterfaceFamilyType>(caexObject),
                ClassRepositoryEnum.Attribute => AddClasses<AttributeFamilyType>(caexObject),
                _ => false
            };    
        }

        return isSupported;
    }

    /// <summary>
    /// Works like AddClasses, but a class without an ID takes the ID of a same-named class with the
    /// same library name and version in the given repository, so IDs carry over into the rebuilt
    /// catalogue.
    /// </summary>
    public bool RecreateClasses(CAEXObject caexObject, ClassRepository repository)
    {
        var isSupported = caexObject.ClassRepository() == RepositoryType;
        if (isSupported)
        {
            isSupported = RepositoryType switch
            {
                ClassRepositoryEnum.System => AddClasses<SystemUnitFamilyType>(caexObject, repository),
                ClassRepositoryEnum.Role => AddClasses<RoleFamilyType>(caexObject, repository),
                ClassRepositoryEnum.Interface => AddClasses<InterfaceFamilyType>(caexObject, repository),
                ClassRepositoryEnum.Attribute => AddClasses<AttributeFamilyType>(caexObject, repository),
                _ => false
            };    
        }

        return isSupported;
    }
    
    public Stream SaveToStream()
    {
        var list = _items.Values.SelectMany(l => l).ToList();
        // The returned MemoryStream holds UTF-8 JSON and is positioned at its start; the caller
        // disposes it.
        return new MemoryStream(JsonSerializer.SerializeToUtf8Bytes(list, _jsonSerializerOptions));
    }

    public string SaveToString()
    {
        return JsonSerializer.Serialize(_items.Values.SelectMany(l => l).ToList(), _jsonSerializerOptions);
    }

    public List<ClassRepositoryItem> SearchSimilar(string className, int maxCost)
    {
        var name = className.ToLower();
        // An exact name hit returns all items of that name at once, whatever maxCost or algorithm
        // is set.
        if (_items.TryGetValue(name, out var items))
            return items.ToList();

        var result = new List<ClassRepositoryItem>();
        // Kept in a field because SearchImpl reads it while recursing instead of taking it as a
        // parameter.
        _maxCost = maxCost;
        _matches.Clear();
        if (StringComparisonAlgorithm == StringComparisonAlgorithmEnum.Levensthein)
        {
            for (var i = 0; i <= _maxCost; i++)
                _matches[i] = new List<string>();
            LevenstheinSearch(name);
        }
        else if (StringComparisonAlgorithm == StringComparisonAlgorithmEnum.PhoneticFuzzy)
        {
            PhoneticSearch(name);
        }
        else if (StringComparisonAlgorithm == StringComparisonAlgorithmEnum.StringMatching)
        {
            // Prefix search returns nothing for names shorter than maxCost, e.g. "ab" with maxCost
            // 3.
            if (name.Length < maxCost)
                return result;

            _matches[0] = new List<string>();
            StringSearch(name);
        }
        
        // Buckets are read from cost 0 upward, so nearer names come first; a cost with no bucket
        // is skipped.
        for (var i = 0; i <= _maxCost; i++)
        {
            if (_matches.TryGetValue(i, out var matches))
            {
                foreach (var match in matches)
                    result.AddRange(_items[match]);
            }
        }

        return result;
    }

    private void PhoneticSearch(string word)
    {
        for (var i = 0; i < 10; i++)
            _matches[i] = new List<string>();

        if (_fuzzyMatcher == null)
        {
            _fuzzyMatcher = new EnPhoneticFuzzyMatcher<string>(_items.Keys.ToList());
        }

        // Radius grows with the cost but is capped: maxCost 1 gives 0.15, while maxCost 2 gives
        // 0.3, which becomes 0.2.
        var radius = Math.Min(0.2, (_maxCost * 1.5) / 10);
        var results = _fuzzyMatcher.FindNearestWithin(word, radius, 10).OrderBy(r => r.Distance).ToList();
        // After sorting by distance, the i-th nearest name goes into bucket i, so the bucket
        // records rank rather than distance; SearchSimilar reads buckets only up to _maxCost.
        for (var i = 0; i < results.Count; i++)
        {
            _matches[i].Add(results[i].Element);
        }
    }

    private void AddClass(CAEXObject caexClass, string classID)
    {
        // Gives the base class path; when RefBaseClassPath equals only the parent's name, it is
        // replaced by the parent's full CAEX path.
        string BasePath()
        {
            if (caexClass is IClassWithBaseClassReference clazz)
            {
                var refBaseClassPath = clazz.RefBaseClassPath;
                if (!string.IsNullOrWhiteSpace(refBaseClassPath) && caexClass.CAEXParent.Name() == refBaseClassPath)
                {
                    refBaseClassPath = ((CAEXObject)caexClass.CAEXParent).CAEXPath();
                }
                return refBaseClassPath;
            }

            return "";
        }

        // Guards _items, _idTable and the trie while a class is added.
        lock (tableLock)
        {
            var name = caexClass.Name.ToLower();
            if (!_items.TryGetValue(name, out var items))
            {
                items = new HashSet<ClassRepositoryItem>();
                _items[name] = items;
            }
            
            // Empty IDs are not indexed, so such items cannot be found through
            // RepositoryItemsFromID.
            if(!string.IsNullOrEmpty(classID))
                _idTable[classID] = name;
            
            ClassRepositoryItem item =
                new(caexClass.Name, caexClass.CAEXPath(), BasePath(), caexClass.Library().Name, 
                    caexClass.Library().Version, caexClass.AutomationMLEdition(), classID);
            // The trie gets the name only when the set does not already hold an equal item.
            if (!items.Contains(item))
            {
                _caexTree.Insert(name);
                items.Add(item);
            }
        }
    }

    private bool AddClasses<T>(CAEXObject caexObject, ClassRepository update = null) where T : CAEXObject
    {
        if (caexObject == null)
            return false;

        // Uses the element's own ID, else an ID reused from the update repository, else a fresh
        // GUID.
        string ClassID(CAEXObject caexElement)
        {
            if (string.IsNullOrEmpty(caexElement.ID) && update != null)
            {
                var library = caexElement.Library();
                if (update._items.TryGetValue(caexElement.Name.ToLower(), out var classCandidates))
                {
                    var existClass = classCandidates.FirstOrDefault(i => i.LibraryVersion == library.Version && i.LibraryName == library.Name);
                    if (existClass != null && !string.IsNullOrEmpty(existClass.ID))
                        return existClass.ID;
                }
            }
            
            return string.IsNullOrEmpty(caexElement.ID) ? CAEXObject.NewGUID : caexElement.ID;
        }
        
        var isSupported = caexObject is T;
        if (isSupported)
        {
            AddClass(caexObject, ClassID(caexObject)); 
        }
        
        // Each descendant of type T is added as well, and any such descendant makes the result
        // true.
        foreach (var @class in caexObject.Descendants<T>())
        {
            AddClass(@class, ClassID(@class));
            isSupported = true;
        }

        return isSupported;
    }

    /// <summary>
    /// Used by the JSON loaders: it indexes the item's ID, inserts the name into the trie and adds
    /// the item to its name's set.
    /// </summary>
    private void AddClassItem(ClassRepositoryItem item)
    {
        var name = item.ClassName.ToLower();
        if (!_items.TryGetValue(name, out var items))
        {
            items = new HashSet<ClassRepositoryItem>();
            _items[name] = items;
        }

        if (!string.IsNullOrEmpty(item.ID))
            _idTable[item.ID] = name;
        
        _caexTree.Insert(name);

        items.Add(item);
    }

    /// <summary>
    /// Resolves the ID to a name, then filters that name's set to items carrying the ID; an unknown
    /// ID yields an empty sequence.
    /// </summary>
    public IEnumerable<ClassRepositoryItem> RepositoryItemsFromID(string id)
    {
        if (_idTable.TryGetValue(id, out var name))
        {
            if (_items.TryGetValue(name, out var items))
            {
                return items.Where(item => item.ID == id);
            }
        }

        return Array.Empty<ClassRepositoryItem>();
    }
    
    private int LevenstheinSearch(string word)
    {
        // The "$" matches the marker the stored trie words carry, which is stripped with Remove(0,
        // 1) when a name is reported.
        word = "$" + word;
        var columns = word.Length;
        _minCost = int.MaxValue;

        // The first row holds the costs 0..n of deleting search characters: "ab" becomes "$ab",
        // giving [0, 1, 2, 3].
        var currentRow = new List<int>(columns + 1);
        for (var i = 0; i <= columns; i++)
            currentRow.Add(i);

        for (var i = 0; i < columns; i++)
        {
            var ch = word[i];
            // A descent starts from each root child whose key matches a character of the word.
            if (_caexTree.Next.TryGetValue(ch, out var tree))
                SearchImpl(tree, ch, currentRow, word);
        }

        return _minCost;
    }

    private int StringSearch(string word)
    {
        // Follows the trie one character at a time along "$" plus the word; at the first missing
        // character it returns that position without adding any match.
        word = "$" + word;
        var columns = word.Length;
        _minCost = int.MaxValue;

        var tree = _caexTree;
        for (var i = 0; i < columns; i++)
        {
            var ch = word[i];
            if (tree.Next.TryGetValue(ch, out var newTree))
                tree = newTree;
            else
            {
                return i;
            }
        }

        // All names below the prefix node go into bucket 0, so a prefix search reports every match
        // at cost 0.
        if (tree != null) 
            AddWord(tree);

        return _minCost;
    }

    private void AddWord(CaexTrie tree)
    {
        // Collects every name below the prefix node, including longer names that share a stored
        // word as a prefix.
        foreach (var pair in tree.Next)
        {
            if (pair.Value != null)
            {
                if (pair.Value.Word != null)
                    _matches[0].Add(pair.Value.Word.Remove(0, 1));
                AddWord(pair.Value);
            }
        }
    }

    /// <summary>
    /// One row of the Levenshtein table per trie node: each cell is the cheapest of insert, delete
    /// or replace against the row of the parent node. Branches are followed only while some cell is
    /// within the requested maximum cost.
    /// </summary>
    private void SearchImpl(CaexTrie tree, char ch, List<int> last_row, string word)
    {
        var columns = last_row.Count;
        // The first cell counts trie characters consumed against an empty word prefix, one more
        // than the parent node's cell.
        var currentRow = new List<int> { last_row[0] + 1 };

        for (var i = 1; i < columns; i++)
        {
            var insertCost = currentRow[i - 1] + 1;
            var deleteCost = last_row[i] + 1;
            var replaceCost = word[i - 1] == ch ? last_row[i - 1] : last_row[i - 1] + 1;
            currentRow.Add(Math.Min(Math.Min(insertCost, deleteCost), replaceCost));
        }

        // The last cell is the distance from the whole search word to the trie path; e.g. "$ab"
        // against path "$ac" ends at 1 and lands in bucket 1.
        var cost = currentRow[columns - 1];
        if (cost <= _maxCost && tree.Word != null)
            _matches[cost].Add(tree.Word.Remove(0, 1));

        if (cost < _minCost)
            _minCost = cost;

        // Pruning uses _maxCost, so branches are skipped only when no cell can stay within the
        // requested cost.
        if (currentRow.Min() <= _maxCost)
        {
            foreach (var pair in tree.Next)
            {
                SearchImpl(pair.Value, pair.Key, currentRow, word);
            }
        }
    }

    /// <summary>
    /// Dropping the matcher makes the next phonetic search rebuild it from the current names.
    /// </summary>
    public void Reset()
    {
        _fuzzyMatcher = null;
    }

    public void RemoveClasses(string libraryName, string version)
    {
        foreach (var items in _items)
        {
            // Each set is copied first because a HashSet cannot be changed while it is being
            // enumerated.
            var localItems = items.Value.ToList();
            foreach (var item in localItems)
            {
                if (item.LibraryName == libraryName && item.LibraryVersion == version)
                    items.Value.Remove(item);
            }
        }
    }
}
