/*
 * Entity for the tracked_client table: one row per tracked client, with a required name, fiscal id
 * and partner key.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Seldalia.InspectorApi.Data;

[Table("tracked_client")]
public class DbTrackedClient
{
    public long Id { get; set; }

    public required string Name { get; set; }

    public required string FiscalId { get; set; }

    public required string PartnerKey { get; set; }

    public DateTime CreatedAt { get; set; }
}
