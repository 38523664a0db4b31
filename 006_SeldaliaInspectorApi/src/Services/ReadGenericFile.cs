/*
 * GenericFileMeta says where a file comes from: an attachment embedded in an invoice message, a
 * tracked linked file, or a PDF rendered from a message. ReadGenericFile validates the meta and
 * sends it to the matching reader, and each reader returns a FileWithContent.
 * ReadInvoiceEmbedBytes loads the message bytes, accepts only UBL invoices and credit notes,
 * parses them and picks the embedded file by key.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Seldalia.Envoice;
using Seldalia.Utilities;
using HeyRed.Mime;
using static Seldalia.Utilities.EnumNotSupportedException;

namespace Seldalia.InspectorApi.Services;

public class FileWithContent
{
    public required byte[] Content { get; set; }
    public required string MimeType { get; set; }
    public required string FileName { get; set; }

    /// <summary>
    /// When no MIME type is given, it is looked up from the file name's extension, so "a.pdf" gives
    /// "application/pdf".
    /// </summary>
    public static FileWithContent Create(byte[] content, string fileName, string? mimeType = null)
    {
        return new FileWithContent
        {
            Content = content,
            FileName = fileName,
            MimeType = mimeType ?? MimeTypesMap.GetMimeType(fileName)
        };
    }
}

[Service]
public class ReadGenericFile
{
    private ReadInvoiceEmbedBytes readInvoiceEmbedBytes;
    private ReadTrackedFileBytes readTrackedFileBytes;
    private RenderAnafInvoice renderAnafInvoice;

    public ReadGenericFile(
        ReadInvoiceEmbedBytes readInvoiceEmbedBytes,
        ReadTrackedFileBytes readTrackedFileBytes,
        RenderAnafInvoice renderAnafInvoice)
    {
        this.readInvoiceEmbedBytes = readInvoiceEmbedBytes;
        this.readTrackedFileBytes = readTrackedFileBytes;
        this.renderAnafInvoice = renderAnafInvoice;
    }

    public async Task<FileWithContent> Read(GenericFileMeta fileMeta)
    {
        // Validate runs first because it makes sure the fields used with ! below are set for the
        // chosen source.
        fileMeta.Validate();
        switch (fileMeta.Source)
        {
            case GenericFileMeta.SourceType.Embedded:
                return await readInvoiceEmbedBytes.Read(fileMeta.MessageId!.Value, fileMeta.EmbeddedKey!);
            case GenericFileMeta.SourceType.Linked:
                return await readTrackedFileBytes.Read(fileMeta.TrackedFileId!.Value, true);
            case GenericFileMeta.SourceType.PdfGen:
                return await renderAnafInvoice.Render(fileMeta.MessageId!.Value);
            // An enum value outside the three cases is not rejected by Validate, and it fails here
            // instead.
            default:
                throw Create(fileMeta.Source);
        }
    }
}

public class GenericFileMeta
{
    public long? MessageId { get; set; }
    public string? EmbeddedKey { get; set; }
    public long? TrackedFileId { get; set; }
    public required SourceType Source { get; set; }

    /// <summary>
    /// Only these two factories exist. A PdfGen meta is built by setting Source and MessageId
    /// directly.
    /// </summary>
    public static GenericFileMeta CreateEmbedded(long messageId, string embeddedKey)
    {
        return new GenericFileMeta
        {
            Source = SourceType.Embedded,
            EmbeddedKey = embeddedKey,
            MessageId = messageId
        };
    }

    public static GenericFileMeta CreateLinked(long trackedFileId)
    {
        return new GenericFileMeta
        {
            Source = SourceType.Linked,
            TrackedFileId = trackedFileId
        };
    }

    /// <summary>
    /// Each source requires only its own fields and ignores the rest. For example, PdfGen needs
    /// only MessageId. A value outside the three cases passes without a check.
    /// </summary>
    public void Validate()
    {
        switch (Source)
        {
            case SourceType.Embedded:
                if (EmbeddedKey == null || MessageId == null)
                {
                    throw new Exception("Missing EmbeddedKey or MessageId for embedded file");
                }

                break;
            case SourceType.Linked:
                if (TrackedFileId == null)
                {
                    throw new Exception("Missing TrackedFileId for linked file");
                }

                break;
            case SourceType.PdfGen:
                if (MessageId == null)
                {
                    throw new Exception("Missing MessageId for pdf gen file");
                }

                break;
        }
    }

    public enum SourceType
    {
        Embedded,
        Linked,
        PdfGen
    }
}

[Service]
public class ReadInvoiceEmbedBytes
{
    private ReadMessageDocumentBytes readMessageDocumentBytes;

    public ReadInvoiceEmbedBytes(ReadMessageDocumentBytes readMessageDocumentBytes)
    {
        this.readMessageDocumentBytes = readMessageDocumentBytes;
    }

    /// <summary>
    /// invoiceId receives MessageId from ReadGenericFile.Read.
    /// </summary>
    public async Task<FileWithContent> Read(long invoiceId, string key)
    {
        var docAndAttachments = await readMessageDocumentBytes.Read(invoiceId);
        // The format is detected from the bytes themselves, and anything other than the two UBL
        // kinds throws.
        var msgFormat = EnvoiceFiles.GetMessageFormat(docAndAttachments.Bytes);

        switch (msgFormat)
        {
            case EnvoiceMessageFormat.UblInvoice:
            case EnvoiceMessageFormat.UblCreditNote:
                // noop
                break;
            default:
                throw new Exception($"unknown file type {msgFormat}");
        }

        // A null result from the parser is turned into an exception, so the code below always has
        // a message.
        var msg = EboParser.ParseMessage(docAndAttachments.Bytes, msgFormat);
        if (msg == null)
        {
            throw new Exception($"failed to parse msg");
        }

        // When several embedded files share a key, the first one wins. Guard.NullEntity is the
        // check that the "Null checked" notes below refer to.
        var attachment = msg.EmbeddedFiles.Where(r => r.Key == key).FirstOrDefault();
        Guard.NullEntity(attachment, key);

        return new FileWithContent
        {
            Content = attachment.Content, // Null checked
            FileName = attachment.FileName,  // Null checked
            MimeType = attachment.MimeType
        };
    }
}
