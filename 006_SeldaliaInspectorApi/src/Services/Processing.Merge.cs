/*
 * Merges one batch of staged scan results, chosen by a correlation id, into the permanent SQLite
 * tables within a single transaction. Merge records a new import job, then runs
 * GenerateInstructions, ApplyInstructions, FillGroup and Cleanup in that order. Each step reads
 * what the previous one wrote: diff rows drive the tracked-file changes, and the resulting tracked
 * ids drive the job's file and message links. All steps share the one injected context and its
 * open transaction. After commit, planner statistics are refreshed, and a failure there is only
 * logged.
 */
using Seldalia.InspectorApi.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace Seldalia.InspectorApi.Services;

[Service]
public class MergeStagedFiles(InspectorDbContext db) {
   /// <summary>
   /// Returns the id of the import job created for this batch. Any exception before CommitAsync
   /// leaves the transaction uncommitted, so disposing it in the finally block rolls back the job
   /// row and every merge step.
   /// </summary>
   public async Task<long> Merge(Guid correlationId, CancellationToken ct) {
        var tran = await db.Database.BeginTransactionAsync(ct);

        try {
            // Deleted tracked files are still named by this batch's diff rows until Cleanup removes them, so
            // foreign keys are checked at commit.
            await db.Database.ExecuteSqlRawAsync("PRAGMA defer_foreign_keys = ON;", ct);

            // The job row is saved first so that its generated id exists before FillGroup needs
            // it. It is saved inside the transaction, so it disappears if a later step fails.
            var group = db.ImportJobs.Add(new DbImportJob {
                SavedAt = DateTime.UtcNow
            });

            await db.SaveChangesAsync(ct);

            // Both counts are taken before any rows move, so they describe the batch size against
            // the table as it was.
            var stagingCount = await db.StagingFiles.Where(r => r.CorrelationId == correlationId).CountAsync(ct);
            var existingFiles = await db.TrackedFiles.CountAsync(ct);

            // The multiplication by 1.0 forces floating-point division; integer division would
            // almost always give 0. Example: with 10000 tracked files, 2500 staged gives 0.25, so
            // a vacuum runs, while 2000 staged gives exactly 0.2, which is not greater, so none
            // runs. With an empty table, the ratio is skipped and more than 1000 staged rows
            // triggers a vacuum.
            bool shouldVacuum = existingFiles == 0 ? stagingCount > 1000 : stagingCount / (existingFiles * 1.0) > 0.2;
            var groupId = group.Entity.Id;

            // The order is required: diff rows must exist before they are applied, and master ids
            // must be filled before the job's files are linked. Cleanup removes the diff rows that
            // the deferred foreign keys would otherwise reject at commit.
            await Telemetry.Track("gen instr", async () => await GenerateInstructions(correlationId, ct));
            await Telemetry.Track("apply instr", async () => await ApplyInstructions(correlationId, ct));
            await Telemetry.Track("create group files", async () => await FillGroup(correlationId, groupId, ct));
            await Telemetry.Track("cleanup", async () => await Cleanup(correlationId, ct));

            // Statistics run only after commit because SQLite refuses VACUUM inside a transaction.
            // Because the merged data is already durable by then, a stats failure is caught and
            // logged instead of failing the merge.
            await tran.CommitAsync();

            try {
                await Telemetry.Track("update stats", async () => await UpdateStats(shouldVacuum));
            } catch (Exception ex) {
                Serilog.Log.Error(ex, "Failed stats update");
            }

            return groupId;
        } finally {
            if (tran != null)
                await tran.DisposeAsync();
        }
    }

