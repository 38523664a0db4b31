/*
 * Computes invoice statistics per document currency for a filtered set of invoices. Get passes the
 * filters to InvoiceQueryBuilder.Build, then groups the resulting query by currency in a single
 * ToListAsync call, counting invoices and taking min, max and sum of four amounts. It sorts the
 * groups in memory and adds up their counts into a grand total, returned in Response.
 */
using Seldalia.InspectorApi.Data;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Seldalia.InspectorApi.Services
{

    [Service]
    public class GetInvoiceStats {
        private InspectorDbContext db;
        public GetInvoiceStats(InspectorDbContext db) { this.db = db; }


        public async Task<Response> Get(InvoiceCompleteFilters payload) {


            IQueryable<InvoiceQueryEntry> q = await InvoiceQueryBuilder.Build(this.db, payload);


            // The projection keeps only the five columns that the grouping and aggregates read.
            List<InvoiceStatsByCurrency> statsByCurrency = await
                        q.Select(r => new {r.Invoice.DocumentCurrencyCode,
                                 r.Invoice.TaxTotal,
                                 r.Invoice.DocumentTotal,
                                 r.Invoice.PayableAmount,
                                 r.Invoice.LineTotal})
                         .GroupBy(r => r.DocumentCurrencyCode)
                         .Select(r => new InvoiceStatsByCurrency() {
                                Currency = r.Key,
                                Count = r.Count(),
                                Vat = new() { Min = r.Min(x => x.TaxTotal), Max = r.Max(x => x.TaxTotal), Total = r.Sum(x => x.TaxTotal) },
                                DocumentTotal = new() { Min = r.Min(x => x.DocumentTotal), Max = r.Max(x => x.DocumentTotal), Total = r.Sum(x => x.DocumentTotal) },
                                PayableAmount = new() { Min = r.Min(x => x.PayableAmount), Max = r.Max(x => x.PayableAmount), Total = r.Sum(x => x.PayableAmount) },
                                LineTotal = new() { Min = r.Min(x => x.LineTotal), Max = r.Max(x => x.LineTotal), Total = r.Sum(x => x.LineTotal) },
                            })
                         .ToListAsync();

            // Sorting happens in memory after the query has run, so that currencies with the most
            // invoices come first, for example EUR 40 before USD 12.
            List<InvoiceStatsByCurrency> ordered = statsByCurrency.OrderByDescending(r => r.Count).ToList();

            // Summing the group counts gives the number of filtered invoices, e.g. 40 + 12 = 52.
            // With no matching invoices the list is empty and the total is 0.
            return new Response {
                TotalCount = statsByCurrency.Sum(x => x.Count),
                StatsByCurrency = ordered,

            };
        }

        public class Response {
            public int TotalCount { get; set; }
            /// <summary>
            /// Starts as an empty list, so a Response is never created with a null list.
            /// </summary>
            public List<InvoiceStatsByCurrency> StatsByCurrency { get; set; } = [];

        }
    }

    public class InvoiceStatsByCurrency {
        public required string Currency { get; set; }
        public int Count { get; set; }

        public required InvoiceMeasureByCurrency Vat { get; set; }
        public required InvoiceMeasureByCurrency DocumentTotal { get; set; }
        public required InvoiceMeasureByCurrency LineTotal { get; set; }
        public required InvoiceMeasureByCurrency PayableAmount { get; set; }

    }
    /// <summary>
    /// Holds the smallest, largest and summed value of one amount across the invoices of one
    /// currency.
    /// </summary>
    public class InvoiceMeasureByCurrency {
        public double Min { get; set; }
        public double Max { get; set; }
        public double Total { get; set; }
    }

}
