/*
 * Configures the seed history entity with a composite index over SeedKey followed by AppliedAtUtc.
 */
using Seldalia.Utilities.Database;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Seldalia.Utilities.Database;
public class DbSeedHistoryEntrySpec : IEntitySpec<DbSeedHistoryEntry>
{
    public void Build(EntityTypeBuilder<DbSeedHistoryEntry> entity)
        => entity.HasIndex(p => new { p.SeedKey, p.AppliedAtUtc });
}