    /// <summary>
    /// Rebuilds this batch's diff rows from scratch. The leading delete keeps a rerun for the same
    /// correlation id from duplicating them.
    /// </summary>
    public async Task GenerateInstructions(Guid correlationId, CancellationToken ct) {
        await Telemetry.Track("delete existing", async () =>
                              await db.StagingFileDiffs.Where(r => r.CorrelationId == correlationId)
                                                       .ExecuteDeleteAsync());

        Marker.Properties<DbStagingFile>(x => [x.CorrelationId, x.Depth, x.Hash, x.Id, x.Key]);
        Marker.Properties<DbStagingFileDiff>(s => [s.CorrelationId, s.Depth, s.Status, s.StagingFileId, s.MasterFileId]);
        Marker.Properties<DbTrackedFile>(t => [t.Id, t.Hash, t.Key]);

        // Each staged file is matched to a tracked file by key. With no match it is Created and
        // its master id is NULL; with a match but a different hash it is Edited; otherwise it is
        // Unchanged. Unchanged rows are kept because FillGroup links them to the job too.
        await Telemetry.Track("created/edited", async () =>
            await db.Database.ExecuteSqlInterpolatedAsync($"""
        INSERT INTO staging_file_diff (
           correlation_id, depth,
           status,
           staging_file_id, master_file_id
        )
        SELECT
            s.correlation_id, s.depth,
            CASE
                WHEN t.id IS NULL THEN {ComparedFileStatus.Created}
                WHEN t.hash != s.hash THEN {ComparedFileStatus.Edited}
                ELSE {ComparedFileStatus.Unchanged}
            END as Status,
            s.id as StagingFileId, t.id as MasterFileId
        FROM staging_file s
        LEFT JOIN tracked_file t ON s.key = t.key
        WHERE s.correlation_id = {correlationId}
""", ct));

        Marker.Properties<DbStagingFileDiff>(x => [x.CorrelationId, x.Depth, x.Status, x.StagingFileId, x.MasterFileId]);
        Marker.Properties<DbTrackedFile>(t => [t.Depth, t.Id, t.RootKey, t.Key]);
        Marker.Properties<DbStagingFile>(s => [s.RootKey, s.CorrelationId, s.Depth, s.Key, s.Id]);

        // A tracked file is marked Deleted only if this batch rescanned its root (a staged depth-0
        // row with the same root key) and no staged row has its key. Roots absent from the batch
        // are left alone, and depth 0 is excluded, so a root itself is never deleted. DISTINCT
        // collapses the duplicates that several depth-0 staged rows sharing one root key would
        // produce.
        await Telemetry.Track("delete", async () =>
            await db.Database.ExecuteSqlInterpolatedAsync($"""
    INSERT INTO staging_file_diff (
        correlation_id, depth, status,
        staging_file_id, master_file_id
    )
    SELECT DISTINCT
        {correlationId}, t.depth, {ComparedFileStatus.Deleted} as status,
        NULL as staging_file_id, t.id as master_file_id
    FROM tracked_file t
    JOIN staging_file s1 ON s1.root_key = t.root_key
        AND s1.correlation_id = {correlationId}
        AND s1.depth = 0
    LEFT JOIN staging_file s2 ON s2.key = t.key
        AND s2.correlation_id = {correlationId}
    WHERE t.depth > 0
    AND s2.id IS NULL;
""", ct));
    }

