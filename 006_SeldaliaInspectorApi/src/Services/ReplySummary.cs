/*
 * Carries one reply row as ListReplies fills it; invoice id, document id, seller and buyer stay
 * null when no stored invoice has the reply's target upload id, while target upload id and reply
 * body must be set at creation.
 */
using Seldalia.InspectorApi.Data;

namespace Seldalia.InspectorApi.Services;
public class ReplySummary
{
    public long MessageId {
        get;
        set;
    }
    public long? InvoiceId {
        get;
        set;
    }
    public DateTime? UploadDateTime {
        get;
        set;
    }
    public string? InvoiceDocumentId {
        get;
        set;
    }
    public required string TargetUploadId {
        get;
        set;
    }
    public required string ReplyBody {
        get;
        set;
    }
    public ReplySummaryParty? Seller {
        get;
        set;
    }
    public ReplySummaryParty? Buyer {
        get;
        set;
    }
}
public class ReplySummaryParty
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
