/*
 * Pins the business utilities with worked inputs and exact expected outputs. They cover Romanian
 * fiscal ids and personal numbers, company name cleanup, IBAN and bank text rules, trade registry
 * ids, Romanian count words, data row reading, Romanian local time, date rounding and Unix time.
 */
using Seldalia.Utilities;
using Xunit;

namespace Seldalia.Tests;

public class UtilitiesTests
{
    // 18547290: body 1854729 times the key's last digits 3,2,1,7,5,3,2 sums to 111; 1110 % 11 = 10,
    // which maps to control digit 0. 18547291 differs only in the control digit.
    [Theory]
    [InlineData("18547290", true, "18547290", false)]
    [InlineData(" ro 1854 7290", true, "RO18547290", true)]
    [InlineData("RO18547291", false, null, false)]
    [InlineData("RO18547A90", false, null, false)]
    public void FiscalId_ChecksControlDigit_AndKeepsVatPrefixInNormalized(string input, bool ok, string? normalized, bool prefixed)
    {
        // Spaces and a case-insensitive RO prefix are accepted, and the prefix survives only in
        // Normalized and HasVatPrefix: " ro 1854 7290" gives RO18547290.
        Assert.Equal(ok, RoFiscalId.TryParse(input, out var id));
        Assert.Equal(normalized, id?.Normalized);
        if (ok)
        {
            Assert.Equal(18547290, id!.Numeric);
            Assert.Equal(prefixed, id.HasVatPrefix);
        }
    }

    [Theory]
    [InlineData("  RO  18547290 ", "18547290")]
    [InlineData(" RO  18547291", "RO 18547291")]
    [InlineData(null, null)]
    public void NormalizeFiscalIdentifier_StripsPrefixOfValidIds_AndPassesOthersThrough(string? input, string? expected)
    {
        // A valid id loses its prefix and spaces, while an invalid one is only trimmed, with its
        // run of spaces cut to one.
        Assert.Equal(expected, BizUtils.NormalizeFiscalIdentifier(input));
    }

    [Theory]
    [InlineData("1850315400010", 1985, 3, 15, RoCnp.GenderType.Male, 40)]
    [InlineData("600 0229 123455", 2000, 2, 29, RoCnp.GenderType.Female, 12)]
    [InlineData("7850315400011", 1985, 3, 15, RoCnp.GenderType.Male, 40)] // foreign resident: no century digit
    public void Cnp_ValidNumber_YieldsBirthDateGenderAndCounty(string input, int y, int m, int d, RoCnp.GenderType gender, int county)
    {
        // In 1850315400010, the first digit 1 means male and born in the 1900s, 850315 gives
        // 1985-03-15, and 40 is the county. In the second case a first digit of 6 means female and
        // born in the 2000s.
        var cnp = RoCnp.Parse(input);

        Assert.Equal(new DateTime(y, m, d), cnp.BirthDate);
        Assert.Equal(gender, cnp.Gender);
        Assert.Equal(county, cnp.CountyCode);
    }

    [Theory]
    [InlineData("1850315400011")] // wrong control digit
    [InlineData("1850230400014")] // control digit right, but 30 February
    [InlineData("185031540001")]  // 12 digits
    [InlineData("0850315400019")] // control digit right, but first digit 0
    public void Cnp_Invalid_IsRejected(string input)
    {
        Assert.False(RoCnp.TryParse(input, out _));
    }

    [Fact]
    public void NormalizeCompanyName_CollapsesSpacesUppercasesAndDropsDots()
    {
        // S.C. and S.R.L. become SC and SRL, runs of spaces shrink to one, and the ends are
        // trimmed.
        Assert.Equal("SC EXEMPLU COMERT SRL", BizUtils.NormalizeCompanyName(" S.C.  Exemplu   Comert S.R.L. "));
    }

    [Theory]
    [InlineData("SC EXEMPLU COMERT SRL", "Exemplu Comert")]
    [InlineData("ION POPESCU PERSOANA FIZICA AUTORIZATA", "ION Popescu")]
    [InlineData("Exemplu", "Exemplu")]
    public void FriendlyCompanyName_DropsPrefixAndSuffix_AndRecasesLongWords(string input, string expected)
    {
        // The SC prefix and the SRL and PFA endings are dropped; the three-letter ION keeps its
        // case while longer words are recased.
        Assert.Equal(expected, BizUtils.FriendlyCompanyName(input));
    }

    [Theory]
    [InlineData("Exemplu Comert S.R.L.", true)]
    [InlineData("SRL", false)]
    [InlineData("Ion Popescu Persoana Fizica Autorizata", false)]
    [InlineData("Exemplu Comert", false)]
    public void EndsWithCompanySuffix_NeedsAShortSuffixAfterAName(string name, bool expected)
    {
        // A bare suffix has no name before it, and the long PFA wording does not count as a short
        // suffix.
        Assert.Equal(expected, BizUtils.EndsWithCompanySuffix(name));
    }