    public async Task ApplyInstructions(Guid correlationId, CancellationToken ct) {
        Marker.Properties<DbTrackedFile>(x => [x.Depth, x.Path, x.RootKey, x.Hash, x.Size, x.LastWrite]);
        Marker.Properties<DbStagingFile>(s => [s.Depth, s.Path, s.RootKey, s.Key, s.Hash, s.Size, s.Id, s.LastWriteTime]);
        Marker.Properties<DbStagingFileDiff>(d => [d.StagingFileId, d.CorrelationId, d.Status]);
        await db.Database.ExecuteSqlInterpolatedAsync($"""
    INSERT INTO tracked_file (depth, path, root_key, key, hash, size, last_write)
    SELECT s.depth, s.path, s.root_key, s.key, s.hash, s.size, s.last_write_time
    FROM staging_file s
    JOIN staging_file_diff d ON d.staging_file_id = s.id
    WHERE d.correlation_id = {correlationId}
       AND d.status = {ComparedFileStatus.Created};
""", ct);

        Marker.Properties<DbStagingFileDiff>(sfd => [sfd.MasterFileId, sfd.StagingFileId, sfd.Status, sfd.CorrelationId]);
        Marker.Properties<DbStagingFile>(sf => [sf.Key, sf.CorrelationId, sf.Id]);
        Marker.Properties<DbTrackedFile>(tf => [tf.Key]);
        // Created diff rows still have NULL master ids after the insert above. This joins by key
        // to store the new tracked ids, which FillGroup requires because it skips rows with a NULL
        // master id.
        await db.Database.ExecuteSqlInterpolatedAsync($"""
    UPDATE staging_file_diff AS sfd
    SET master_file_id = tf.id
    FROM staging_file sf
    JOIN tracked_file tf ON sf.key = tf.key
    WHERE sfd.correlation_id = sf.correlation_id AND sfd.staging_file_id = sf.id
        AND sfd.status == {ComparedFileStatus.Created} AND sfd.correlation_id = {correlationId}
""", ct);

        Marker.Properties<DbTrackedFile>(tf => [tf.Id, tf.Hash, tf.Size, tf.LastWrite]);
        Marker.Properties<DbStagingFileDiff>(sfd => [sfd.StagingFileId, sfd.CorrelationId, sfd.MasterFileId, sfd.Status]);
        Marker.Properties<DbStagingFile>(sf => [sf.Id, sf.CorrelationId, sf.Hash, sf.Size, sf.LastWriteTime]);
        // Edited rows overwrite the content fields of the existing tracked file. Its id stays the
        // same, so earlier job links remain valid.
        await db.Database.ExecuteSqlInterpolatedAsync($"""
    UPDATE tracked_file AS tf
    SET hash = sf.hash, size = sf.size, last_write = sf.last_write_time
    FROM staging_file_diff sfd
    JOIN staging_file sf ON sfd.staging_file_id = sf.id AND sfd.correlation_id = sf.correlation_id
    WHERE tf.id = sfd.master_file_id AND sfd.status = {ComparedFileStatus.Edited} AND sfd.correlation_id = {correlationId}
""", ct);

        Marker.Properties<DbTrackedFile>(x => [x.Id]);
        Marker.Properties<DbTrackedFile>(tf => [tf.Id]);
        Marker.Properties<DbStagingFileDiff>(sfd => [sfd.MasterFileId, sfd.Status, sfd.CorrelationId]);
        // The diff rows still reference these ids until Cleanup, which is why foreign keys are
        // deferred in Merge.
        await db.Database.ExecuteSqlInterpolatedAsync($"""
    DELETE FROM tracked_file
    WHERE id in (
        SELECT tf.id FROM tracked_file tf
        JOIN staging_file_diff sfd on tf.id = sfd.master_file_id
        WHERE sfd.status = {ComparedFileStatus.Deleted} AND sfd.correlation_id = {correlationId}
    )
""", ct);


        Marker.Properties<IMessageTemplate>(x => [x.DocHash, x.CreatedAt, x.MessageType, x.FileFormat, x.UploadId, x.DownloadId, x.UploadDateTime, x.UploadDate]);
        Marker.Properties<IInvoiceBaseTemplate>(x => [x.DocumentId, x.IssueDate, x.DueDate, x.VatSheetSelectionDate, x.DocumentType, x.DocumentCurrencyCode]);
        Marker.Properties<IInvoiceBaseTemplate>(x => [x.LineCount, x.LineTotal, x.TaxTotal, x.DocumentTotal, x.PayableAmount, x.PrepaidAmount, x.EmbeddedFilesCount]);
        Marker.Properties<DbStagingMessage>(x => [x.CorrelationId]);
        Marker.Properties<DbSpvDocInvoice>(x => [x.SellerHash, x.BuyerHash, x.EmbeddedFiles, x.ReplyCount]);
        Marker.Properties<DbStagingInvoice>(x => [x.SellerHash, x.BuyerHash, x.EmbeddedFilesJson]);
        Marker.Properties<DbSpvDocReply>(x => [x.ReplyBody, x.TargetUploadId]);
        Marker.Properties<DbStagingReply>(x => [x.ReplyBody, x.TargetUploadId]);
        // Staged messages are copied into the permanent table. When a doc_hash already exists, the
        // existing row wins and the staged one is dropped. reply_count is inserted as 0 and
        // recomputed by the statements below.
        await db.Database.ExecuteSqlInterpolatedAsync($"""
    INSERT INTO spv_message (
       -- base
       doc_hash, created_at, message_type, file_format,
       upload_id, download_id, upload_date_time, upload_date,
       -- invoice
       document_id, issue_date, due_date, vat_sheet_selection_date,
       document_type, document_currency_code, seller_hash,
       buyer_hash, line_count, line_total, tax_total,
       document_total, payable_amount, prepaid_amount, embedded_files_count,
       embedded_files, reply_count,
       -- reply
       reply_body, target_upload_id,
       -- notice
       embedded_upload_id, embedded_uploader_fiscal_id, uploader_key, error_summary
    )
    SELECT
        -- base
        sm.doc_hash, sm.created_at, sm.message_type, sm.file_format,
        sm.upload_id, sm.download_id, sm.upload_date_time, sm.upload_date,
        -- invoice
        sm.document_id, sm.issue_date, sm.due_date, sm.vat_sheet_selection_date,
        sm.document_type, sm.document_currency_code, sm.seller_hash,
        sm.buyer_hash, sm.line_count, sm.line_total, sm.tax_total,
        sm.document_total, sm.payable_amount, sm.prepaid_amount, sm.embedded_files_count,
        sm.embedded_files_json, 0 as reply_count,
        -- reply
        sm.reply_body, sm.target_upload_id,
        --notice
        sm.embedded_upload_id, embedded_uploader_fiscal_id, uploader_key, error_summary
    FROM staging_message sm
    WHERE sm.correlation_id = {correlationId}
    ON CONFLICT(doc_hash) DO NOTHING
""", ct);

        Marker.Properties<DbSpvSignature>(x => [x.Hash, x.DocHash, x.IsValidEnvelope, x.CertThumb, x.CreatedAt]);
        Marker.Properties<DbStagingSignature>(x => [x.Hash, x.DocHash, x.IsValidEnvelope, x.CertThumb, x.CreatedAt, x.CorrelationId]);
        // Signatures are deduplicated by their own hash in the same way, so an existing signature
        // row is never replaced.
        await db.Database.ExecuteSqlInterpolatedAsync($"""
    INSERT INTO spv_signature (hash, doc_hash, is_valid_envelope, cert_thumb, created_at)
    SELECT
        ss.hash, ss.doc_hash, ss.is_valid_envelope, ss.cert_thumb, ss.created_at
    FROM staging_signature ss
    WHERE ss.correlation_id = {correlationId}
    ON CONFLICT(hash) DO NOTHING
""", ct);

        Marker.Properties<DbSpvDocInvoice>(x => [x.ReplyCount]);
        // Every message across the whole table is reset, not just those in this batch. This is
        // needed because the recount below touches only messages that have at least one reply, so
        // without the reset a stale count would survive.
        await db.Database.ExecuteSqlInterpolatedAsync($"""
    UPDATE spv_message SET reply_count = 0
""", ct);

        Marker.Properties<DbSpvDocInvoice>(spm => [spm.ReplyCount, spm.UploadId]);
        Marker.Properties<DbSpvDocReply>(spin => [spin.TargetUploadId, spin.Id, spin.MessageType]);
        // Reply messages are counted per target upload id and the count is written to the message
        // with that upload id. Example: three replies whose target_upload_id is 42 set reply_count
        // to 3 on the message whose upload_id is 42.
        await db.Database.ExecuteSqlInterpolatedAsync($"""
UPDATE spv_message as spm
SET reply_count = stt.reply_count
FROM (
    SELECT spin.target_upload_id, count(spin.id) as reply_count
    FROM spv_message spin
    WHERE spin.message_type = {MessageType.Reply} AND target_upload_id is not null
    GROUP BY target_upload_id
) stt
WHERE spm.upload_id = stt.target_upload_id
""", ct);
    }

