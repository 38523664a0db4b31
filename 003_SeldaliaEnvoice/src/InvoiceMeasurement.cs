/*
 * Turns a unit code into display text using the context's Measurements table. An unknown code
 * comes back with Matched false and no display text.
 */
using Seldalia.Utilities;

namespace Seldalia.Envoice;

public class InvoiceMeasurement {
    public required string Code { get; set; }
    public bool Matched { get; set; }
    public string? Display { get; set; }
    public string? DisplayShort { get; set; }

    public static InvoiceMeasurement FromCode(InvoiceBuilderCtx ctx, string code) {
        if (!ctx.Measurements.TryGetValue(code, out var measurement)) {
            return new InvoiceMeasurement { Code = code, Matched = false };
        }

        // Display takes the first non-blank name in the order shown. DisplayShort tries
        // AbbreviationRo first and then the same list, so with a blank abbreviation the two are
        // equal. A matched entry needs at least one non-blank name, or First throws.
        List<string?> names = [
            measurement.NameOursRo,
            measurement.NameTheirsRo,
            measurement.NameOursEn,
            measurement.NameTheirsEn
        ];
        List<string?> shortNames = [measurement.AbbreviationRo, .. names];

        return new InvoiceMeasurement {
            Code = code,
            Matched = true,
            Display = names.Where(r => !StrUtils.IsNullOrWhitespace(r)).First(),
            DisplayShort = shortNames.Where(r => !StrUtils.IsNullOrWhitespace(r)).First()
        };
    }
}
