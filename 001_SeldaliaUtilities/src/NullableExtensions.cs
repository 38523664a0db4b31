namespace Seldalia.Utilities;

public static class NullableExtensions
{
    /// <summary>
    /// Applies the map to a value that is set; null stays null.
    /// </summary>
    public static TResult? Map<T, TResult>(this T? value, Func<T, TResult> map)
        where T : struct
        where TResult : struct
    {
        return value.HasValue ? map(value.Value) : null;
    }
}