    /// <summary>
    /// Links the new import job to this batch's files, messages and file errors. It must run after
    /// ApplyInstructions so that the hashes and master ids are final.
    /// </summary>
    public async Task FillGroup(Guid correlationId, long importJobId, CancellationToken ct) {
        Marker.Properties<DbImportJobFile>(x => [x.FileHash, x.TrackedFileId, x.ImportJobId]);
        Marker.Properties<DbStagingFileDiff>(sfd => [sfd.CorrelationId, sfd.MasterFileId, sfd.Status]);
        Marker.Properties<DbTrackedFile>(tf => [tf.Id, tf.Hash]);
        // One link is created per non-deleted diff row, including Unchanged ones, using the
        // tracked file's current hash, which already reflects any edits.
        await db.Database.ExecuteSqlInterpolatedAsync($"""
    INSERT INTO import_job_file (file_hash, tracked_file_id, import_job_id)
    SELECT tf.hash, tf.id, {importJobId}
    FROM staging_file_diff sfd
    JOIN tracked_file tf ON sfd.master_file_id = tf.id
    WHERE sfd.correlation_id = {correlationId}
      AND sfd.master_file_id IS NOT NULL
      AND sfd.status != {ComparedFileStatus.Deleted}
""", ct);

        Marker.Properties<DbImportJobMessage>(x => [x.ImportJobId, x.MessageId]);
        Marker.Properties<DbImportJobFile>(tgf => [tgf.FileHash, tgf.ImportJobId]);
        Marker.Properties<DbSpvMessage>(msg => [msg.DocHash, msg.Id]);
        // Messages are linked through a file hash equal to their doc_hash. DISTINCT keeps a
        // message linked only once when several of the job's files share that hash.
        await db.Database.ExecuteSqlInterpolatedAsync($"""
    INSERT INTO import_job_message (import_job_id, message_id)
    SELECT {importJobId}, id
    FROM (
        SELECT DISTINCT msg.id as id
        FROM import_job_file tgf
        JOIN spv_message msg ON tgf.file_hash = msg.doc_hash
        WHERE tgf.import_job_id = {importJobId}
    )
""", ct);

        Marker.Properties<DbImportJobFileError>(x => [x.ImportJobId, x.ErrorType, x.Key, x.Depth, x.Path, x.PathListJson, x.Hash, x.Size, x.FileType]);
        Marker.Properties<DbStagingFileError>(x => [x.ErrorType, x.Key, x.Depth, x.Path, x.PathListJson, x.Hash, x.Size, x.FileType]);
        await db.Database.ExecuteSqlInterpolatedAsync($"""
    INSERT INTO import_job_file_error (import_job_id, error_type, key, depth, path, path_list_json, hash, size, file_type)
    SELECT {importJobId}, error_type, key, depth, path, path_list_json, hash, size, file_type
    FROM staging_file_error sfe
    WHERE sfe.correlation_id = {correlationId}
""", ct);
    }

