using System;
using System.Linq;

namespace Seldalia.Utilities;

/// <summary>
/// This class is old and really meh. Needs to be refactored away. Deprecated.
/// </summary>
public static class Fmt
{
    /// <summary>
    /// The precision argument of these overloads is not passed on; the decimal overload chooses its
    /// own.
    /// </summary>
    public static string NumAbbrev(double number, int precision = 2)
        => NumAbbrev((decimal)number);
    public static string NumAbbrev(float number, int precision = 2)
        => NumAbbrev((decimal)number);
    public static string NumAbbrev(int number, int precision = 2)
        => NumAbbrev((decimal)number);
    public static string NumAbbrev(long number, int precision = 2)
        => NumAbbrev((decimal)number);

    public static string NumAbbrev(decimal number)
    {
        // Digits fall as the value grows against its unit: under 1 unit two, under 10 units one,
        // else none. The absolute value is passed, so negatives get the digits of their positive.
        int getPrecision(decimal curr, int threshold)
        {
            if (curr < threshold) return 2;

            var prop = curr / threshold;

            if (prop < 10m) return 1;

            return 0;
        }

        var abs = Math.Abs(number);

        // Switch points are half a unit, so 600 000 shows as "0,60M" and 600 shows as "0,60K".
        if (abs > 500_000)
        {
            if (abs > 500_000_000)
            {
                // Inside the lambda-free body "precision" is the named argument of Num, not a
                // variable of this method.
                return Num(number / 1_000_000_000, precision: getPrecision(abs, 1000000000)) + "B";
            }
            else
            {
                return Num(number / 1000000, precision: getPrecision(abs, 1000000)) + "M";
            }
        }
        else if (abs > 500)
        {
            return Num(number / 1_000, precision: getPrecision(abs, 1000)) + "K";
        }
        else
        {
            //don't worry about the precision in sub-thousands numbers
            return Num(number, 0);
        }

    }

    /// <summary>
    /// Something simple to insert the ' de ' part in Romanian, a process much more complicated/annoying for people not
    /// from Romania. Wow such localization, much internationalization, many awards
    /// </summary>
    /// <param name="count"></param>
    /// <param name="singular"></param>
    /// <param name="plural"></param>
    /// <returns></returns>
    public static string Counted(int count, string singular, string plural)
    {
        if (count == 1)
        {
            return $"{count} {singular}";
        }

        var deStr = " de ";

        // Romanian puts "de" before the noun from 20 up, unless the last two digits are 01 to 19,
        // e.g. 5 ani, 20 de ani, 100 de ani, 105 ani. A negative count is under 20, so it never
        // gets "de".
        if (count < 20 || count % 100 is > 0 and < 20)
        {
            deStr = " ";
        }

        return $"{count}{deStr}{plural}";
    }


    static System.Globalization.NumberFormatInfo GetNumberFormat(int precision)
    {
        // A new format object per call with dot grouping and comma decimals, e.g. 35734.25 gives
        // "35.734,25".
        return new System.Globalization.NumberFormatInfo { CurrencyGroupSeparator = ".", NumberGroupSeparator = ".",
            CurrencyDecimalSeparator = ",", NumberDecimalSeparator = ",",
            CurrencyDecimalDigits = precision, NumberDecimalDigits = precision
        };
    }

    /// <summary>
    /// e.g. 35.734,25
    /// </summary>
    /// <param name="number"></param>
    /// <returns></returns>
    public static string Num(decimal number, int precision = 2)
        => number.ToString("N", GetNumberFormat(precision));
    public static string Num(float number, int precision = 2)
        => number.ToString("N", GetNumberFormat(precision));
    public static string Num(double number, int precision = 2)
        => number.ToString("N", GetNumberFormat(precision));
    public static string Num(int number, int precision = 2)
        => number.ToString("N", GetNumberFormat(precision));
    public static string Num(long number, int precision = 2)
        => number.ToString("N", GetNumberFormat(precision));

    public static string Date(DateTime dt)
        => dt.ToString("dd.MM.yyyy");

    public static string Date(DateOnly dt)
        => dt.ToString("dd.MM.yyyy");

    public static string DateMaybe(DateOnly? dt, string fallback = "-")
    {
        if (dt == null)
        {
            return fallback;
        }

        return dt.Value.ToString("dd.MM.yyyy");
    }

    public static string DateTime(DateTime dt)
        => dt.ToString("dd.MM.yyyy HH:mm");

    public static int GetUsefulPrecision(decimal dec)
    {
        // We work with decimal because we want trailing zeroes.
        // doulbe's ToString can be too inaccurate and float even more

        var decString = dec.ToString(System.Globalization.CultureInfo.InvariantCulture);

        // The invariant culture always uses '.', so the search for the separator is
        // culture-independent.
        var decimalIndex = decString.IndexOf('.');

        if (decimalIndex == -1)
        {
            return 0;
        }

        // Counts digits up to the last non-zero one, e.g. 1.2500 gives 2 and 3.000 gives 0.
        for (int i = decString.Length - 1; i > decimalIndex; i--)
        {
            var chr = decString[i];

            if (chr != '0')
            {
                return i - decimalIndex;
            }
        }

        return 0;
    }
}
