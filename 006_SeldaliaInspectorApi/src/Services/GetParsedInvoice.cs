/*
 * Reads a message's stored bytes, detects their format and parses them into an
 * EboInvoiceWithFiles. Only UBL invoices and UBL credit notes are accepted; any other detected
 * format throws before parsing.
 */
using Seldalia.Envoice;

namespace Seldalia.InspectorApi.Services;

[Service]
public class GetParsedInvoice
{
    private ReadMessageDocumentBytes _readMessageDocument;

    public GetParsedInvoice(ReadMessageDocumentBytes readMessageDocumentBytes)
    {
        _readMessageDocument = readMessageDocumentBytes;
    }

    public async Task<EboInvoiceWithFiles> Read(long invoiceId)
    {
        ReadMessageDocumentBytes.Result blob = await _readMessageDocument.Read(invoiceId);
        var format = EnvoiceFiles.GetMessageFormat(blob.Bytes);
        switch (format)
        {
            case EnvoiceMessageFormat.UblInvoice:
            case EnvoiceMessageFormat.UblCreditNote:
                break;
            default: throw new Exception($"unknown file type {format}");
        }

        var invoice = EboParser.ParseMessage(blob.Bytes, format);
        // A null parse result is turned into an exception, so callers never receive null.
        if (invoice == null) throw new Exception($"failed to parse msg");

        return invoice;
    }
}
