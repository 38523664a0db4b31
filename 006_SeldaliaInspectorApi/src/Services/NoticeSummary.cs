/*
 * Plain data carrier for one notice in a listing, with an optional party block; the required
 * strings must be set when the object is created, while upload time, error summary and party may
 * stay null.
 */
using Seldalia.InspectorApi.Data;

namespace Seldalia.InspectorApi.Services;
public class NoticeSummary
{
    public long MessageId {
        get;
        set;
    }
    public DateTime? UploadDateTime {
        get;
        set;
    }
    public required string EmbeddedUploadId {
        get;
        set;
    }
    public required string UploaderKey {
        get;
        set;
    }
    public string? ErrorSummary {
        get;
        set;
    }
    public NoticeSummaryParty? Party {
        get;
        set;
    }
}
public class NoticeSummaryParty
{
    public required string PartyKey {
        get;
        set;
    }
    public required string FiscalId {
        get;
        set;
    }
    public required string LegalName {
        get;
        set;
    }
}
