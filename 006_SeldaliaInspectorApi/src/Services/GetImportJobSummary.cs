/*
 * Builds a summary of one stored import job: how many files it has, how many messages of each
 * type, how many file errors, its saved stats, and a single main message when exactly one message
 * came in. Messages are reached by joining the job's tracking-group files to messages, matching
 * file hash to document hash. That one join query is reused for each message type. Each count runs
 * as its own database query, one after another on the same context.
 */
using System.Text.Json;
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class GetImportJobSummary
{
    private readonly InspectorDbContext _db;

    public GetImportJobSummary(InspectorDbContext db)
    {
        this._db = db;
    }

    public async Task<Result> Get(long importJobId)
    {
        // FirstAsync throws when no import job has this id, so callers get an exception rather
        // than an empty summary.
        var group = await this._db.ImportJobs.Where(r => r.Id == importJobId).FirstAsync();
        Guard.NotNull(group, nameof(group));

        var fileCount = await this._db.TrackingGroupFiles
            .Where(r => r.ImportJobId == importJobId)
            .CountAsync();

        // This query is not run here. A file hash can match several messages, and one message can
        // match several files with the same hash, so the counts below use distinct message ids.
        var messagesQuery = this._db.TrackingGroupFiles
            .Where(r => r.ImportJobId == importJobId)
            .Join(
                this._db.Messages,
                tgf => tgf.FileHash,
                msg => msg.DocHash,
                (tgf, msg) => msg
            );

        var invoiceIdsQuery = messagesQuery
            .Where(r => r.MessageType == MessageType.Invoice)
            .Select(r => r.Id)
            .Distinct();

        var invoiceCount = await invoiceIdsQuery.CountAsync();

        var replyIdsQuery = messagesQuery
            .Where(r => r.MessageType == MessageType.Reply)
            .Select(r => r.Id)
            .Distinct();

        var replyCount = await replyIdsQuery.CountAsync();

        var noticeIdsQuery = messagesQuery
            .Where(r => r.MessageType == MessageType.Notice)
            .Select(r => r.Id)
            .Distinct();

        var noticeCount = await noticeIdsQuery.CountAsync();

        var errorCount = await this._db.ImportJobFileErrors
            .Where(r => r.ImportJobId == importJobId)
            .CountAsync();

        // Stats stays null when the job has no saved stats JSON. Otherwise that JSON is
        // deserialized into the importer's stats shape.
        var result = new Result()
        {
            FileCount = fileCount,
            InvoiceCount = invoiceCount,
            NoticeCount = noticeCount,
            ReplyCount = replyCount,
            ErrorCount = errorCount,
            Stats = group.StatsJson != null
                ? JsonSerializer.Deserialize<ImporterJobProgress.Stats>(group.StatsJson)
                : null
        };

        // A main message is set only when exactly one message exists across all three types. For
        // example, invoice 1, reply 0, notice 0 gives that invoice's id, while invoice 1 with
        // notice 1, or two notices, gives null. The matching id query runs again with FirstAsync
        // to fetch the single id.
        result.MainMessage = invoiceCount switch
        {
            0 => replyCount switch
            {
                0 => noticeCount switch
                {
                    1 => new()
                    {
                        MessageType = MessageType.Notice,
                        MessageId = await noticeIdsQuery.FirstAsync()
                    },
                    _ => null
                },
                1 => noticeCount switch
                {
                    0 => new()
                    {
                        MessageType = MessageType.Reply,
                        MessageId = await replyIdsQuery.FirstAsync()
                    },
                    _ => null
                },
                _ => null
            },
            1 => replyCount switch
            {
                0 => noticeCount switch
                {
                    0 => new()
                    {
                        MessageType = MessageType.Invoice,
                        MessageId = await invoiceIdsQuery.FirstAsync()
                    },
                    _ => null
                },
                _ => null
            },
            _ => null
        };

        return result;
    }

    public class Result
    {
        public int FileCount { get; set; }
        public int InvoiceCount { get; set; }
        public int NoticeCount { get; set; }
        public int ReplyCount { get; set; }
        public int ErrorCount { get; set; }
        public GenericMessageId? MainMessage { get; set; }
        public ImporterJobProgress.Stats? Stats { get; set; }
    }
}

public class GenericMessageId 
{
    public MessageType MessageType { get; set; }
    public long MessageId { get; set; }
}
