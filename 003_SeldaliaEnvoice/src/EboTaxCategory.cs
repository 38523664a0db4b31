using System.Linq;
using Seldalia.Utilities;
using UblSharp.CommonAggregateComponents;
using UblSharp.UnqualifiedDataTypes;

namespace Seldalia.Envoice;

/// <summary>
/// Represents the fiscal aspects of a document. There is about one category for each 
/// set of items that contributes to the same tax subtotal. However, the categories are 
/// also built for multiple tax scheme IDs (e.g. VAT, BTW).
/// </summary>
public class EboTaxCategory
{
    public required string TaxCategoryId { get; set; }
    public required decimal Percent { get; init; }
    public required string TaxSchemeId { get; set; }
    public string? ExemptionReasonCode { get; set; }
    public string? ExemptionReason { get; set; }

    /// <summary>
    /// ID, scheme ID and percent are required and throw when absent. A reason that is blank after
    /// trimming becomes null.
    /// </summary>
    public static EboTaxCategory FromUbl(TaxCategoryType ublTaxCategory) =>
        new()
        {
            TaxCategoryId = ublTaxCategory.ID.Value.Trim(),
            TaxSchemeId = ublTaxCategory.TaxScheme.ID.Value.Trim(),
            Percent = ublTaxCategory.Percent.Value,
            ExemptionReason = ublTaxCategory.TaxExemptionReason.FirstOrDefault()?.Value?.Trim()
                .NullIfWhitespace(),
            ExemptionReasonCode = ublTaxCategory.TaxExemptionReasonCode?.Value?.Trim()
        };

    /// <summary>
    /// Exemption reason and code are not written, so a round trip through UBL drops them.
    /// </summary>
    public static TaxCategoryType ToUbl(EboTaxCategory eboTaxCategory) =>
        new()
        {
            ID = eboTaxCategory.TaxCategoryId,
            TaxScheme = new TaxSchemeType { ID = eboTaxCategory.TaxSchemeId },
            Percent = eboTaxCategory.Percent
        };
}
