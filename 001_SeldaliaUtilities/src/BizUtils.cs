using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Seldalia.Utilities
{
    public static partial class BizUtils
    {
        /// <summary>
        /// Returns the Description of the <see cref="DisplayAttribute"/> placed on this value,
        /// or the value's name if there is no such attribute.
        /// </summary>
        /// <example>
        /// public enum Appetite
        /// {
        ///   [Display(Description = "Hungry often")]
        ///   Voracious,
        ///   [Display(Description = "Can do without")]
        ///   Moderate,
        ///   [Display(Description = "Rarely eats out")]
        ///   Anorexic
        /// }
        ///
        /// var str = Appetite.Moderate.DescriptionAttr();
        ///
        /// // returns a string of "Can do without");
        /// </example>
        public static string DescriptionAttr<T>(this T source)
        {
            // source must be a value whose ToString() names a public static field of its type,
            // such as a single defined enum member. Otherwise fi is null and the next dereference
            // throws.
            Guard.NotNull(source);
            FieldInfo? fi = source.GetType().GetField(source.ToString()!);

            // Inherited attributes are ignored, and only the first Display attribute is read.
            DisplayAttribute[]? attributes = (DisplayAttribute[])fi!.GetCustomAttributes(typeof(DisplayAttribute), false);

            if (attributes.Length > 0)
            {
                return attributes[0].Description!;
            }

            return source.ToString()!;
        }

        /// <summary>
        /// CleanAndFitBankString tests these in list order with a plain string EndsWith, so the
        /// first entry that ends the name is the one stripped. EndsWithCompanySuffix and
        /// FriendlyCompanyName compare whole last words instead.
        /// </summary>
        public static readonly List<string> CompanySuffixes = new()
        {
            "SRL",
            "SRL-D",
            "SA",
            "PFA",
            "II", "AFJ", "ASF", "CON", "CRL", "INC", "LOC", "OC1", "OC2", "OC3", "RA", "SCS", "SNC", "SPI", "URL",
            "PERSOANA FIZICA AUTORIZATA"
        };

        /// <summary>
        /// Keys are replaced by their short form before a name is split into words, so the long
        /// form is then dropped as an ordinary suffix.
        /// </summary>
        public static readonly Dictionary<string, string> ExtendedCompanySuffixes = new()
        {
            { "PERSOANA FIZICA AUTORIZATA", "PFA" }
        };

        public static readonly List<string> CompanyPrefixes = new List<string>()
        {
            "SC"
        };

        public static string? NormalizeCompanyName(string? str)
        {
            if (str == null)
            {
                return null;
            }

            // Dots are removed after upper-casing, so "s.r.l." becomes "SRL" and matches the
            // CompanySuffixes entry.
            return str.NormalizeSpaces()
                      .Trim()
                      .ToUpperInvariant()
                      .Replace(".", "");
        }

        /// <summary>
        /// Given an input fiscal identifier (e.g. CUI, FiscalID, CNP, etc...) will return
        /// the "normalized" version of it: Uppercase, trimmed, remove RO or any other country
        /// prefix, etc.
        /// If the provided value is not valid the same value will be returned without normalization
        /// attempts.
        ///
        /// See <see cref="RoFiscalId.TryParse"/>
        /// </summary>
        [return: NotNullIfNotNull("str")]
        public static string? NormalizeFiscalIdentifier(string? str)
        {
            if (str == null)
            {
                return null;
            }

            // When parsing fails the trimmed input comes back as is, so the result type does not
            // tell a normalized identifier from a passed-through one.
            string v = str.NormalizeSpaces().Trim();

            // (we're keeping string as return value so we don't have to specify the numerical parts of the fiscal id num,cnp types)
            if (!RoFiscalId.TryParse(v, out var roFiscalId))
            {
                // Probably not a valid value. Pass through.
                return v;
            }

            // Only the numeric part survives, so inputs that parse to the same number, with or
            // without a country prefix, give the same string.
            return roFiscalId.Numeric.ToString();
        }

        public static bool EndsWithCompanySuffix(string? name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            // "Exemplu s.r.l." gives ["EXEMPLU", "SRL"] and returns true. A single word such as
            // "SRL" returns false, as does any name containing the long PFA form, even though that
            // form is in the list.
            string normalized = name.ToUpper().Replace(".", "").Trim();

            string[] parts = normalized.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length < 2 || normalized.Contains("PERSOANA FIZICA AUTORIZATA"))
            {
                return false;
            }

            string last = parts[^1];

            return CompanySuffixes.Contains(last);
        }

        public static bool IsValidRoIban(string candidate)
        {
            // Only the layout is checked here: "RO", two digits, four letters and 24 characters in
            // total after whitespace is removed.
            string str = candidate.RemoveWhitespace().ToUpperInvariant();

            // The eight-character minimum keeps the two Substring calls below in range.
            if (str.Length < 8)
            {
                return false;
            }

            if (str[..2] != "RO")
            {
                return false;
            }

            if (!str.Substring(2, 2).All(x => char.IsDigit(x)))
            {
                return false;
            }

            if (!str.Substring(4, 4).All(x => char.IsLetter(x)))
            {
                return false;
            }

            return str.Length == 24;
        }

        /// <summary>
        /// Clean up the text a bit and make it fit the allowed description text
        /// for a bank transfer (e.g. max 100 chars, etc.)
        /// </summary>
        public static string? CleanAndFitBankString(string? original, int maxLength, BankTextType textType)
        {
            if (original == null)
            {
                return null;
            }

            string result = original.Trim();

            result = result.CollapseWhitespaceToSpace();

            // Diacritics are flattened before the regex strip, so whatever the flattening maps
            // into ASCII is kept rather than removed.
            result = Internationalization.FlattenDiacritics(result);

            result = StrUtils.NotVisibleAsciiRegex.Replace(result, string.Empty);

            result = result.Replace(";", ","); // Apparently it might not like the ";" character.... got an error from the bank due to this.

            result = result.Replace("?", ""); // Special sequences interpreted by ING....

            if (textType == BankTextType.Generic)
            {
                return result.Truncate(maxLength);
            }
            else if (textType == BankTextType.Invoice)
            {
                // Spaces go before truncating, so "FACT 123" becomes "FACT123" and more of the
                // text fits.
                result = result.Replace(" ", ""); // They don't like the whitespace in some cases... at least with ING. Also makes sense in Romanian.

                return result.Truncate(maxLength);
            }
            else if (textType == BankTextType.CompanyName)
            {
                // Company names shrink in stages and the first stage that fits wins: drop dots,
                // abbreviate the long PFA form, strip one suffix, then truncate. With maxLength
                // 10, "EXEMPLU COMERT SRL" loses "SRL", is still 14 long, and is cut to 10.
                if (result.Length <= maxLength)
                {
                    return result;
                }

                result = result.Replace(".", "");

                if (result.Length <= maxLength)
                {
                    return result;
                }

                if (result.EndsWith("PERSOANA FIZICA AUTORIZATA", StringComparison.InvariantCultureIgnoreCase))
                {
                    // This replaces every occurrence, in any case, not only the trailing one.
                    result = result.Replace("PERSOANA FIZICA AUTORIZATA", "PFA", StringComparison.InvariantCultureIgnoreCase);

                    if (result.Length <= maxLength)
                    {
                        return result;
                    }
                }

                foreach (string suffix in CompanySuffixes)
                {
                    // The match is on the string ending, not on a whole word, and at most one
                    // suffix is removed.
                    if (result.EndsWith(suffix, StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = result[..^suffix.Length].Trim();

                        if (result.Length > maxLength)
                        {
                            break;
                        }
                        else
                        {
                            return result;
                        }
                    }
                }

                return result.Truncate(maxLength);
            }
            else
            {
                throw new NotSupportedException($"{nameof(textType)} = {textType} not supported");
            }
        }

        /// <summary>
        /// The IBAN must have at least eight characters after whitespace removal or Substring
        /// throws, so check with IsValidRoIban first. "RO49 AAAA 1B31..." gives "AAAA".
        /// </summary>
        public static string ExtractBankFromRoIban(string candidate)
        {
            return candidate.RemoveWhitespace().ToUpperInvariant().Substring(4, 4);
        }

        /// <summary>
        /// Matches forms such as "J40/1234/2005": a J, C or F, one or two digits, one to five
        /// digits, then a year or a dotted date, with optional single spaces around the slashes.
        /// </summary>
        [GeneratedRegex("(J|C|F)(\\/?)(\\s?)\\d{1,2}(\\s?)\\/(\\s?)\\d{1,5}(\\s?)\\/(\\s?)((\\d{1,2}(\\.?)\\d{1,2}(\\.?)(\\d{4}|\\d{2}))|(\\d{4}|\\d{2}))", RegexOptions.IgnoreCase)]
        private static partial Regex OldTradeRegistryIdRegex();

        /// <summary>
        /// Matches the compact form: a J, C or F, a year from 1900 to 2099, then nine more digits,
        /// as in "J2005000123401".
        /// </summary>
        [GeneratedRegex("(J|C|F)(19|20)\\d{2}\\d{6}\\d{2}\\d", RegexOptions.IgnoreCase)]
        private static partial Regex NewTradeRegistryIdRegex();

        public static string? ExtractTradeRegistryId(string? raw)
        {
            if (raw == null)
            {
                return null;
            }

            // The old form is tried first, so an input holding both yields the old-form match.
            // Neither regex is anchored, so the match can sit anywhere in raw.
            Match m = OldTradeRegistryIdRegex().Match(raw);

            if (m.Success)
            {
                return m.Value;
            }

            m = NewTradeRegistryIdRegex().Match(raw);

            if (m.Success)
            {
                return m.Value;
            }

            return null;
        }

        /// <summary>
        /// This normalized a company name like:
        /// "SC EXEMPLU COMERT SRL" -> "Exemplu Comert".
        ///
        /// This is more ergonomic for display purposes.
        /// You can use the <see cref="BizUtils.TurboNormalizedCompanyName"/> for a more
        /// dumbed-down equivalent.
        /// </summary>
        public static string FriendlyCompanyName(string? original)
        {
            // Null, empty and whitespace-only input is returned as given.
            if (string.IsNullOrWhiteSpace(original))
            {
                return original!;
            }

            string normalized = original.NormalizeSpaces().ToUpper();

            foreach (string longSuffix in ExtendedCompanySuffixes.Keys)
            {
                // Replace swaps every occurrence, not only the trailing one.
                if (normalized.EndsWith(longSuffix))
                {
                    normalized = normalized.Replace(longSuffix, ExtendedCompanySuffixes[longSuffix]);
                }
            }

            string[] parts = normalized.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            // Single-word names come back exactly as passed in, without re-casing.
            if (parts.Length < 2)
            {
                return original;
            }

            List<string> output = new List<string>();
            for (int partI = 0; partI < parts.Length; partI++)
            {
                bool isFirst = partI == 0;
                bool isLast  = partI == parts.Length - 1;

                string curr = parts[partI]
                    .ToUpper()
                    .Replace(".", "");

                // A prefix is dropped only as the first word and a suffix only as the last, so "SC
                // SRL" yields an empty string.
                if (isFirst && CompanyPrefixes.Contains(curr))
                {
                    continue;
                }
                else if (isLast && CompanySuffixes.Contains(curr))
                {
                    // Remove the type of company. It's not of interest to us.
                    continue;
                }

                // Re-case each word like EXEMPLU -> Exemplu,
                // unless it's 3 characters or less.
                if (curr.Length < 4)
                {
                    output.Add(curr);
                    continue;
                }

                // curr is already upper case, so only the rest is lowered: "EXEMPLU" becomes
                // "Exemplu".
                string upperFirst = $"{curr[0]}{curr[1..].ToLower()}";
                output.Add(upperFirst);
            }

            return String.Join(" ", output);
        }

        public static string TurboNormalizedCompanyName(string? original)
        {
            if (string.IsNullOrWhiteSpace(original))
            {
                return original!;
            }

            string name = FriendlyCompanyName(original);

            // Punctuation left in the friendly name becomes a space, so "Exemplu-Comert" becomes
            // "Exemplu Comert".
            string normalized  = new string(name.Select(r => char.IsPunctuation(r) ? ' ' : r).ToArray());
            return normalized.NormalizeSpaces();
        }
    }
}