    /// <summary>
    /// Deletes every staged row for this batch. Diff rows go first because they reference staging
    /// files and deleted tracked files, which lets the deferred foreign-key check pass at commit.
    /// </summary>
    public async Task Cleanup(Guid correlationId, CancellationToken ct) {
        await db.StagingFileDiffs.Where(r => r.CorrelationId == correlationId).ExecuteDeleteAsync(ct);
        await db.StagingMessages.Where(r => r.CorrelationId == correlationId).ExecuteDeleteAsync(ct);
        await db.StagingFiles.Where(r => r.CorrelationId == correlationId).ExecuteDeleteAsync(ct);
        await db.StagingSignatures.Where(r => r.CorrelationId == correlationId).ExecuteDeleteAsync(ct);
        await db.StagingFileErrors.Where(r => r.CorrelationId == correlationId).ExecuteDeleteAsync(ct);
    }

    /// <summary>
    /// ANALYZE refreshes the query planner's statistics. VACUUM rewrites the database file and runs
    /// only when Merge judged the batch large relative to the existing data.
    /// </summary>
    public async Task UpdateStats(bool shouldVacuum) {
        await db.Database.ExecuteSqlRawAsync("ANALYZE");
        if (shouldVacuum) {
            await db.Database.ExecuteSqlRawAsync("VACUUM");
        }
    }
}
