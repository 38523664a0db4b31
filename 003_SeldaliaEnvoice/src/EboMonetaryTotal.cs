/*
 * Reads and writes the eight document-level totals of a UBL monetary total. On read, the payable,
 * line, tax-exclusive and tax-inclusive amounts are required, while the allowance, charge, prepaid
 * and rounding amounts fall back to zero in the document currency. On write, all eight are always
 * emitted, so a defaulted zero becomes an explicit element.
 */
using System.Collections.Generic;
using UblSharp.CommonAggregateComponents;

namespace Seldalia.Envoice;

/// <summary>
/// Represents the total amounts for a document in all relevant currencies.
/// </summary>
public class EboMonetaryTotal
{
    public required EboCurrencyAmount LineTotalAmount { get; init; }
    public required EboCurrencyAmount TaxExclusiveAmount { get; init; }
    public required EboCurrencyAmount TaxInclusiveAmount { get; init; }
    public required EboCurrencyAmount AllowanceTotalAmount { get; init; }
    public required EboCurrencyAmount ChargeTotalAmount { get; init; }
    public required EboCurrencyAmount PrepaidAmount { get; init; }
    public required EboCurrencyAmount PayableRoundingAmount { get; set; }
    public required EboCurrencyAmount PayableAmount { get; init; }

    /// <summary>
    /// docCurrency only supplies the currency code of defaulted zeros, and present amounts keep
    /// their own currency. Example: with no AllowanceTotalAmount and docCurrency EUR,
    /// AllowanceTotalAmount is 0 EUR.
    /// </summary>
    public static EboMonetaryTotal FromUbl(MonetaryTotalType ublTotal, string docCurrency)
        => new()
        {
            PayableAmount = EboCurrencyAmount.FromUbl(ublTotal.PayableAmount),
            LineTotalAmount = EboCurrencyAmount.FromUbl(ublTotal.LineExtensionAmount),
            TaxExclusiveAmount = EboCurrencyAmount.FromUbl(ublTotal.TaxExclusiveAmount),
            TaxInclusiveAmount = EboCurrencyAmount.FromUbl(ublTotal.TaxInclusiveAmount),
            AllowanceTotalAmount = ublTotal.__AllowanceTotalAmount != null
                ? EboCurrencyAmount.FromUbl(ublTotal.AllowanceTotalAmount)
                : new EboCurrencyAmount { CurrencyCode = docCurrency, Value = decimal.Zero },
            ChargeTotalAmount = ublTotal.__ChargeTotalAmount != null
                ? EboCurrencyAmount.FromUbl(ublTotal.ChargeTotalAmount)
                : new EboCurrencyAmount { CurrencyCode = docCurrency, Value = decimal.Zero },
            PrepaidAmount = ublTotal.__PrepaidAmount != null
                ? EboCurrencyAmount.FromUbl(ublTotal.PrepaidAmount)
                : new EboCurrencyAmount { CurrencyCode = docCurrency, Value = decimal.Zero },
            PayableRoundingAmount = ublTotal.__PayableRoundingAmount != null ?
                EboCurrencyAmount.FromUbl(ublTotal.PayableRoundingAmount)
                : new EboCurrencyAmount { CurrencyCode = docCurrency, Value = decimal.Zero }
        };

    /// <summary>
    /// Every amount property is required on the model, so each of the eight amounts is converted
    /// without a null check.
    /// </summary>
    public static (MonetaryTotalType ublTotal, List<TaxTotalType> taxTotals) ToUbl(EboMonetaryTotal eboTotal)
    {
        MonetaryTotalType ublTotal = new()
        {
            PayableAmount = EboCurrencyAmount.ToUbl(eboTotal.PayableAmount),
            LineExtensionAmount = EboCurrencyAmount.ToUbl(eboTotal.LineTotalAmount),
            TaxExclusiveAmount = EboCurrencyAmount.ToUbl(eboTotal.TaxExclusiveAmount),
            TaxInclusiveAmount = EboCurrencyAmount.ToUbl(eboTotal.TaxInclusiveAmount),
            AllowanceTotalAmount = EboCurrencyAmount.ToUbl(eboTotal.AllowanceTotalAmount),
            ChargeTotalAmount = EboCurrencyAmount.ToUbl(eboTotal.ChargeTotalAmount),
            PrepaidAmount = EboCurrencyAmount.ToUbl(eboTotal.PrepaidAmount),
            PayableRoundingAmount = EboCurrencyAmount.ToUbl(eboTotal.PayableRoundingAmount)
        };
        // The second item of the tuple is always an empty list, because tax totals are not derived
        // from the monetary total here.
        return (ublTotal, []);
    }
}
