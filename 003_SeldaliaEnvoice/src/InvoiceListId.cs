/*
 * Wraps an identifier together with the code list it claims to belong to. Each FromEbo factory
 * cleans the id, returns null when nothing meaningful is left, and looks the scheme up in its own
 * code list. It records whether the scheme was recognised and, on a match, the list's name.
 */
using Seldalia.Utilities;

namespace Seldalia.Envoice;

public abstract class InvoiceListId {
    public required string Id { get; set; }
    public string? ListId { get; set; }
    /// <summary>
    /// True only when ListId was found in the code list. ListId keeps the raw scheme even when the
    /// scheme is unknown, so an unmatched scheme is still reported.
    /// </summary>
    public bool IsListMatch { get; set; }
    public string? ListName { get; set; }
}

public class InvoiceReferenceId : InvoiceListId {
    public static InvoiceReferenceId? FromEbo(EboIdWithScheme idWithScheme) {
        var id = StrUtils.NullIfWhitespacePunctuation(idWithScheme.Id);
        if (id == null) {
            return null;
        }

        // A null scheme skips the lookup, which leaves IsListMatch false and ListName null.
        var category = idWithScheme.Scheme == null ? null : EboReferenceCategory.GetByCode(idWithScheme.Scheme);
        return new InvoiceReferenceId {
            Id = id,
            ListId = idWithScheme.Scheme,
            IsListMatch = category != null,
            ListName = category?.Name
        };
    }
}

public class InvoiceCodeDesignatorId : InvoiceListId {
    public static InvoiceCodeDesignatorId? FromEbo(EboIdWithScheme idWithScheme) {
        var id = StrUtils.NullIfWhitespacePunctuation(idWithScheme.Id);
        if (id == null) {
            return null;
        }

        var designator = idWithScheme.Scheme == null ? null : EboInternationalCodeDesignator.GetByCode(idWithScheme.Scheme);
        return new InvoiceCodeDesignatorId {
            Id = id,
            ListId = idWithScheme.Scheme,
            IsListMatch = designator != null,
            ListName = designator?.Name
        };
    }
}

public class InvoiceCommodityListId : InvoiceListId {
    public EboItemTypeIdCode.Known? KnownType { get; set; }

    public static InvoiceCommodityListId? FromEbo(string? id, string? scheme) {
        var trimmedId = StrUtils.NullIfWhitespacePunctuation(id);
        if (trimmedId == null) {
            return null;
        }

        // KnownType is copied from the matched item type code, so it stays null when the scheme is
        // unknown or missing.
        var itemType = scheme == null ? null : EboItemTypeIdCode.GetByCode(scheme);
        return new InvoiceCommodityListId {
            Id = trimmedId,
            ListId = scheme,
            IsListMatch = itemType != null,
            ListName = itemType?.Name,
            KnownType = itemType?.KnownType
        };
    }
}
