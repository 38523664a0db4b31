/*
 * Returns the value stored for a key, or stores and returns the given default when the key is
 * absent.
 */
using System.Collections.Generic;

namespace Seldalia.Utilities;

public static class DictionaryExtensions
{
    public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue defaultValue)
    {
        if (dict.TryGetValue(key, out var value)) return value;

        value = defaultValue;
        dict[key] = value;
        return value;
    }
}
