/*
 * Loads one invoice for display. It checks the stored invoice row, builds the parsing context from
 * the measurement, VATEX and country lookups, and maps the parsed document into an Invoice. When
 * the row records replies, it also attaches every reply aimed at the invoice's upload.
 */
using Seldalia.App.Catalogs;
using Seldalia.Envoice;
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class GetInvoiceDetails(
  ListMeasurements listMeasurements,
  ListVatexCodes listVatexCodes,
  ListCountries listCountries,
  GetParsedInvoice getParsedInvoice,
  InspectorDbContext db)
{
  public async Task<InvoiceMessageDetails> Get(long invoiceId)
  {
    var dbInv = await db.DocInvoices.AsNoTracking().Where(r => r.Id == invoiceId).FirstOrDefaultAsync();
    // A missing row is handed to Guard before any parsing work starts.
    Guard.NullEntity(dbInv, invoiceId);
    var measurement = await listMeasurements.ListAsDict();
    var vatexCodes = await listVatexCodes.ListAsDict();
    var countries = await listCountries.ListAsDict();
    // The three lookup dictionaries must be loaded before the factory is built, because the
    // mapping context draws its code tables from them.
    var invCtxFactory = new InvoiceBuilderCtxFactory(measurement, vatexCodes, countries);
    var parsedInvoice = await getParsedInvoice.Read(invoiceId);
    // A null parse result ends the call with an exception, so callers never get details without an
    // Invoice.
    if (parsedInvoice == null)
    {
      throw new Exception($"Failed reading invoice {invoiceId}");
    }
    // The context is built with an empty collection.
    var invoice = Invoice.FromEbo(invCtxFactory.Build([]), parsedInvoice.Invoice);
    var result = new InvoiceMessageDetails
    {
      Invoice = invoice,
      MessageId = invoiceId
    };

    // ReplyCount above zero skips the reply query for invoices with no replies, and a null
    // UploadId leaves nothing to match against.
    if (dbInv != null && dbInv.ReplyCount > 0 && dbInv.UploadId != null)
    {
      // Replies are linked by upload id, not by invoice id.
      var replies = await db.DocReplies.AsNoTracking().Where(r => r.TargetUploadId == dbInv.UploadId).ToListAsync();
      result.Replies = replies.Select(r =>
        new InvoiceReply { ReplyBody = r.ReplyBody, MessageId = r.Id, UploadDateTime = r.UploadDateTime }).ToList();
    }

    return result;
  }
}

/// <summary>
/// Replies defaults to an empty list, so callers can iterate it even when no replies were loaded.
/// </summary>
public class InvoiceMessageDetails
{
  public List<InvoiceReply> Replies { get; set; } = [];
  public required long MessageId { get; set; }
  public required Invoice Invoice { get; set; }
}

public class InvoiceReply
{
  public required long MessageId { get; set; }
  public required string ReplyBody { get; set; }
  public DateTime? UploadDateTime { get; set; }
}
