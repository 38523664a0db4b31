/*
 * Copies a parsed line product into the invoice model. It cleans the ids and turns the origin
 * country, standard id and classifications into their list-aware forms. Extra properties and
 * classifications are filtered for blanks and de-duplicated, keeping the first of each repeat.
 */
using Seldalia.Utilities;

namespace Seldalia.Envoice;

public class InvoiceProduct {
    public string? SellerId { get; set; }
    public string? BuyerId { get; set; }
    public InvoiceCodeDesignatorId? StandardId { get; set; }
    public InvoiceCountry? OriginCountry { get; set; }
    public required string Name { get; set; }
    public string? Description { get; set; }

    public List<InvoiceCommodityListId> Classifications { get; set; } = new List<InvoiceCommodityListId>();
    public List<InvoiceLineProperty> ExtraProperties { get; set; } = new List<InvoiceLineProperty>();

    public static InvoiceProduct FromEbo(InvoiceBuilderCtx ctx, EboLineProduct product) {
        // Optional parts are converted only when present. StandardId can still end up null when
        // its id is blank.
        return new InvoiceProduct {
            SellerId = StrUtils.NullIfWhitespacePunctuation(product.SellerId),
            BuyerId = StrUtils.NullIfWhitespacePunctuation(product.BuyerId),
            OriginCountry = product.OriginCountryCode == null ? null : InvoiceCountry.FromCode(ctx, product.OriginCountryCode),
            StandardId = product.StandardId == null ? null : InvoiceCodeDesignatorId.FromEbo(product.StandardId),
            Classifications = GetLineClassifications(product),
            ExtraProperties = GetLineProperties(product),
            Name = product.Name,
            Description = product.Description
        };
    }

    /// <summary>
    /// The blank checks ignore whitespace and punctuation, but the duplicate key and the copied
    /// values use the raw strings, so 'A' and 'A ' count as different.
    /// </summary>
    private static List<InvoiceLineProperty> GetLineProperties(EboLineProduct product) {
        return product.ExtraProperties
            .Where(r => StrUtils.NullIfWhitespacePunctuation(r.Name) != null && StrUtils.NullIfWhitespacePunctuation(r.Value) != null)
            .DistinctBy(x => x.Name + "::" + x.Value)
            .Select(r => new InvoiceLineProperty { Name = r.Name, Value = r.Value })
            .ToList();
    }

    private static List<InvoiceCommodityListId> GetLineClassifications(EboLineProduct product) {
        // Duplicates are judged on code plus list id, so the same code under two schemes is kept
        // twice. WhereNotNull then drops any null result from FromEbo.
        var classifications = product.CommodityClassifications
            .Where(r => StrUtils.NullIfWhitespacePunctuation(r.Code) != null)
            .DistinctBy(x => x.Code + "::" + x.ListId)
            .Select(r => InvoiceCommodityListId.FromEbo(r.Code, r.ListId));
        return MakeList.WhereNotNull(classifications).ToList();
    }
}
