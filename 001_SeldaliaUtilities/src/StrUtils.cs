using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.RegularExpressions;

namespace Seldalia.Utilities;

/// <summary>
/// Random string utilities.
/// Because we don't have any beter fucking place to put this shit in.
/// A lot of public methods must be moved out of here and put in extensions methods
/// in better files for the types they're most relevant to.
/// </summary>
public static class StrUtils
{
    /// <summary>
    /// Matches only plain spaces, not tabs or newlines; WhitespaceRegex is the one that covers all
    /// whitespace.
    /// </summary>
    public static readonly Regex MultipleSpaceRegex = new Regex(@"[ ]{2,}", RegexOptions.Compiled);

    /// <summary>Matches a character outside the ranges: '\x20' (<c>' '</c>) to '\x7E' (<c>'~'</c>).</summary>
    public static readonly Regex NotVisibleAsciiRegex = new Regex(@"[^ -~]", RegexOptions.Compiled);

    public static readonly Regex WhitespaceRegex = new Regex(@"\s+", RegexOptions.Compiled);

    public static bool IsNullOrEmpty([NotNullWhen(false)] this string? str)
    {
        return string.IsNullOrEmpty(str);
    }

    public static bool IsNullOrWhitespace([NotNullWhen(false)] this string? str)
    {
        return string.IsNullOrWhiteSpace(str);
    }

    public static string JoinNoEmpty(string separator, params string?[] strs)
    {
        return string.Join(separator, strs.Where(r => !string.IsNullOrWhiteSpace(r)));
    }

    /// <summary>
    /// Different from <see cref="StrUtils.NullIfEmpty"/> in that a string consisting of only whitespace will become null.
    /// Semantically, if a string is entirely made of whitespace, whether said whitespace is left unedited or not,
    /// does not change the meaning of the string.
    /// </summary>
    /// <returns></returns>
    public static string? NullWhenWhitespace(string? str)
    {
        if (string.IsNullOrWhiteSpace(str))
            return null;

        return str;
    }

    public static string? CleanSpacesAndNullEmpty(string? str)
    {
        return NullWhenWhitespace(str)?.Trim();
    }

