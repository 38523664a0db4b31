/*
 * Turns an X.509 certificate into a SigningCertificateInfo. GetInfo copies the thumbprint and
 * serial number and converts the validity dates to UTC. It exports the DER bytes as Base64, broken
 * into lines by InsertLineBreaks. The issuer and subject names are read by GetRelativeNames, which
 * parses the raw ASN.1 of each distinguished name into a dictionary. GetNameOrg then picks the
 * common name and organization out of that dictionary.
 */
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Seldalia.InspectorApi;

public static class CertUtils
{
    public static SigningCertificateInfo GetInfo(X509Certificate2 cert)
    {
        var (issuerName, issuerOrg) = GetNameOrg(cert.IssuerName);
        var (subjectName, subjectOrg) = GetNameOrg(cert.SubjectName);
        
        return new SigningCertificateInfo()
        {
            Thumbprint = cert.Thumbprint,
            SerialNumber = cert.SerialNumber,
            
            IssuerName = issuerName,
            IssuerOrg = issuerOrg,
            
            SubjectName = subjectName,
            SubjectOrg = subjectOrg,
            
            ValidFrom = cert.NotBefore.ToUniversalTime(),
            ValidTo = cert.NotAfter.ToUniversalTime(),
            
            CertBase64 = Convert.ToBase64String(cert.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks),
        };
    }
    
    /// <summary>
    /// Looks up "CN", "O" and "OU", the keys that GetRelativeNames produces when the OID has a
    /// friendly name. If an attribute is missing, its part of the tuple is null.
    /// </summary>
    private static (string? commonName, string? organization) GetNameOrg(X500DistinguishedName dn)
    {
        var names = dn.GetRelativeNames();
        var commonName = names!.GetValueOrDefault("CN");
        // Prefers the organization; the organizational unit is used only when no "O" attribute
        // exists.
        var org = names.GetValueOrDefault("O") ?? names.GetValueOrDefault("OU");

        return (
            commonName,
            org
        );
    }
    
    /// <summary>
    /// Reads the DN as a SEQUENCE of RDN SETs and takes the first attribute of each set. It throws
    /// InvalidOperationException when the sequence is empty, and NotSupportedException when a
    /// value's tag is not a listed string type. If an attribute name repeats, for example two OU
    /// entries, the later value overwrites the earlier one.
    /// </summary>
    public static Dictionary<string, string?> GetRelativeNames(this X500DistinguishedName dn) {
        var rawValues = new AsnReader(dn.RawData, AsnEncodingRules.BER);
        var rdnSequence = rawValues.ReadSequence();
        if (!rdnSequence.HasData)
        {
            throw new InvalidOperationException();
        }

        var derTypes = new[]
        {
            UniversalTagNumber.T61String,
            UniversalTagNumber.PrintableString,
            UniversalTagNumber.UniversalString,
            UniversalTagNumber.UTF8String,
            UniversalTagNumber.BMPString,
            UniversalTagNumber.IA5String,
            UniversalTagNumber.NumericString,
            UniversalTagNumber.ISO646String,
            UniversalTagNumber.T61String,
        };

        var relativeNames = new Dictionary<string, string?>();
        while (rdnSequence.HasData)
        {
            var attrValue = rdnSequence.ReadSetOf().ReadSequence();
            var attrName = attrValue.ReadObjectIdentifier();
            
            // Avoid failing the read due to an unknown encoding (throw our own exception below).
            var rdnType = (UniversalTagNumber)attrValue.PeekTag().TagValue;

            if (!derTypes.Contains(rdnType))
            {
                throw new NotSupportedException(
                    $"Unknown tag type {rdnType} for attr {attrName}");
            }

            var strVal = attrValue.ReadCharacterString(rdnType);
            // Uses the dotted OID text as the key when no friendly name is known, so such
            // attributes never match the keys GetNameOrg looks up.
            var attrNameStr = new Oid(attrName).FriendlyName ?? attrName;
            relativeNames[attrNameStr] = strVal;
        }

        return relativeNames;
    }
}
