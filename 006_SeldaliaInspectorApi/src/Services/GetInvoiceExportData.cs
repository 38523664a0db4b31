/*
 * Collects the ids of all invoices matching the export filters. The ids come straight from the
 * shared invoice query, with duplicates removed.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class GetInvoiceExportData(InspectorDbContext db)
{
  public async Task<Response> Get(InvoiceCompleteFilters payload)
  {
    // Distinct collapses repeated ids when the built query returns more than one row per invoice.
    var messageIds = await (await InvoiceQueryBuilder.Build(db, payload)).Select(r => r.Invoice.Id)
      .Distinct()
      .ToListAsync();
    return new Response { MessageIds = messageIds };
  }

  public class Response
  {
    public List<long> MessageIds { get; set; } = [];
  }
}
