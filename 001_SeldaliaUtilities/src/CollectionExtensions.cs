/*
 * Helpers for sets, sequences of nullable values and string joining, each a thin wrapper over
 * LINQ, string.Join or StringBuilder with no shared state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Seldalia.Utilities;

public static class CollectionExtensions
{
    public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items)
    {
        foreach (var item in items) set.Add(item);
    }

    public static IEnumerable<T> SelectNotNull<T>(this IEnumerable<T?> src) where T : struct
    {
        return src.Where(r => r != null).Select(r => r!.Value);
    }
    
    /// <summary>
    /// Lifting each item to T? makes Max return null on an empty sequence instead of throwing.
    /// </summary>
    public static T? MaxOrNull<T>(this IEnumerable<T> source) where T : struct
    {
        return source.Select(item => (T?)item).Max();
    }
    
    public static T? MinOrNull<T>(this IEnumerable<T> source) where T : struct
    {
        return source.Select(item => (T?)item).Min();
    }

    public static string StrJoin(this IEnumerable<string> src, string separator)
    {
        return string.Join(separator, src);
    }

    /// <summary>
    /// Unlike StrJoin, this puts the separator before every entry, the first one included: [a, b]
    /// with ", " gives ", a, b". No entries give an empty string.
    /// </summary>
    public static string StrJoinPrefix<T>(this IEnumerable<T> entries, string separator)
    {
        var entriesAsList = entries.ToList();
        if (!entriesAsList.Any()) return "";

        var sb = new StringBuilder();
        foreach (var entry in entriesAsList)
        {
            sb.AppendFormat("{0}{1}", separator, entry);
        }

        return sb.ToString();        
    }
}
