/*
 * Produces a PDF for one stored invoice: it loads the invoice row and its stored document bytes,
 * hands both to the reporting process, and returns the result as a downloadable file. Credit notes
 * are sent with the credit note format, and every other document type is sent as an invoice.
 */
using Seldalia.Envoice;
using Seldalia.InspectorApi.Background;
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Dapper;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;
[Service]
public class RenderAnafInvoice
{
    private readonly AnafReportingProcess reportingProcess;
    private readonly ReadMessageDocumentBytes readMessageDocumentBytes;
    private readonly InspectorDbContext db;

    public RenderAnafInvoice(AnafReportingProcess reportingProcess, ReadMessageDocumentBytes readMessageDocumentBytes, InspectorDbContext db)
    {
        this.reportingProcess = reportingProcess;
        this.readMessageDocumentBytes = readMessageDocumentBytes;
        this.db = db;
    }

    public async Task<FileWithContent> Render(long invoiceId)
    {
        var msg = await db.DocInvoices.Where(r => r.Id == invoiceId).FirstOrDefaultAsync();
        Guard.NullEntity(msg, invoiceId);
        var invoice = await readMessageDocumentBytes.Read(invoiceId);

        var render = await reportingProcess.GenerateReport(new()
        {
            Content = invoice.Bytes,
            MessageFormat = msg.DocumentType == EboDocumentType.CreditNote ? EnvoiceMessageFormat.UblCreditNote : EnvoiceMessageFormat.UblInvoice,
            UploadId = msg.UploadId,
            DownloadId = msg.DownloadId,
            UploadDateUtc = msg.UploadDateTime,
            IssueId = invoiceId
        }, CancellationToken.None);
        // A failed render, or one that yields no file, ends in a plain exception naming the
        // invoice id.
        if (!render.IsSuccess || render.DownloadedFile == null)
            throw new Exception($"Failed generating report for inv {invoiceId}");
        // The upload id names the file when present, otherwise the sanitized document id is used;
        // upload id 123 gives 123.pdf.
        var fileName = msg.UploadId ?? FileUtils.SanitizeFileName(msg.DocumentId);
        return FileWithContent.Create(render.DownloadedFile.Content, fileName + ".pdf");
    }
}
