/*
 * Maps a currency-tagged amount to and from UBL AmountType. Reading trims the currency code,
 * writing copies code and value unchanged, and FromRon tags a plain decimal with the Romanian
 * currency constant.
 */
using Seldalia.Utilities;
using UblSharp.UnqualifiedDataTypes;

namespace Seldalia.Envoice;

/// <summary>
/// Represents a monetary value bound to a currency.
/// </summary>
public class EboCurrencyAmount
{
    public required string CurrencyCode { get; set; }
    public required decimal Value { get; init; }

    public static EboCurrencyAmount FromUbl(AmountType ublAmount)
    {
        // The currency id is passed to Guard.NotNull before it is trimmed on the next line.
        Guard.NotNull(ublAmount.currencyID, "ublAmount.currencyID");
        return new EboCurrencyAmount
        {
            CurrencyCode = ublAmount.currencyID.Trim(),
            Value = ublAmount.Value
        };
    }

    public static AmountType ToUbl(EboCurrencyAmount eboAmount) =>
        new()
        {
            Value = eboAmount.Value,
            currencyID = eboAmount.CurrencyCode
        };

    public static EboCurrencyAmount FromRon(decimal amount) =>
        new()
        {
            CurrencyCode = EboConstants.Romanian.CurrencyCode,
            Value = amount
        };
}
