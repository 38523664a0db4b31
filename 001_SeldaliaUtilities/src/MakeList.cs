/*
 * List helpers: build a List from arguments, add an item and get the same item back for inline
 * use, and drop null elements.
 */
namespace Seldalia.Utilities;

public static class MakeList
{
    public static List<T> From<T>(params T[] items) => new List<T>(items);

    public static T AddGet<T>(this IList<T> list, T item)
    {
        list.Add(item);
        return item;
    }

    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> list) => list.Where(r => r != null);
}
