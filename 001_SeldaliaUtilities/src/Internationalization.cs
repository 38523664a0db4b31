using System.Globalization;
using System.Text;

namespace Seldalia.Utilities;

public static class Internationalization
{
    /// <summary>
    /// Replaces letters with diacritics by their base letters (ă -> a, ș -> s, é -> e).
    /// </summary>
    public static string FlattenDiacritics(string str)
    {
        var sb = new StringBuilder(str.Length);
        foreach (var c in str.Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
            {
                sb.Append(c);
            }
        }

        return sb.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// Replaces only the Romanian letters with diacritics (ă, â, î, ș, ț and the cedilla forms ş, ţ) by their base letters.
    /// </summary>
    public static string FlattenRomanianDiacritics(string str)
    {
        var sb = new StringBuilder(str.Length);
        foreach (var c in str)
        {
            sb.Append(c switch
            {
                'ă' or 'â' => 'a',
                'Ă' or 'Â' => 'A',
                'î' => 'i',
                'Î' => 'I',
                'ș' or 'ş' => 's',
                'Ș' or 'Ş' => 'S',
                'ț' or 'ţ' => 't',
                'Ț' or 'Ţ' => 'T',
                _ => c
            });
        }

        return sb.ToString();
    }
}
