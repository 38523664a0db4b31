/*
 * Builds the tax total for the document currency and its Romanian-currency counterpart from one or
 * two UBL tax totals, taking subtotals from the document-currency total only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using UblSharp.CommonAggregateComponents;

namespace Seldalia.Envoice;

/// <summary>
/// Represents a currency-based set of subtotal taxes. 
/// See also <see cref="EboTaxCategory"/>.
/// </summary>
/// <remarks>
/// See https://docs.efactura.mfinante.gov.ro/3.0/posts/structura-XML/
/// </remarks>
public class EboTaxBreakdown
{
    public required EboCurrencyAmount TaxTotal { get; init; }
    public required EboCurrencyAmount LocalCurrencyTaxTotal { get; init; }
    public List<EboTaxSubtotal> Subtotals { get; set; } = new();

    public static EboTaxBreakdown FromUbl(List<TaxTotalType> taxTotals, string docCurrency)
    {
        // First throws when no total has the document currency, and this happens before the count
        // checks below run.
        var taxTotalDocumentCurrency = taxTotals.Where(r => r.TaxAmount.currencyID == docCurrency).First();
        var taxTotalLocalCurrency = taxTotalDocumentCurrency;
        if (taxTotalLocalCurrency.TaxAmount.currencyID != EboConstants.Romanian.CurrencyCode && taxTotals.Count == 1)
            throw new Exception("Missing RON tax total");
        if (taxTotals.Count > 2)
            throw new Exception($"Expecting max. 2 TaxTotals, found {taxTotals.Count}");
        // With two totals, the local one is the first total in RON. For an EUR invoice with EUR
        // and RON totals, TaxTotal is EUR and LocalCurrencyTaxTotal is RON. If the document is
        // itself in RON, a warning is logged and the RON total found first is used.
        if (taxTotals.Count == 2)
        {
            if (taxTotalLocalCurrency.TaxAmount.currencyID == EboConstants.Romanian.CurrencyCode)
                Log.Warning("Found 2 TaxTotals, but first is already in RON");
            taxTotalLocalCurrency = taxTotals.Where(r => r.TaxAmount.currencyID == EboConstants.Romanian.CurrencyCode).First();
        }

        return new EboTaxBreakdown
        {
            TaxTotal = EboCurrencyAmount.FromUbl(taxTotalDocumentCurrency.TaxAmount),
            LocalCurrencyTaxTotal = EboCurrencyAmount.FromUbl(taxTotalLocalCurrency.TaxAmount),
            Subtotals = taxTotalDocumentCurrency.TaxSubtotal.Select(r => EboTaxSubtotal.FromUbl(r)).ToList()
        };
    }
}
