/*
 * Finds the messages that stored a given value at a given schema path by joining messages to their
 * path values and filtering on exact path and value matches.
 */
using Seldalia.InspectorApi.Data;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class ListSchemaMessagesByValuePath(InspectorDbContext db)
{
    public async Task<List<ValuePathMessage>> List(string path, string value)
    {
        // Without Distinct, a message with two matching path-value rows appears twice in the
        // result.
        return await db.Messages
            .Join(db.SchemaPathValues, msg => msg.Id, spv => spv.MessageId,
                (msg, spv) => new { msg, spv })
            .Where(h => h.spv.Path == path && h.spv.Value == value)
            .Select(h => new ValuePathMessage
            {
                MessageId = h.msg.Id,
                MessageType = h.msg.MessageType,
                UploadId = h.msg.UploadId
            })
            .ToListAsync();
    }
}

/// <summary>
/// Holds the message fields returned for each path-value match.
/// </summary>
public class ValuePathMessage
{
    public string UploadId { get; set; } = null!;

    public long MessageId { get; set; }

    public MessageType MessageType { get; set; }
}
