/*
 * Gathers the tracked files linked to a message. It starts with the documents whose hash equals
 * the message's document hash, then adds signatures found in two ways: by joining signature
 * records on hash, and by looking for a signature file next to each document. It then adds every
 * ancestor of those files. The combined list is deduplicated by Id, and each remaining entry gets
 * the paths of the files along its key hierarchy. Ancestors must be queried after the documents
 * and signatures have been added, because their keys are derived from those entries.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class ListLinkedFiles(InspectorDbContext db)
{
    private readonly InspectorDbContext db = db;

    /// <summary>
    /// Tags the query that produced an entry.
    /// </summary>
    public enum InclusionReason
    {
        Document,
        SignatureByHash,
        SignatureByPath,
        Ancestor
    }

    public class TrackedFileWithReason
    {
        public required DbTrackedFile TrackedFile { get; set; }
        public required InclusionReason Reason { get; set; }
        public List<string> FilePaths { get; set; } = [];
    }

    /// <summary>
    /// Every query here uses AsNoTracking, so the returned entities are not tracked by the context.
    /// </summary>
    public async Task<List<TrackedFileWithReason>> List(DbSpvMessage message)
    {
        var result = new List<TrackedFileWithReason>();

        var linkedDocumentsList = await db.TrackedFiles
            .Where(r => r.Hash == message.DocHash)
            .AsNoTracking()
            .ToListAsync();

        var linkedDocuments = linkedDocumentsList
            .Select(r => new TrackedFileWithReason
            {
                Reason = InclusionReason.Document,
                TrackedFile = r,
            }).ToList();

        result.AddRange(linkedDocuments);

        // Matches signature records to tracked files on equal hashes, keeping only signatures
        // whose DocHash is the message's document hash; the query runs inside Telemetry.Track
        // under the label "joined".
        var signaturesByHash = await Telemetry.Track(
            "joined",
            () => db.SpvSignatures
                .Join(db.TrackedFiles,
                    sig => sig.Hash,
                    linkedFile => linkedFile.Hash,
                    (sig, linkedFile) => new { sig, linkedFile })
                .Where(h => h.sig.DocHash == message.DocHash)
                .Select(h => h.linkedFile)
                .AsNoTracking()
                .ToListAsync()
        );

        // Builds the expected signature key, a sibling of the document in its container, for each
        // document whose path yields an upload id; documents without one add nothing.
        var projectedSigPaths = linkedDocumentsList
            .Select(r => new
            {
                File = r,
                UploadId = FileHelpers.ExtractUploadId(r.Path)
            })
            .Where(r => !string.IsNullOrWhiteSpace(r.UploadId))
            .Select(r => FileHelpers.JoinKeys([..FileHelpers.SplitKey(r.File.Key).SkipLast(1), FileHelpers.CanonicalPathToKey($"semnatura_{r.UploadId}.xml")]))
            .Distinct()
            .ToList();

        // The in-memory key list becomes a set-membership filter in the database query; an empty
        // list matches no rows.
        var signaturesByPath = await db.TrackedFiles
            .Where(r => projectedSigPaths.Contains(r.Key))
            .AsNoTracking()
            .ToListAsync();

        var signaturesByHashList = signaturesByHash
            .Select(r => new TrackedFileWithReason
            {
                Reason = InclusionReason.SignatureByHash,
                TrackedFile = r,
            }).ToList();

        result.AddRange(signaturesByHashList);

        var signaturesByPathList = signaturesByPath
            .Select(r => new TrackedFileWithReason
            {
                Reason = InclusionReason.SignatureByPath,
                TrackedFile = r,
            }).ToList();

        result.AddRange(signaturesByPathList);

        // For each collected file, the last hierarchy key is dropped, so only the keys above the
        // file remain; shared ancestors are requested once.
        var ancestorPaths = result
            .SelectMany(r =>
            {
                var keys = FileHelpers.HierarchyKeysFromComposed(r.TrackedFile.Key);
                return keys.Slice(0, keys.Count - 1);
            })
            .Distinct()
            .ToList();

        var ancestorsList = await db.TrackedFiles
            .Where(r => ancestorPaths.Contains(r.Key))
            .AsNoTracking()
            .ToListAsync();

        var ancestors = ancestorsList
            .Select(r => new TrackedFileWithReason
            {
                Reason = InclusionReason.Ancestor,
                TrackedFile = r,
            }).ToList();

        // DistinctBy keeps the first entry per Id, so the order of these AddRange calls sets
        // precedence: Document, then SignatureByHash, then SignatureByPath, then Ancestor.
        result.AddRange(ancestors);

        // Deduplicate into a new list of distinct items
        var deduplicatedResult = result.DistinctBy(x => x.TrackedFile.Id).ToList();

        // Enrich each object with file paths
        foreach (var item in deduplicatedResult)
        {
            var hierarchyKeys = FileHelpers.HierarchyKeysFromComposed(item.TrackedFile.Key);
            // Resetting the list means FilePaths holds only what this loop finds.
            item.FilePaths = [];

            // Process from shallowest to deepest
            foreach (var hierarchyKey in hierarchyKeys)
            {
                // Check if any item in the result list has this hierarchy key
                var matchingItem = deduplicatedResult.FirstOrDefault(r => r.TrackedFile.Key == hierarchyKey);

                // Stopping at the first missing level keeps FilePaths an unbroken chain from the
                // top; levels below a gap are not recorded even if they were found.
                if (matchingItem == null)
                {
                    // No file exists at this hierarchy level, stop processing
                    break;
                }

                // File exists, add its path to the current object's FilePaths
                item.FilePaths.Add(matchingItem.TrackedFile.Path);
            }
        }

        return deduplicatedResult;
    }
}
