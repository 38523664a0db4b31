using Seldalia.InspectorApi.Data;
using Dapper;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;
/// <summary>
/// Lists reply summaries, optionally narrowed by import job or client.
/// </summary>
[Service]
public class ListReplies
{
    private readonly InspectorDbContext db;
    public ListReplies(InspectorDbContext db)
    {
        this.db = db;
    }

    public class Response
    {
        /// <summary>
        /// Lets callers tell an empty archive apart from a filter that matched nothing.
        /// </summary>
        public bool IsEmptyArchive {
            get;
            set;
        }
        public List<ReplySummary> Items { get; set; } = new();
    }

    public class Payload
    {
        public long? ImportJobId {
            get;
            set;
        }
        public long? ClientId {
            get;
            set;
        }
    }
}
