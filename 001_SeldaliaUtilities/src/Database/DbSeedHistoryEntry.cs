/*
 * Entity row in the "__SeedHistory" table that records a seed key, when it was applied in UTC, and
 * an optional hash.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using UUIDNext;

namespace Seldalia.Utilities.Database;

[Table("__SeedHistory")]
public class DbSeedHistoryEntry
{
    public Guid Id { get; set; } = Uuid.NewSequential();

    [MaxLength(200)]
    public required string SeedKey { get; set; }

    public DateTime AppliedAtUtc { get; set; }

    public string? HashValue { get; set; }
}
