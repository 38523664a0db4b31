/*
 * Counts how often each key is tracked so that keys seen more than once can be listed; tracking a,
 * a, b gives the duplicates [a].
 */
using System.Collections.Generic;
using System.Linq;

namespace Seldalia.Utilities;

public class IncidenceTracker<TKey>
{
    public void Track(TKey key)
    {
        if (!_store.ContainsKey(key))
        {
            _store.Add(key, 0);
        }
        
        _store[key]++;
    }

    public List<TKey> GetDuplicates()
    {
        return _store.Where(r => r.Value > 1).Select(r => r.Key).ToList();
    }

    private readonly Dictionary<TKey, int> _store = new Dictionary<TKey, int>();
}
