/*
 * Metadata for an attached file, which is referred to by FileKey.
 */
namespace Seldalia.Envoice;

public class InvoiceFileAttachment
{
    public required string MimeType { get; set; }
    public required string FileName { get; set; }
    public          int    Size     { get; set; }
    public required string FileKey  { get; set; }
}
