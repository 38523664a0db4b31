/*
 * Gathers the files to show for one message into a flat Files list plus category trees whose
 * entries point back to those files by Key. An invoice message first contributes its embedded
 * attachments as one flat category. Files that ListLinkedFiles reports for the message then form a
 * second category, nested by splitting each key into parts. The default selection comes from the
 * attachments if there are any, otherwise from the linked files, and may stay null.
 */
using System.IO;
using Seldalia.Envoice;
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class ListMessageFiles(InspectorDbContext db, ListLinkedFiles linkedFiles) {
    public class Result {
        public string? DefaultSelectionKey { get; set; }
        public List<File> Files { get; set; } = new();
        public List<FileCategory> Categories { get; set; } = new();
    }

    /// <summary>
    /// Merges the two partial results in a fixed order: invoice attachments come before linked
    /// files in both lists, and the linked default is used only when the invoice step gave none.
    /// </summary>
    public async Task<Result> List(long messageId) {
        var docMessage = await db.Messages
            .Where(r => r.Id == messageId)
            .AsNoTracking()
            .FirstOrDefaultAsync();
        Guard.NullEntity(docMessage, messageId);

        var res = new Result() {
            DefaultSelectionKey = null
        };

        // Runs before the linked step on purpose, so its first attachment's key takes precedence
        // through the ??= below; swapping the calls would change which file is preselected.
        var invoice = await GetInvoiceResult(docMessage);
        if (invoice != null) {
            res.Categories.AddRange(invoice.Categories);
            res.Files.AddRange(invoice.Files);
            res.DefaultSelectionKey = invoice.DefaultSelectionKey;
        }

        var linked = await GetLinkedResult(docMessage);
        if (linked != null) {
            res.Categories.AddRange(linked.Categories);
            res.Files.AddRange(linked.Files);
            res.DefaultSelectionKey ??= linked.DefaultSelectionKey;
        }

        return res;
    }

    private async Task<Result?> GetInvoiceResult(DbSpvMessage message) {
        // Any message type other than Invoice yields no attachment category at all.
        if (message.MessageType != MessageType.Invoice) return null;
			
        var embeddedFiles = await db.DocInvoices
            .Where(r => r.Id == message.Id)
            .Select(r => r.EmbeddedFiles)
            .AsNoTracking()
            .FirstOrDefaultAsync();
        // A missing row or an empty collection returns null, so no empty "Atașamente" category is
        // produced.
        if (embeddedFiles == null || !embeddedFiles.Any()) return null;

        var res = new Result();

        var embeddedFilesOut = embeddedFiles
            .Select(r => {
                var extension = FileHelpers.GetCanonicalExtension(r.FileName);

                return new File() {
                    Key = r.Key,
                    FilePaths = [],
                    FileName = r.FileName,
                    MimeType = r.MimeType,
                    Size = r.Size,
                    Extension = extension,
                    IsSafeToOpen = EboMimeType.IsSafeExtension(r.MimeType, extension),
                    ReaderInfo = GenericFileMeta.CreateEmbedded(message.Id, r.Key),
                };
            })
            .ToList();

        res.Files.AddRange(embeddedFilesOut);

        res.Categories.Add(new FileCategory() {
            Name = "Atașamente",
            Entries = embeddedFilesOut.Select(r => new FileCategoryEntry() {
                Key = r.Key,
                Children = [],
            }).ToList(),
        });

        // The first attachment in stored order becomes the default; the list is non-empty here, so
        // the key is set.
        res.DefaultSelectionKey = embeddedFilesOut.FirstOrDefault()?.Key;

        return res;
    }

    private async Task<Result?> GetLinkedResult(DbSpvMessage message) {
        var trackedFiles = await Telemetry.Track(
            "GetAllTrackedFiles",
            () => linkedFiles.List(message));
        // With no linked files the whole second category is omitted.
        if (!trackedFiles.Any()) return null;

        // Each tracked file is placed in the trie under the parts of its split key, so files whose
        // keys extend another file's key can be listed under it.
        var itemTrie = TrieMap.Build(trackedFiles, x => FileHelpers.SplitKey(x.TrackedFile.Key));

        // Generate the actual result
        var res = new Result();

        var linkedFilesCategory = res.Categories.AddGet(new FileCategory() {
            Name = "Alte fișiere",
            Entries = [],
        });

        foreach (var file in itemTrie.GetRootItems()) {
            linkedFilesCategory.Entries.Add(DfsHelper(file));
        }

        return res;

        // Depth-first walk that builds the entry tree and, as a side effect, appends each visited
        // file to res.Files, so Files ends up in pre-order: parent before its children, roots in
        // the order the trie returns them.
        FileCategoryEntry DfsHelper(ListLinkedFiles.TrackedFileWithReason file) {
            var curEntry = new FileCategoryEntry() {
                Key = file.TrackedFile.Key,
                Children = []
            };

            var keyParts = FileHelpers.SplitKey(file.TrackedFile.Key);
            var children = itemTrie.GetPrefixChildren(keyParts);

            var extension = FileHelpers.GetCanonicalExtension(file.TrackedFile.Path);
            // DirectPath is filled only when Depth is 0, and only .xml and .zip get a MIME type;
            // any other extension gets an empty string.
            res.Files.Add(new File() {
                Key = file.TrackedFile.Key,
                FilePaths = file.FilePaths,
                FileName = Path.GetFileName(file.TrackedFile.Path),
                DirectPath = file.TrackedFile.Depth == 0 ? file.TrackedFile.Path : null,
                Extension = extension,
                MimeType = extension switch {
                    ".xml" => KnownMimeTypes.Xml,
                    ".zip" => KnownMimeTypes.Zip,
                    _ => "",
                },
                IsSafeToOpen = true,
                Size = file.TrackedFile.Size,
                ReaderInfo = GenericFileMeta.CreateLinked(file.TrackedFile.Id),
            });

            // Only the first SignatureByHash file met in pre-order becomes the default, and only
            // when nothing set one earlier in this walk.
            if (file.Reason == ListLinkedFiles.InclusionReason.SignatureByHash) {
                res.DefaultSelectionKey ??= file.TrackedFile.Key;
            }

            foreach (var child in children) {
                curEntry.Children.Add(DfsHelper(child));
            }

            return curEntry;
        }
    }

    public class FileCategory {
        public required string Name { get; set; }
        public required List<FileCategoryEntry> Entries { get; set; }
    }

    public class FileCategoryEntry {
        public required string Key { get; set; }
        public required List<FileCategoryEntry> Children { get; set; }
    }

    public class File {
        public required string Key { get; set; }
        public string? DirectPath { get; set; }

        public required GenericFileMeta ReaderInfo { get; set; }
        public required bool IsSafeToOpen { get; set; }

        public required List<string> FilePaths { get; set; }
        public required string FileName { get; set; }
        public required string Extension { get; set; }
        public required string MimeType { get; set; }
        public required long Size { get; set; }
    }
}