    public static bool EqInsensitive(string? str1, string? str2)
    {
        return string.Equals(str1, str2, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Source: https://stackoverflow.com/a/6219333
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static string RemoveWhitespace(this string str)
    {
        // A null separator array splits on every char.IsWhiteSpace character; empty entries are
        // dropped so runs leave nothing behind.
        return string.Join("", str.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// Only for ASCII strings.
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static string NaiveReverse(this string s)
    {
        // Reverses UTF-16 code units, so surrogate pairs and combining marks are split apart.
        char[] charArray = s.ToCharArray();
        Array.Reverse(charArray);
        return new string(charArray);
    }

    public static string NormalizeSpaces(this string str)
    {
        ArgumentNullException.ThrowIfNull(str);
        return MultipleSpaceRegex.Replace(str, " ");
    }

    public static (string str, bool hadDuplicates) NormalizeDuplicateChars(string str, params char[] chars)
    {
        Guard.NotNull(chars);
        // Stupid GC allocation avoidance causing headaches. This is a param array, totally pointless to allocate memory
        // for this. We just want to read from it. Also the options are capture the param var as-is or use Array.AsReadOnly,
        // which allocates.
        // https://localcoder.org/clr-why-microsoft-decides-to-allocate-a-new-array-for-each-function-call
        return NormalizeDuplicateChars(str, x => ((ReadOnlySpan<char>)chars).Contains(x));
    }

    /// <summary>
    /// Using just chars and strings, and the predicate a function of one char, make the string not have any duplicates
    /// until a char that does not match the predicate occurs.
    /// For instance, you can quickly normalize out all redundant spaces in just a few lines of code
    /// </summary>
    /// <param name="str"></param>
    /// <param name="filter"></param>
    /// <returns>If the string had duplicates</returns>
    public static (string str, bool hadDuplicates) NormalizeDuplicateChars(string str, Predicate<char> filter)
    {
        Guard.NotNull(filter);
        Guard.NotNull(str);

        // If we are currently in the "duplications" mode
        bool inDedupMode = false;
        // used to exit the duplicates state if we get a char that's neither it nor a filtered char, or
        // to keep track of multiple duplicates of an exotic character thag passes the filter (e.g. '!!!!!!!!!!!!')
        char? matchingChar = null;
        bool hadDuplicates = false;

        // This could've also been done by first scanning the everything once and then using the indexes mechanism
        // but that would've taken CPU cycles away
        // so we're just gonna be allocating a stringbuilder
        StringBuilder sb = new StringBuilder();

        // Only the first of each run of a matching character is kept, e.g. "a!!!  b" with filter
        // on '!' and ' ' gives "a! b". A different matching character starts a new run.
        for (int i = 0; i < str.Length; i++)
        {
            char curr = str[i];

            if (inDedupMode) // If we are in dedup mode
            {
                // In dedup mode matchingChar is always set, so this check never throws.
                Guard.NotNull(matchingChar);

                if (matchingChar == curr)
                {
                    hadDuplicates = true;
                    // NOP, don't do anything with it
                    continue;
                }
                else if (filter(curr))
                {
                    // Exotic character. Enter dedup mode again
                    matchingChar = curr;
                    sb.Append(curr);
                }
                else // Exit dedup mode and keep this character that we're currently on
                {
                    inDedupMode = false;
                    matchingChar = null;
                    sb.Append(curr);
                }
            }
            else // If we are not in dedup mode, ie we scanned only normal characters so far
            {
                if (filter(curr))
                {
                    // Enter dedup mode
                    inDedupMode = true;
                    matchingChar = curr;
                    sb.Append(curr);
                }
                else
                {
                    sb.Append(curr);
                }
            }
        }

        return (sb.ToString(), hadDuplicates);
    }

    public static List<int> AllIndexesOf(this string str, char chr)
    {
        Guard.NotNull(str);

        var idxs = new List<int>();

        for (int i = 0; i < str.Length; i++)
        {
            if (str[i] == chr)
            {
                idxs.Add(i);
            }
        }

        return idxs;
    }

    /// <summary>
    /// Return a list of strings that can include the "#" char.
    /// See also: https://en.wikipedia.org/wiki/Number_sign#Number_sign_as_hashtag
    /// </summary>
    /// <param name="str"></param>
    /// <param name="separator"></param>
    /// <returns></returns>
    public static List<string> SemanticSplit(this string str, char separator)
    {
        // We'll always have to split by '#'
        var idxsOfPounds = AllIndexesOf(str, '#');

        if (idxsOfPounds.Count == 0)
        {
            return new List<string> { str };
        }

        var all = new List<string>();
        var mark = 0;

        // Splits only on a '#' touching a letter or digit; a '#' at the start or right after the
        // last split, or at the very end, is skipped, which also keeps str[idx - 1] in range.
        foreach (var idx in idxsOfPounds)
        {
            // Avoid the wrong splits if there are pounds within pounds ('###', for instance)
            if (idx == mark || idx == str.Length - 1)
                continue;
            if (char.IsLetterOrDigit(str[idx - 1]) || char.IsLetterOrDigit(str[idx + 1]))
            {
                // The '#' itself is dropped. Example: "a#b" gives "a" and "b".
                all.Add(str[mark..idx]);
                mark = idx + 1;
            }
        }

        // When the last split ends the string nothing more is added, so a trailing piece is never
        // empty.
        if (mark < str.Length)
        {
            all.Add(str[mark..]);
        }

        return all;
    }

    public static string? NullIfMatches(this string? str, string target)
    {
        ArgumentNullException.ThrowIfNull(target);
        return str != target ? str : null;
    }

    public static string? ThrowIfNull(this string? str)
    {
        ArgumentNullException.ThrowIfNull(str);
        return str;
    }

    /// <summary>
    /// Different from <see cref="StrUtils.NullIfEmpty"/> in that a string consisting of only whitespace will become null.
    /// Semantically, if a string is entirely made of whitespace, whether said whitespace is left unedited or not,
    /// does not change the meaning of the string.
    /// Does not trim.
    /// </summary>
    /// <returns></returns>
    public static string? NullIfWhitespace(this string? str)
    {
        if (string.IsNullOrWhiteSpace(str))
            return null;

        return str;
    }

    public static string? NullIfWhitespacePunctuation(this string? str)
    {
        if (!string.IsNullOrWhiteSpace(str))
        {
            // A string of only punctuation, e.g. "...", becomes null; symbols like '+' are not
            // punctuation and are kept.
            var allPunctuation = str.All(x => char.IsPunctuation(x));

            if (allPunctuation)
            {
                return null;
            }
            else
            {
                return str;
            }
        }

        return null;
    }

    /// <summary>
    /// For trimming whitespace and nullifying if the original is null, empty or whitespace (which is usually what we'd do
    /// when comparing for example)
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static string? CleanShittyString(this string? str)
    {
        return str.NullIfWhitespace()?.Trim();
    }

    /// <summary>
    /// Takes the first X characters. If the string is shorter than X characters it will happily just return what's available.
    /// This is better than errors, in this scenario.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="length"></param>
    /// <returns></returns>
    public static string TakeFirst(this string s, int length)
    {
        if (s is null)
            throw new ArgumentNullException(nameof(s));

        // A negative length makes Substring throw; only shortness is tolerated.
        return s.Substring(0, Math.Min(s.Length, length));
    }

    public static bool IsOnlyDigits(this string s)
    {
        if (s is null)
            throw new ArgumentNullException(nameof(s));

        return s.All(x => char.IsDigit(x));
    }

    public static string Truncate(this string str, int maxLength)
    {
        ArgumentNullException.ThrowIfNull(str);

        if (maxLength < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maxLength));
        }

        int length = Math.Min(maxLength, str.Length);
        return str.Substring(0, length);
    }

    public static string AggressivelyNormalize(string original)
    {
        // Null passes straight through even though the return type is non-nullable.
        if (original is null)
        {
            return null;
        }

        // Upper-casing uses the invariant culture, since culture-aware case handling is unreliable on Linux containers
        // without a correctly supplied ICU library.

        var aggressivelyNormalized = original.Trim(); // Trimming before, to get rid of all the available spaces in front and after
        // The order matters: whitespace is collapsed and diacritics are flattened before the
        // non-ASCII filter, otherwise accented letters and tabs would be deleted rather than kept
        // as plain letters and spaces.
        aggressivelyNormalized = CollapseWhitespaceToSpace(aggressivelyNormalized); // The string may have been typed with inconsistent spaces
        aggressivelyNormalized = Internationalization.FlattenDiacritics(aggressivelyNormalized);
        // Anything still outside printable ASCII is removed without replacement, so the result can
        // be shorter than the input.
        aggressivelyNormalized = NotVisibleAsciiRegex.Replace(aggressivelyNormalized, string.Empty);
        aggressivelyNormalized = aggressivelyNormalized.ToUpperInvariant();

        return aggressivelyNormalized;
    }

    [return: NotNullIfNotNull(nameof(original))]
    public static string? CollapseWhitespaceToSpace(this string? original)
    {
        if (original is null)
        {
            return null;
        }

        return WhitespaceRegex.Replace(original, " ");
    }

    public static string? FirstUpper(this string? original)
    {
        // Null and whitespace-only strings come back unchanged, not nulled.
        if (string.IsNullOrWhiteSpace(original))
        {
            return original;
        }

        return char.ToUpperInvariant(original[0]) + original.Substring(1);
    }
}
