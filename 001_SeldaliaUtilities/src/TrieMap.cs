using System.Diagnostics.CodeAnalysis;

namespace Seldalia.Utilities;

/// <summary>
/// Maps each value to the node at the end of its key path; any node along a path, not just leaves,
/// can hold a value.
/// </summary>
public class TrieMap<TKey, TValue>
{
    /// <summary>
    /// Like a binary tree but the key factory can return a list of keys of arbitrary length, making it a Trie
    /// </summary>
    private Func<TValue, IEnumerable<TKey>> _keyFactory;
    
    // Private trie node class (recursive trie design)
    private class TrieNode
    {
        public TValue? Item { get; set; } // Value at node (null if not a complete branch)
        public Dictionary<TKey, TrieNode> Children { get; } = new();
        /// <summary>
        /// True for any node without children, whether or not it holds an Item, so this tests for a
        /// leaf rather than for a stored value.
        /// </summary>
        public bool IsEndOfPath => Children.Count == 0;
    }

    private readonly TrieNode _root;

    // Constructor accepting a TValue extractor for keys
    public TrieMap(Func<TValue, IEnumerable<TKey>> keyExtractor)
    {
        _keyFactory = keyExtractor;
        _root = new TrieNode();
    }


    // Insert a Location using its path keys. Only inserts if the path doesn't already exist fully.
    // Throws exception if same path already exists. That is a problem with probably the key extractor, which means multiple values have the same path
    public void Insert(TValue nodeValue)
    {
        var current = _root;
        // Materialised once so the path is walked and, on failure, printed from the same keys; an
        // empty path stores the value on the root.
        var path = _keyFactory(nodeValue).ToList();

        foreach (var key in path)
        {
            // Missing intermediate nodes are created, so a failed duplicate check still leaves the
            // new branch in place.
            if (!current.Children.ContainsKey(key))
            {
                current.Children[key] = new TrieNode();
            }

            current = current.Children[key];
        }

        // Ensure this path isn't a duplicate before inserting
        if (current.Item != null)
        {
            var pathString = string.Join(", ", path);
            throw new Exception($"Failed to insert path, node already exists: [{pathString}]");
        }

        // A path that is a prefix of another is allowed: the shorter path's value sits on an inner
        // node.
        current.Item = nodeValue;
    }


    // Get the children of the node at the exactly <see cref="path"/>
    public List<TKey> GetPathChildren(List<TKey> path)
    {
        var current = _root;

        foreach (var key in path)
        {
            if (!current.Children.TryGetValue(key, out var child))
            {
                return new List<TKey>(); // Path not found
            }

            current = child;
        }

        // Returns only the next key level, not values; an unknown path and a leaf both give an
        // empty list.
        return current.Children.Keys.ToList();
    }


    // Get all locations whose paths start with the specified prefix
    public List<TValue> GetPrefixChildren(List<TKey> prefixPath)
    {
        var current = _root;

        foreach (var key in prefixPath)
        {
            if (!current.Children.TryGetValue(key, out var child))
            {
                return new List<TValue>(); // Prefix not found
            }

            current = child;
        }

        // Only direct children are inspected, so values deeper than one level below the prefix are
        // not returned.
        return current.Children.Values
            .Where(node => node.Item != null)
            .Select(node => node.Item!)
            .ToList();
    }


    // Helper function to find the first complete path (TValue item) in a subtree
    private TValue? FindFirstValue(TrieNode node)
    {
        // If the current node has an item, return it
        if (node.Item != null)
        {
            return node.Item;
        }

        // Otherwise, recursively search in the children
        foreach (var child in node.Children.Values)
        {
            // Depth-first in dictionary enumeration order, so which value counts as "first"
            // depends on insertion order rather than key order.
            var result = FindFirstValue(child);

            if (result != null)
            {
                return result; // Just return the first found Item
            }
        }

        // For a class TValue this is null; for a value type the default value would be returned
        // and could pass the null checks above.
        return default!; // No item found in this subtree
    }

    // Gets the items for the root nodes (Continent) by using the first valid child
    public List<TValue> GetRootItems()
    {
        var rootItems = new List<TValue>();

        // One entry per top-level key whose subtree holds at least one value; subtrees without
        // values are skipped.
        foreach (var rootChild in _root.Children.Values)
        {
            // Find the first complete item under this root child
            var firstItem = FindFirstValue(rootChild);

            if (firstItem != null)
            {
                rootItems.Add(firstItem);
            }
        }

        return rootItems;
    }


    // Finds a location by exact path match
    public TValue? FindByPathExact(List<TKey> path)
    {
        TrieNode current = _root;

        foreach (var key in path)
        {
            if (!current.Children.TryGetValue(key, out var child))
            {
                return default; // Path not found
            }

            current = child;
        }

        // Also returns null when the path exists only as an inner node without its own value.
        return current.Item;
    }


    // Determine whether a given path corresponds to an exact node path (ABA,CDA) -> true, AB -> false
    public bool IsExactPath(List<TKey> path)
    {
        var current = _root;

        foreach (var key in path)
        {
            if (!current.Children.TryGetValue(key, out var child))
            {
                return false; // Path not found
            }

            current = child;
        }

        // An existing path reports false when the node has children, even if it holds a value
        // itself.
        return current.IsEndOfPath;
    }


    // Builds a TrieMap
    public static TrieMap<TKey, TValue> Build(IEnumerable<TValue> values, Func<TValue, IEnumerable<TKey>> keyExtractor)
    {
        TrieMap<TKey, TValue> trieMap = new(keyExtractor);

        foreach (var value in values)
        {
            // Stops at the first duplicate path, so the map is built completely or not at all.
            trieMap.Insert(value);
        }

        return trieMap;
    }
}

public static class TrieMap
{
    /// <summary>
    /// Build a TrieMap. Syntax sugar over <see cref="TrieMap{TKey,TValue}.Build"/>
    /// </summary>
    public static TrieMap<TKey, TValue> Build<TKey, TValue>(IEnumerable<TValue> values,
        Func<TValue, IEnumerable<TKey>> keyExtractor)
    {
        return TrieMap<TKey, TValue>.Build(values, keyExtractor);
    }
}
