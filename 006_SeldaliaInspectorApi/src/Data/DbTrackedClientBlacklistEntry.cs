/*
 * Entity for tracked_client_blacklist rows, each holding a required Key string and an optional
 * Name.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Seldalia.InspectorApi.Data;

[Table("tracked_client_blacklist")]
public class DbTrackedClientBlacklistEntry
{
    public long Id { get; set; }

    public required string Key { get; set; }

    public string? Name { get; set; }

    public DateTime CreatedAt { get; set; }
}
