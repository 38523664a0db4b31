/*
 * Reports which signature files linked to a message have a stored signature record and whether
 * each one checks out. Linked files are narrowed to those included as signatures, then signature
 * rows, known thumbprints and registry certificates are each loaded in one batch query. These are
 * matched in memory per file to build MessageFoundSignature entries, and the overall status is
 * derived from those entries.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.SharedResources;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class ListMessageSignatures(InspectorDbContext db, ListLinkedFiles listLinkedFiles) {
    /// <summary>
    /// Checks every signature file linked to the message: Missing when there is none, Valid when at least one
    /// signature is valid, else Invalid.
    /// </summary>
    public async Task<SignatureCheckResult> List(long messageId) {
        var message = await db.Messages.AsNoTracking().FirstOrDefaultAsync(r => r.Id == messageId);
        Guard.NullEntity(message, messageId);

        // Keeps only files included because they are signatures, found either by hash or by path.
        var sigFiles = (await listLinkedFiles.List(message))
            .Where(r => r.Reason is ListLinkedFiles.InclusionReason.SignatureByHash or ListLinkedFiles.InclusionReason.SignatureByPath)
            .ToList();
        // Distinct hashes keep the IN list short when several linked files share the same content.
        var sigHashes = sigFiles.Select(r => r.TrackedFile.Hash).Distinct().ToList();
        var signatures = await db.SpvSignatures.AsNoTracking().Where(r => sigHashes.Contains(r.Hash)).ToListAsync();
        var thumbs = signatures.Select(r => r.CertThumb).Distinct().ToList();
        var knownThumbs = await db.KnownCertificates.Where(r => thumbs.Contains(r.Thumbprint)).Select(r => r.Thumbprint).ToListAsync();
        var certs = await db.RegistryFoundCertificates.AsNoTracking().Where(r => thumbs.Contains(r.Thumbprint)).ToListAsync();

        var result = new SignatureCheckResult();
        foreach (var file in sigFiles) {
            // Takes the first stored signature with the file's hash; a file with no signature row
            // is skipped and adds nothing to the result.
            var signature = signatures.FirstOrDefault(r => r.Hash == file.TrackedFile.Hash);
            if (signature == null)
                continue;

            var cert = certs.FirstOrDefault(r => r.Thumbprint == signature.CertThumb);
            // The known-certificate check ignores case, so a thumbprint stored in another case
            // still counts; Source is Path for every reason other than SignatureByHash.
            result.Signatures.Add(new MessageFoundSignature {
                DocHashFromSig = signature.DocHash,
                DocHashFromMessage = message.DocHash,
                Certificate = cert == null ? null : CertificateDisplayInfo.FromRegistry(cert),
                IsKnownCertificate = knownThumbs.Contains(signature.CertThumb, StringComparer.OrdinalIgnoreCase),
                IsValidEnvelope = signature.IsValidEnvelope,
                IsDocHashMatch = signature.DocHash == message.DocHash,
                Source = file.Reason == ListLinkedFiles.InclusionReason.SignatureByHash ? SignatureSource.Hash : SignatureSource.Path,
                FilePaths = file.FilePaths
            });
        }

        // Counts only built entries, so three linked signature files without any signature row
        // still give Missing rather than Invalid.
        result.Status = result.Signatures.Count == 0 ? SignatureCheckStatus.Missing
            : result.Signatures.Any(r => r.IsValid) ? SignatureCheckStatus.Valid
            : SignatureCheckStatus.Invalid;
        return result;
    }
}

public class SignatureCheckResult {
    public SignatureCheckStatus Status { get; set; }
    
    public List<MessageFoundSignature> Signatures { get; set; } = [];
}

public class MessageFoundSignature {
    public required string DocHashFromSig { get; set; }
    public required string DocHashFromMessage { get; set; }

    public CertificateDisplayInfo? Certificate { get; set; }

    public required bool IsKnownCertificate { get; set; }
    public required bool IsValidEnvelope { get; set; }
    public required bool IsDocHashMatch { get; set; }

    /// <summary>
    /// All three checks must hold; for example, a valid envelope from an unknown certificate is not
    /// valid.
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
    /// Name fields fall back to the organisation fields when they are null.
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
