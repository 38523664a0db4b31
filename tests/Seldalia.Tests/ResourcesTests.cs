/*
 * Checks the embedded default data against fixed expectations: the country, measurement and VATEX
 * lists from their default readers, the ads and certificate resources of the inspector resource
 * manager, and the key files under data/certs in the output folder. Each test reads its data
 * afresh and shares no state.
 */
using System.Security.Cryptography.X509Certificates;
using Seldalia.InspectorResources;
using Seldalia.SharedResources;
using Xunit;

namespace Seldalia.Tests;

public class ResourcesTests
{
    /// <summary>
    /// The 27 ISO codes that the country list must flag as EU members, neither more nor fewer.
    /// </summary>
    private static readonly string[] EuMembers =
    [
        "AT", "BE", "BG", "HR", "CY", "CZ", "DK", "EE", "FI", "FR", "DE", "GR", "HU", "IE",
        "IT", "LV", "LT", "LU", "MT", "NL", "PL", "PT", "RO", "SK", "SI", "ES", "SE"
    ];

    [Fact]
    public void Countries_PutRomaniaFirst_AndFlagExactlyTheEuMembers()
    {
        var countries = DefaultCountriesReader.Read();

        // The smallest Order value marks the first country; the null-forgiving mark assumes the
        // list is not empty.
        var first = countries.MinBy(c => c.Order)!;
        Assert.Equal("RO", first.IsoCode);
        Assert.Equal("România", first.RomanianShort);
        // Equal counts before and after Distinct mean that no ISO code appears twice.
        Assert.Equal(countries.Count, countries.Select(c => c.IsoCode).Distinct().Count());
        // Both sides are sorted, so list order is ignored but any missing or extra member fails.
        Assert.Equal(EuMembers.Order(), countries.Where(c => c.IsEuMember).Select(c => c.IsoCode).Order());
        Assert.All(countries, c => Assert.Contains(c.Group, new[] { "EU", "Europe", "Other" }));
    }

    [Fact]
    public void Measurements_HaveUniqueCodes_AndEachHasAName()
    {
        var measurements = DefaultMeasurementsReader.Read();

        Assert.Equal("bucată", measurements.Single(m => m.Code == "H87").NameOursRo);
        Assert.Equal(measurements.Count, measurements.Select(m => m.Code).Distinct().Count());
        // Passes when at least one of the four names is non-blank, not only when all of them are.
        Assert.All(measurements, m => Assert.Contains(
            new[] { m.NameOursRo, m.NameTheirsRo, m.NameOursEn, m.NameTheirsEn },
            n => !string.IsNullOrWhiteSpace(n)));
    }

    [Fact]
    public void VatexCodes_HaveUniqueCodes_AndBothNames()
    {
        var codes = DefaultVatexReader.Read();

        Assert.Contains(codes, c => c.Code == "VATEX-EU-AE");
        Assert.Equal(codes.Count, codes.Select(c => c.Code).Distinct().Count());
        Assert.All(codes, c =>
        {
            Assert.StartsWith("VATEX-", c.Code);
            Assert.False(string.IsNullOrWhiteSpace(c.NameRo));
            Assert.False(string.IsNullOrWhiteSpace(c.NameEn));
        });
    }

    [Fact]
    public void Ads_IncludeDefaultHtmlPage()
    {
        // Fails unless exactly one ad is named default.html.
        var ad = Assert.Single(InspectorResourceManager.GetAds(), a => a.Name == "default.html");

        // GetString keeps a UTF-8 byte order mark as a leading character, so a page saved with one
        // would fail this prefix check.
        Assert.StartsWith("<!DOCTYPE html>", System.Text.Encoding.UTF8.GetString(ad.Bytes));
    }

    [Fact]
    public void Certificates_IncludeTheTestSigner_WithCommonNameAndOrganization()
    {
        var resource = Assert.Single(InspectorResourceManager.GetCertificates());
        using var cert = X509CertificateLoader.LoadCertificate(resource.Bytes);

        Assert.Equal("seldalia-test-signer.cer", resource.Name);
        Assert.Equal("CN=Seldalia Test Signer, O=Seldalia Test, C=RO", cert.Subject);
        // Equal subject and issuer mean that the certificate is self-signed.
        Assert.Equal(cert.Subject, cert.Issuer);
        // The expiry is compared in UTC, so the result does not depend on the machine's time zone.
        Assert.Equal(new DateTime(2040, 1, 1, 0, 0, 0, DateTimeKind.Utc), cert.NotAfter.ToUniversalTime());
    }

    [Fact]
    public void TestSignerKeyFiles_MatchTheBuiltInCertificate()
    {
        var dir = Path.Combine(AppContext.BaseDirectory, "data", "certs");
        using var builtIn = X509CertificateLoader.LoadCertificate(InspectorResourceManager.GetCertificates()[0].Bytes);
        using var fromPfx = X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(dir, "seldalia-test-signer.pfx"), null);
        using var fromPem = X509Certificate2.CreateFromPemFile(
            Path.Combine(dir, "seldalia-test-signer.crt.pem"), Path.Combine(dir, "seldalia-test-signer.key.pem"));

        Assert.True(fromPfx.HasPrivateKey);
        Assert.True(fromPem.HasPrivateKey);
        // Equal thumbprints show that the PFX, the PEM pair and the embedded resource hold the
        // same certificate.
        Assert.Equal(builtIn.Thumbprint, fromPfx.Thumbprint);
        Assert.Equal(builtIn.Thumbprint, fromPem.Thumbprint);
    }
}
