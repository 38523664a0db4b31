/*
 * Counts invoices matching the caller's filters by building the shared invoice query and running a
 * count in the database.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class GetInvoiceCount(InspectorDbContext db)
{
  public async Task<int> Get(InvoiceCompleteFilters payload)
  {
    // Only Filters, ClientId and ImportJobId are copied into a fresh filter object, and other
    // settings take their defaults.
    return await (await InvoiceQueryBuilder.Build(db, new InvoiceCompleteFilters { Filters = payload.Filters, ClientId = payload.ClientId, ImportJobId = payload.ImportJobId }))
      .Select(r => new { r.Invoice.DocumentCurrencyCode, r.Invoice.TaxTotal, r.Invoice.DocumentTotal, r.Invoice.PayableAmount, r.Invoice.LineTotal }).CountAsync();
  }
}
