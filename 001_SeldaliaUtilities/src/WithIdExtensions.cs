/*
 * Async lookups of a single entity by its Guid Id over any IQueryable of IWithId types. One throws
 * when nothing matches, the other returns null.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.Utilities;

public static class WithIdExtensions
{
    /// <summary>
    /// FirstOrDefaultAsync then throw if not found
    /// </summary>
    /// <exception cref="ArgumentNullException"> If not found </exception>
    [SuppressMessage("ReSharper", "InvokeAsExtensionMethod")]
    public static async Task<TSource> ByIdAsync<TSource>(this IQueryable<TSource> source, Guid id,
        CancellationToken cancellationToken = default)
        where TSource : IWithId
    {
        // The static call selects EF Core's async FirstOrDefaultAsync, which needs a query
        // provider that supports async execution.
        var foundEntity = await EntityFrameworkQueryableExtensions.FirstOrDefaultAsync(source, r => r.Id == id, cancellationToken);

        if (foundEntity == null)
        {
            // Callers that handle the not-found case must catch ArgumentNullException, because
            // that is the type thrown here.
            throw new ArgumentNullException($"Could not find entity of type {typeof(TSource).Name} with id={id}");
        }

        return foundEntity;
    }

    
    /// <summary>
    /// FirstOrDefaultAsync
    /// </summary>
    [SuppressMessage("ReSharper", "InvokeAsExtensionMethod")]
    public static async Task<TSource?> ByIdMaybeAsync<TSource>(this IQueryable<TSource> source, Guid id,
        CancellationToken cancellationToken = default)
        where TSource : IWithId
    {
        // Returns null when no row has this Id; if several rows match, the first in the source's
        // order is returned.
        return await EntityFrameworkQueryableExtensions.FirstOrDefaultAsync(source, r => r.Id == id, cancellationToken);
    }
}
