/*
 * Parses and validates a Romanian fiscal identifier that may carry an RO prefix. Input is
 * uppercased and stripped of spaces. Normalized keeps any prefix, Numeric holds the digits as an
 * int, and HasVatPrefix records whether RO was present. Validity rests on a weighted check digit
 * computed in IsValid against the control key, which TryParse reaches through IsValidNumeric.
 */
using System.Diagnostics.CodeAnalysis;

namespace Seldalia.Utilities;

public class RoFiscalId
{
    private const string ControlKey = "753217532";

    public string Normalized { get; }
    public int Numeric { get; }
    public bool HasVatPrefix { get; }

    private RoFiscalId(string normalized, int numeric, bool hasVatPrefix)
    {
        Normalized = normalized;
        Numeric = numeric;
        HasVatPrefix = hasVatPrefix;
    }

    public static RoFiscalId Parse(string input)
    {
        if (!TryParse(input, out var result))
        {
            throw new Exception($"Failed to parse FiscalId from {input}");
        }

        return result;
    }

    public static bool TryParse(string input,
        [NotNullWhen(returnValue: true)] out RoFiscalId? result)
    {
        result = null;
        if (input is null)
        {
            return false;
        }

        var hasVatPrefix = false;

        var normalized = input.ToUpper().Replace(" ", "");

        var str = normalized;
        if (str.StartsWith("RO"))
        {
            hasVatPrefix = true;
            str = str.Substring(2);
        }

        // Parsing to int drops leading zeros, which does not change the check, because digits are
        // aligned with the weights from the right.
        if (!int.TryParse(str, out var numeric))
        {
            return false;
        }

        if (!IsValidNumeric(numeric))
        {
            return false;
        }

        result = new RoFiscalId(normalized, numeric, hasVatPrefix);
        return true;
    }

    /// <summary>
    /// Input must not be null, since ToUpper is called on it directly.
    /// </summary>
    public static bool IsValid(string input)
    {
        var n = input.ToUpper().Replace(" ", "");
        if (n.StartsWith("RO")) // remove vat prefix if it exists
        {
            n = n.Substring(2);
        }

        // A check digit and at most as many body digits as the control key has.
        if (n.Length == 0 || n.Length > ControlKey.Length + 1) return false;

        // Reversing puts the check digit first and lines the remaining digits up with the reversed
        // key from the right, so shorter numbers use only the key's trailing weights.
        var reversed = StrUtils.NaiveReverse(n);
        var key = reversed[0] - 48;
        reversed = reversed.Substring(1);

        var total = 0;
        for (var i = 0; i < reversed.Length; i++)
        {
            var digit = reversed[i] - 48;
            var controlDigit = ReverseControlKey[i] - 48;

            total += digit * controlDigit;
        }

        // The result is the total times 10, mod 11, then mod 10: a total of 23 gives 230 mod 11 =
        // 10, which becomes 0, so the check digit must be 0.
        var result = (total * 10 % 11) % 10;
        return result == key;
    }

    public static bool IsValidNumeric(int input)
    {
        return IsValid(input.ToString());
    }
    
    /// <summary>
    /// Initialized from a const, so the value is ready before any static method of the class runs.
    /// </summary>
    private static string ReverseControlKey = StrUtils.NaiveReverse(ControlKey);
}
