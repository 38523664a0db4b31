/*
 * Counts how often each party hash appears as seller or buyer across DocInvoices, then finds
 * registry party variants with those hashes whose key is neither tracked nor ignored. It groups
 * the variants by key and adds up their counts. The counting and filtering run in the database,
 * and the grouping runs in memory.
 */
using System.Runtime.CompilerServices;

using Seldalia.Envoice;
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class ListClientCandidates
{
    private InspectorDbContext ctx;

    public ListClientCandidates(InspectorDbContext db)
    {
        this.ctx = db;
    }

    /// <summary>
    /// Parties of the imported invoices, buyers and sellers, one per partner key, leaving out the keys already
    /// tracked or ignored. The most frequent come first.
    /// </summary>
    public async Task<List<ClientCandidate>> List()
    {
        // Seller and buyer hashes are combined before grouping. For example, a hash that is seller
        // on 3 invoices and buyer on 2 gets Count 5.
        var counts = await ctx.DocInvoices.Select(r => r.SellerHash)
            .Concat(ctx.DocInvoices.Select(r => r.BuyerHash))
            .GroupBy(r => r)
            .Select(r => new { Hash = r.Key, Count = r.Count() })
            .ToListAsync();
        var hashes = counts.Select(r => r.Hash).ToList();
        // These two are left as queries, so they compose into subqueries of the variants query
        // instead of being loaded.
        var trackedKeys = ctx.TrackedClients.Select(r => r.PartnerKey);
        var ignoredKeys = ctx.IgnoredClientCandidates.Select(r => r.Key);
        var variants = await ctx.RegistryPartyVariants
            .Where(r => hashes.Contains(r.Hash) && !trackedKeys.Contains(r.Key) && !ignoredKeys.Contains(r.Key))
            .ToListAsync();

        // Name and FiscalId come from the first variant in each group, in whatever order the query
        // returned them. counts.First always finds a match because the variants were filtered to
        // known hashes. For example, a key with variants of hashes counted 5 and 2 gets
        // InvoiceCount 7.
        return variants
            .GroupBy(r => r.Key)
            .Select(r => new ClientCandidate
            {
                Key = r.Key,
                Name = r.First().LegalName,
                FiscalId = r.First().FiscalId,
                InvoiceCount = r.Sum(x => counts.First(c => c.Hash == x.Hash).Count)
            })
            .OrderByDescending(r => r.InvoiceCount)
            .ToList();
    }
}

public class ClientCandidate
{
    public required string Name { get; set; }
    public required string Key { get; set; }
    public required string FiscalId { get; set; }
    public int InvoiceCount { get; set; }
}