    [Theory]
    [InlineData("RO49 AAAA 1B31 0075 9384 0000", true)]
    [InlineData("DE89370400440532013000", false)]
    [InlineData("RO49AAAA1B310075938400001", false)]
    [InlineData("RO49A1AA1B31007593840000", false)]
    public void IsValidRoIban_ChecksCountryBankCodeAndLength(string iban, bool expected)
    {
        // Spaces are ignored, but 25 characters, a country other than RO or a digit inside the
        // four-letter bank code fails.
        Assert.Equal(expected, BizUtils.IsValidRoIban(iban));
    }

    [Theory]
    [InlineData("Plată; factura?  nr.\t12 din mai", 20, BankTextType.Generic, "Plata, factura nr. 1")]
    [InlineData("FACT 123 / 2024", 100, BankTextType.Invoice, "FACT123/2024")]
    [InlineData("EXEMPLU COMERT S.R.L.", 16, BankTextType.CompanyName, "EXEMPLU COMERT")]
    [InlineData("Firmă; Exemplu SRL", 10, BankTextType.CompanyName, "Firma, Exe")]
    public void CleanAndFitBankString_CleansAndFitsByTextType(string input, int max, BankTextType type, string expected)
    {
        // In the first case diacritics are folded, ";" becomes ",", "?" is dropped, whitespace
        // shrinks to single spaces and the text is cut to 20 characters, ending at "nr. 1". The
        // invoice type also removes spaces.
        Assert.Equal(expected, BizUtils.CleanAndFitBankString(input, max, type));
    }

    [Theory]
    [InlineData("Nr. Reg. Com. J40/1234/2015, CUI 18547290", "J40/1234/2015")]
    [InlineData("EUID J2015001234408", "J2015001234408")]
    [InlineData("fara numar", null)]
    public void ExtractTradeRegistryId_FindsOldOrNewFormat(string raw, string? expected)
    {
        Assert.Equal(expected, BizUtils.ExtractTradeRegistryId(raw));
    }

    [Theory]
    [InlineData(20, "20 de ani")]
    [InlineData(100, "100 de ani")]
    public void Counted_PutsDeFromTwentyUp_UnlessLastTwoDigitsAre01To19(int count, string expected)
    {
        Assert.Equal(expected, Fmt.Counted(count, "an", "ani"));
    }

    [Fact]
    public void ReadStr_GivesSingleColumnsAsText()
    {
        var table = new System.Data.DataTable();
        table.Columns.Add("n", typeof(float));

        // A float column reads back as "2", with no decimal part.
        Assert.Equal("2", table.Rows.Add(2f).ReadStr("n"));
    }

    [Theory]
    [InlineData("2024-07-01T10:00:00", "2024-07-01T13:00:00")] // summer time, UTC+3
    [InlineData("2024-01-15T10:00:00", "2024-01-15T12:00:00")] // winter time, UTC+2
    public void RomanianTime_ConvertsBothWaysWithDaylightSaving(string utc, string romanian)
    {
        var utcTime = DateTime.SpecifyKind(DateTime.Parse(utc), DateTimeKind.Utc);
        var roTime = DateTime.Parse(romanian);

        Assert.Equal(roTime, utcTime.ToRomanianTime());
        Assert.Equal(utcTime, roTime.FromRomanianTime());
    }

    [Theory]
    [InlineData("2024-05-17T10:20:30", DateRoundingMode.Month, "2024-05-01T00:00:00", "2024-06-01T00:00:00")]
    [InlineData("2024-05-17T10:00:00", DateRoundingMode.Hour, "2024-05-17T10:00:00", "2024-05-17T11:00:00")]
    public void Rounding_FloorsToUnit_AndRoundUpMovesPastExactBoundary(string input, DateRoundingMode mode, string down, string up)
    {
        var dt = DateTime.Parse(input);

        Assert.Equal(DateTime.Parse(down), dt.RoundDown(mode));
        // RoundUp on a value already on a boundary, 10:00 with Hour, still moves to 11:00.
        Assert.Equal(DateTime.Parse(up), dt.RoundUp(mode));
    }

    [Theory]
    [InlineData(1500, 1500, 1)]
    [InlineData(-1500, -1500, -1)]
    public void UnixTime_CountsFromEpoch_AndSecondsTruncateTowardZero(int offsetMs, long ms, long seconds)
    {
        var dt = DateTime.UnixEpoch.AddMilliseconds(offsetMs);

        Assert.Equal(ms, dt.ToUnixMilliseconds());
        // -1500 ms gives -1 second, not -2, because seconds are truncated toward zero rather than
        // floored.
        Assert.Equal(seconds, dt.ToUnixSeconds());
    }
}
