using Seldalia.InspectorApi.Data;
using Seldalia.SharedResources;
using Seldalia.Utilities;

namespace Seldalia.InspectorApi.Services;

[Service]
public class ListMessageSignatures(InspectorDbContext db, ListLinkedFiles listLinkedFiles) {
}

/// <summary>
/// Carries an overall status plus one entry for each signature found; the list starts empty.
/// </summary>
public class SignatureCheckResult {
    public SignatureCheckStatus Status { get; set; }
    
    public List<MessageFoundSignature> Signatures { get; set; } = [];
}

public class MessageFoundSignature {
    public required string DocHashFromSig { get; set; }
    public required string DocHashFromMessage { get; set; }

    /// <summary>
    /// Null when no certificate details are available for this signature.
    /// </summary>
    public CertificateDisplayInfo? Certificate { get; set; }

    public required bool IsKnownCertificate { get; set; }
    public required bool IsValidEnvelope { get; set; }
    public required bool IsDocHashMatch { get; set; }

    /// <summary>
    /// A signature counts as valid only when the certificate is known, the envelope checks out and
    /// both document hashes match.
    /// </summary>
    public bool IsValid => IsKnownCertificate && IsValidEnvelope && IsDocHashMatch;

    public required SignatureSource Source { get; set; }
    public required List<string> FilePaths { get; set; }
}

public class CertificateDisplayInfo {
    public required string SerialNumber { get; set; }
    public required string IssuerInfo { get; set; }
    public required string SubjectInfo { get; set; }
    public required DateTime ValidFrom { get; set; }
    public required DateTime ValidTo { get; set; }

    /// <summary>
    /// Issuer and subject fall back to the organisation when the registry holds no name.
    /// </summary>
    public static CertificateDisplayInfo FromRegistry(DbRegistryDiscoveredCert cert) {
        return new CertificateDisplayInfo {
            IssuerInfo = cert.IssuerName ?? cert.IssuerOrg,
            SerialNumber = cert.SerialNumber,
            SubjectInfo = cert.SubjectName ?? cert.SubjectOrg,
            ValidFrom = cert.ValidFrom,
            ValidTo = cert.ValidTo
        };
    }
}
