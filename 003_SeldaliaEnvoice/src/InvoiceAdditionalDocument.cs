/*
 * Copies a parsed additional-document reference, together with its optional attachment, into the
 * invoice model.
 */
namespace Seldalia.Envoice;

public class InvoiceAdditionalDocument
{
    /// <summary>
    /// Never null after FromEbo. When InvoiceReferenceId.FromEbo returns null, Id becomes a
    /// reference whose Id is an empty string.
    /// </summary>
    public required InvoiceReferenceId Id { get; set; }

    public string TypeCode { get; set; }
    public string Description { get; set; }
    public string ExternalUrl { get; set; }
    
    /// <summary>
    /// Null when the parsed reference has no attachment. Otherwise it is a new object holding the
    /// four copied file fields.
    /// </summary>
    public InvoiceFileAttachment Attachment { get; set; }

    public static InvoiceAdditionalDocument FromEbo(EboDocumentReferenceWithAttachment ebo)
    {
        return new InvoiceAdditionalDocument
        {
            Id          = InvoiceReferenceId.FromEbo(ebo.Id) ?? new InvoiceReferenceId { Id = "" },
            Description = ebo.Description,
            ExternalUrl = ebo.ExternalUrl,
            TypeCode    = ebo.TypeCode,
            Attachment  = ebo.Attachment is null ? null : new InvoiceFileAttachment
            {
                FileName = ebo.Attachment.FileName,
                MimeType = ebo.Attachment.MimeType,
                Size     = ebo.Attachment.Size,
                FileKey  = ebo.Attachment.FileKey,
            },
        };
    }
}
