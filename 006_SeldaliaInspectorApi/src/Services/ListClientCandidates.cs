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
}

/// <summary>
/// Candidate client built from invoice parties. Key is the partner key used to track or ignore it.
/// </summary>
public class ClientCandidate
{
    public required string Name { get; set; }
    public required string Key { get; set; }
    public required string FiscalId { get; set; }
    public int InvoiceCount { get; set; }
}
