/*
 * Parses and validates a 13-digit Romanian personal numeric code. TryParse strips spaces, requires
 * 13 numeric characters and passes the IsValid check-digit test. It then decodes the first digit
 * into a century and a gender and the following digits into birth date, county code and sequence
 * number, rejecting impossible dates. Parse wraps TryParse and throws on failure, and the
 * constructor is private, so instances come only from TryParse.
 */
namespace Seldalia.Utilities;

using System.Diagnostics.CodeAnalysis;

public class RoCnp
{
    public string Normalized { get; }

    public DateTime BirthDate { get; }
    public GenderType Gender { get; }
    public int CountyCode { get; }
    public int SequenceNumber { get; }

    private RoCnp(string normalized, DateTime birthDate, GenderType gender, int countyCode, int sequenceNumber)
    {
        Normalized = normalized;
        BirthDate = birthDate;
        Gender = gender;
        CountyCode = countyCode;
        SequenceNumber = sequenceNumber;
    }

    public static RoCnp Parse(string input)
    {
        if (!TryParse(input, out var result))
        {
            throw new Exception($"Failed to parse CNP from {input}");
        }

        return result;
    }

    public static bool TryParse(string input,
        [NotNullWhen(returnValue: true)] out RoCnp? result)
    {
        result = null;
        if (input is null)
        {
            return false;
        }

        // Only spaces are removed; other separators, such as dots, make the length or numeric
        // check fail.
        var str = input.Replace(" ", "");
        if (str.Length != 13 || !long.TryParse(str, out _))
        {
            return false;
        }

        var cnpIsValid = IsValid(str);
        if (!cnpIsValid) return false;

        // With exactly 13 characters, index ^13 is the first digit.
        var keyChar = str[^13];
        var genderCode = int.Parse(keyChar.ToString());
        // A first digit of 0 has no century and is rejected; each digit from 1 to 9 maps to a
        // century in the switch below.
        if (genderCode == 0) return false;
        // Layout after the first digit: year at 1–2, month at 3–4, day at 5–6, county at 7–8,
        // sequence at 9–11 and the check digit at 12.
        var year = int.Parse(str.Substring(1, 2));
        var month = int.Parse(str.Substring(3, 2));
        var day = int.Parse(str.Substring(5, 2));
        var countyCode = int.Parse(str.Substring(7, 2));
        var sequenceNumber = int.Parse(str.Substring(9, 3));

        // Digits 7, 8 and 9 carry no century; the year is taken as 19xx.
        var fullYear = genderCode switch
        {
            1 or 2 => 1900 + year,
            3 or 4 => 1800 + year,
            5 or 6 => 2000 + year,
            7 or 8 => 1900 + year,
            9 => 1900 + year,
            _ => throw new Exception($"Invalid gender code: {genderCode}")
        };
        // The day limit uses the resolved year, so 29 February passes only in leap years; for
        // example, first digit 5 with year 04 resolves to 2004 and accepts it.
        var isDateValid = IsValidDate(fullYear, month, day);
        if (!isDateValid) return false;

        var birthDate = new DateTime(fullYear, month, day);
        // Odd first digits give Male and even ones give Female, so 5 is a man born in the 2000s
        // and 6 a woman.
        var gender = genderCode % 2 == 1 ? GenderType.Male : GenderType.Female;

        result = new RoCnp(str, birthDate, gender, countyCode, sequenceNumber);
        return true;
    }

    public static bool IsValid(string cnp)
    {
        if (string.IsNullOrWhiteSpace(cnp)) return false;
        if (cnp.Length != 13) return false;

        var sum = 0;
        for (var i = 0; i < 12; i++)
        {
            // Subtracting 48, the character code of '0', turns each character into its digit
            // value, and each of the first 12 digits is multiplied by the weight at the same
            // position in the key string.
            sum += (cnp[i] - 48) * ("279146358279"[i] - 48);
        }

        var mod = sum % 11;
        // A remainder of 10 maps to 1; for example, a weighted sum of 54 leaves 54 mod 11 = 10, so
        // the last digit must be 1.
        mod = mod == 10 ? 1 : mod;

        return mod == (cnp[12] - 48);
    }

    private static bool IsValidDate(int year, int month, int day)
    {
        if (month < 1 || month > 12) return false;
        if (day < 1 || day > DateTime.DaysInMonth(year, month)) return false;
        return true;
    }

    private static bool IsValidCountyCode(int code)
    {
        return code is >= 1 and <= 48 or 51 or 52 or 70;
    }

    public enum GenderType
    {
        Male = 1,
        Female = 2
    }
}
