/*
 * Converts a single allowance or charge between the UBL AllowanceChargeType and this flat model,
 * trimming text on the way in. FromUbl keeps only the first reason and the first tax category.
 * ToUbl writes them back as one-element arrays, so several reasons collapse to one on a round
 * trip.
 */
using System;
using System.Linq;
using Seldalia.Utilities;
using UblSharp.CommonAggregateComponents;
using UblSharp.UnqualifiedDataTypes;

namespace Seldalia.Envoice;

/// <summary>
/// Represents a discount or a charge on a document, on either line level or document level.
/// </summary>
public class EboAllowanceCharge
{
    public required bool IsCharge { get; init; }
    public string? ReasonCode { get; set; }
    public string? Reason { get; init; }
    public decimal? MultiplierPercentage { get; set; }
    public EboCurrencyAmount Amount { get; init; }
    public EboCurrencyAmount? BaseAmount { get; set; }
    public EboTaxCategory? TaxCategory { get; init; }

    /// <summary>
    /// Optional parts are tested through their double-underscore fields, so an absent multiplier,
    /// base amount or tax category maps to null.
    /// </summary>
    public static EboAllowanceCharge FromUbl(AllowanceChargeType ublAllowanceCharge) =>
        new()
        {
            IsCharge = ublAllowanceCharge.ChargeIndicator.Value,
            ReasonCode = ublAllowanceCharge.AllowanceChargeReasonCode?.Value?.Trim(),
            Reason = ublAllowanceCharge.AllowanceChargeReason?.FirstOrDefault()?.Value?.Trim(),
            MultiplierPercentage = ublAllowanceCharge.__MultiplierFactorNumeric == null ? null : ublAllowanceCharge.MultiplierFactorNumeric.Value,
            Amount = EboCurrencyAmount.FromUbl(ublAllowanceCharge.Amount),
            BaseAmount = ublAllowanceCharge.__BaseAmount == null ? null : EboCurrencyAmount.FromUbl(ublAllowanceCharge.BaseAmount),
            TaxCategory = ublAllowanceCharge.__TaxCategory == null ? null : EboTaxCategory.FromUbl(ublAllowanceCharge.TaxCategory.First())
        };

    /// <summary>
    /// A reason that is null, empty or whitespace is left out. The tax category goes through
    /// EboTaxCategory.ToUbl, which writes only its id, scheme and percent, so exemption details are
    /// not carried over.
    /// </summary>
    public static AllowanceChargeType ToUbl(EboAllowanceCharge eboAllowanceCharge) =>
        new()
        {
            ChargeIndicator = eboAllowanceCharge.IsCharge,
            AllowanceChargeReasonCode = eboAllowanceCharge.ReasonCode,
            AllowanceChargeReason = !string.IsNullOrWhiteSpace(eboAllowanceCharge.Reason)
                ? [eboAllowanceCharge.Reason] : null,
            MultiplierFactorNumeric = eboAllowanceCharge.MultiplierPercentage.HasValue
                ? (NumericType)eboAllowanceCharge.MultiplierPercentage.Value
                : null,
            Amount = EboCurrencyAmount.ToUbl(eboAllowanceCharge.Amount),
            BaseAmount = eboAllowanceCharge.BaseAmount == null ? null : EboCurrencyAmount.ToUbl(eboAllowanceCharge.BaseAmount),
            TaxCategory = eboAllowanceCharge.TaxCategory != null
                ? [EboTaxCategory.ToUbl(eboAllowanceCharge.TaxCategory)]
                : null
        };
}
