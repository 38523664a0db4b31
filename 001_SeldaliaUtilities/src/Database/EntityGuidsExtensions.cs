using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Seldalia.Utilities.Database;

public static class EntityGuidsExtensions
{
    /// <summary> When EF runs with an empty guid for auto generation then it treats it as if <see cref="Guid.Empty" />
    /// is already assigned, which creates a Collision which fails on integrity unique. This Extension fixes that
    /// by making all primary keys of type <see cref="Guid" /> not generate a value </summary>
    public static void UseNeverGeneratedGuids(this ModelBuilder builder)
    {
        // Must run after all entity types are registered, or later ones keep their default value
        // generation.
        foreach (var property in builder.Model.GetEntityTypes()
                     .SelectMany(r => r.GetKeys())
                     .Where(r => r.IsPrimaryKey()))
        {
            // Only affect single primary keys (i.e. no implicitly composite keys)
            if (property.Properties.Count == 1)
            {
                var singlePrimaryKey = property.Properties.First();

                if (singlePrimaryKey.ClrType == typeof(Guid))
                {
                    // The application must then assign every Guid key itself before saving.
                    singlePrimaryKey.ValueGenerated = ValueGenerated.Never;
                }
            }
        }
    }

    /// <summary>
    /// Reflection results are cached per runtime type; concurrent first calls may compute the same
    /// array twice, which is harmless.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, PropertyInfo[]> GuidPropertiesCache = new();

    /// <summary> Throws if any <see cref="Guid" /> property of the tracked entity holds <see cref="Guid.Empty" /> </summary>
    /// <exception cref="InvalidOperationException"> If an empty Guid is found </exception>
    public static void ValidateNoEmptyGuid(this EntityEntry entry)
    {
        var entityType = entry.Entity.GetType();

        if (!GuidPropertiesCache.TryGetValue(entityType, out var guidProperties))
        {
            guidProperties = entityType
                .GetProperties()
                .Where(p => p.PropertyType == typeof(Guid) || p.PropertyType == typeof(Guid?))
                .ToArray();

            GuidPropertiesCache.TryAdd(entityType, guidProperties);
        }

        foreach (var property in guidProperties)
        {
            var value = property.GetValue(entry.Entity);

            // A Guid? holding null boxes to null and fails this test, so only an assigned empty
            // Guid throws.
            if (value is Guid guidValue && guidValue == Guid.Empty)
            {
                throw new InvalidOperationException(
                    $"Attempted to save an entity of type {entityType.Name} with an empty Guid in property {property.Name}.");
            }
        }
    }
}
