/*
 * Turns a mix of file and directory paths into a de-duplicated set of import targets, and parses
 * one candidate file's bytes into the matching envoice model. GetTargets keys each path by its
 * canonical form so that the first spelling of a file wins. ExtractXmlInfo detects the format,
 * maps it to a FileType and runs at most one parser. A parse failure is not thrown to the caller:
 * it sets HasError on the result, is logged, and the result is still returned.
 */
using Seldalia.Utilities;

namespace Seldalia.InspectorApi.Services;

public class ImportHelpers
{
    /// <summary>
    /// Upper bound for directory scans: callers can narrow it but not widen it, because their list
    /// is intersected with this set.
    /// </summary>
    public static readonly HashSet<string> AllowedExtensions = new(StringComparer.OrdinalIgnoreCase) { ".xml", ".zip" };

    public static HashSet<string> GetTargets(List<string> paths, List<string> allowedExtensions)
    {
        Dictionary<string, string> targets = new();

        // This is lazy and is re-evaluated for each file tested. Intersect without a comparer uses
        // the default case-sensitive string comparison, so a caller entry of ".XML" does not match
        // ".xml" here.
        IEnumerable<string> finalExtensions = allowedExtensions.Intersect(AllowedExtensions);

        foreach (string path in paths)
        {
            string key = FileHelpers.GetCanonicalPath(path);
            // Skips an input whose canonical form was already added, either directly or by an
            // earlier directory scan.
            if (targets.ContainsKey(key))
            {
                continue;
            }

            // An explicit file is taken whatever its extension. Paths that are neither a file nor
            // a directory are dropped without notice.
            if (File.Exists(path))
            {
                targets.Add(key, path);
                continue;
            }

            if (Directory.Exists(path))
            {
                foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories)
                    .Where(r => finalExtensions.Contains(r.GetCanonicalExtension()))
                    .ToList())
                {
                    // TryAdd keeps the earlier entry when the same file is reached through
                    // overlapping directories or was listed explicitly.
                    targets.TryAdd(FileHelpers.GetCanonicalPath(file), file);
                }
            }
        }

        // Returns the original path strings, not the canonical keys.
        return targets.Values.ToHashSet();
    }

    public static XmlExtracted ExtractXmlInfo(ImportFiles.CandidateFile candidate)
    {
        Guard.NotNull(candidate.Bytes);

        Seldalia.Envoice.EnvoiceFileFormat fileFormat = Seldalia.Envoice.EnvoiceFiles.GetFileFormat(candidate.Bytes);

        Data.FileType fileType = fileFormat switch
        {
            Seldalia.Envoice.EnvoiceFileFormat.Unknown => Data.FileType.Unknown,
            Seldalia.Envoice.EnvoiceFileFormat.UblInvoice => Data.FileType.UblInvoiceXml,
            Seldalia.Envoice.EnvoiceFileFormat.UblCreditNote => Data.FileType.UblCreditNoteXml,
            Seldalia.Envoice.EnvoiceFileFormat.CiiInvoice => Data.FileType.CiiInvoiceXml,
            Seldalia.Envoice.EnvoiceFileFormat.Reply => Data.FileType.ReplyXml,
            Seldalia.Envoice.EnvoiceFileFormat.Notice => Data.FileType.NoticeXml,
            Seldalia.Envoice.EnvoiceFileFormat.Signature => Data.FileType.SignatureXml,
            _ => Data.FileType.Unknown
        };

        XmlExtracted result = new()
        {
            FileType = fileType,
            FileFormat = fileFormat,
            ExtractionResult = new()
        };

        // The FileType values are distinct, so at most one extractor runs. Unknown and
        // CiiInvoiceXml run none and leave every extracted field null.
        Do(fileType == Data.FileType.UblInvoiceXml, res =>
            res.ExtractionResult.ExtractedInvoice = Seldalia.Envoice.EboParser.ParseInvoice(candidate.Bytes));

        Do(fileType == Data.FileType.UblCreditNoteXml, res =>
            res.ExtractionResult.ExtractedInvoice = Seldalia.Envoice.EboParser.ParseCreditNote(candidate.Bytes));

        Do(fileType == Data.FileType.SignatureXml, res =>
            res.ExtractionResult.ExtractedSignature = Seldalia.Envoice.XmlSignature.FromXml(candidate.Bytes));

        Do(fileType == Data.FileType.ReplyXml, res =>
            res.ExtractionResult.ExtractedReply = Seldalia.Envoice.EboReply.FromXml(candidate.Bytes));

        Do(fileType == Data.FileType.NoticeXml, res =>
            res.ExtractionResult.ExtractedNotice = Seldalia.Envoice.EboNotice.FromXml(candidate.Bytes));

        return result;
        // Captures result and candidate. An exception from the extractor sets HasError instead of
        // reaching the caller.
        void Do(bool condition, Action<XmlExtracted> extractor)
        {
            if (condition == false)
            {
                return;
            }
            try
            {
                extractor(result);
            }
            catch (Exception e)
            {
                result.ExtractionResult.HasError = true;
                Serilog.Log.Error(e, "Failed extracting from file, path: {Path}", string.Join("|", candidate.GetPaths()));
            }
        }
    }
}

public class XmlExtracted
{
    public Data.FileType FileType { get; set; }

    public Seldalia.Envoice.EnvoiceFileFormat FileFormat { get; set; }

    /// <summary>
    /// Excluded from Newtonsoft JSON output, so serializing keeps only the type and format. null!
    /// relies on ExtractXmlInfo always assigning it.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public ExtractionResult ExtractionResult { get; set; } = null!;
}

public class ExtractionResult
{
    public bool HasError { get; set; }

    public Seldalia.Envoice.EboInvoiceWithFiles? ExtractedInvoice { get; set; }

    public Seldalia.Envoice.XmlSignature? ExtractedSignature { get; set; }

    public Seldalia.Envoice.EboReply? ExtractedReply { get; set; }

    public Seldalia.Envoice.EboNotice? ExtractedNotice { get; set; }
}
