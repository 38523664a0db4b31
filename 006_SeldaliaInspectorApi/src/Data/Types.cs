using System.IO.Compression;
using Seldalia.Envoice;
using Seldalia.InspectorApi.Data;
using Seldalia.InspectorApi.Services;
using Seldalia.Utilities;
using ZiggyCreatures.Caching.Fusion;
using CompressionLevel = System.IO.Compression.CompressionLevel;

namespace Seldalia.InspectorApi.Data;

/// <summary>
///     Invoice document fields that are different in imported and created documents
/// </summary>
public interface IInvoiceBaseTemplate
{
    /// <summary>
    /// Identifier of the invoice document itself, as distinct from the content hash used as a
    /// message key.
    /// </summary>
    string DocumentId { get; set; }
    DateOnly IssueDate { get; set; }
    DateOnly? DueDate { get; set; }
    DateOnly? VatSheetSelectionDate { get; set; }
    EboDocumentType DocumentType { get; set; }
    string DocumentCurrencyCode { get; set; }
    int LineCount { get; set; }

    /// <summary>
    /// Amounts are stored as double, so totals may carry binary rounding; compare them with a
    /// tolerance rather than exact equality.
    /// </summary>
    double LineTotal { get; set; }
    double TaxTotal { get; set; }
    double DocumentTotal { get; set; }

    double PayableAmount { get; set; }
    double PrepaidAmount { get; set; }
    /// <summary>
    /// Count kept alongside the linked embedded file list, so the two must be updated together.
    /// </summary>
    int EmbeddedFilesCount { get; set; }
}

/// <summary>
///     Invoice document fields that have different types in imported and created documents
/// </summary>
public interface IInvoiceLinksTemplate
{
    DbRegistryPartyVariant Seller { get; set; }
    DbRegistryPartyVariant Buyer { get; set; }
    List<InvoiceEmbeddedFile> EmbeddedFiles { get; set; }
}

public interface IMessageTemplate
{
    string DocHash { get; set; }
    DateTime CreatedAt { get; set; }
    MessageType MessageType { get; set; }
    EnvoiceFileFormat FileFormat { get; set; }
    string? UploadId { get; set; }
    string? DownloadId { get; set; }
    DateTime? UploadDateTime { get; set; }
    /// <summary>
    /// Date-only copy of UploadDateTime, kept so lookups by day need no time conversion.
    /// </summary>
    DateOnly? UploadDate { get; set; }
}

public interface ISignatureTemplate
{
    string Hash { get; set; }
    string DocHash { get; set; }
    bool IsValidEnvelope { get; set; }
    string? CertThumb { get; set; }
    DateTime CreatedAt { get; set; }
}

/// <summary>
/// Explicit values are set because the numbers are what gets stored; renumbering would misread
/// existing rows.
/// </summary>
[DbEnum]
public enum MessageType
{
    Invoice = 1,
    Reply = 2,
    Notice = 3
}

/// <summary>
/// Stored numerically, so existing members must keep their values and new formats need new numbers.
/// </summary>
[DbEnum]
public enum StorageFormat
{
    /// <summary>
    ///     Includes signature, maximum compatibility, largest file size
    /// </summary>
    Raw = 0,

    /// <summary>
    ///     Does not include signature either because source file did not have it or because signature was removed,
    ///     maximum size compatibility, decent file size
    /// </summary>
    Brotli0 = 1
}

[DbEnum]
public enum KnownCertificateSource
{
    Unknown = 0,
    BuiltIn = 1
}

/// <summary>
/// These strings are setting keys; renaming one orphans values already saved under the old name.
/// </summary>
public static class KnownSettingKey
{
    public const string InstallId = "InstallId";
    public const string InstallDate = "InstallDate";

    public static class Onboarding
    {
        public const string LastAdShow = "LastAdShow";
        public const string AcceptedTerms = "AcceptedTerms";
        public const string ViewedWelcome = "ViewedWelcome";
        public const string ViewedImportSuggestions = "ViewedImportSuggestions";
    }
}
