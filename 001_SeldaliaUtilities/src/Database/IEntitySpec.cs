using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Seldalia.Utilities.Database;

/// <summary>
/// Allows the consumer to configure the entity
/// </summary>
public interface IEntitySpec<T> where T : class
{
    /// <summary>
    /// Receives the builder for T, where indexes, keys and other mapping are declared.
    /// </summary>
    void Build(EntityTypeBuilder<T> entity);
}
