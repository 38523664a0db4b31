/*
 * Validates a name and fiscal id, derives a partner key with InvoiceParty.MakeKey, rejects a key
 * that is already tracked, and otherwise inserts a DbTrackedClient. Each outcome is returned as a
 * Status in the Result rather than thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Seldalia.Envoice;
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class AddTrackedClient
{
    private InspectorDbContext db;

    public AddTrackedClient(InspectorDbContext db)
    {
        this.db = db;
    }

    public async Task<Result> Add(Payload payload)
    {
        if (string.IsNullOrWhiteSpace(payload.Name))
        {
            return new Result { Status = Status.ErrorInvalidForm };
        }

        if (string.IsNullOrWhiteSpace(payload.FiscalId))
        {
            return new Result { Status = Status.ErrorInvalidForm };
        }
        else
        {
            // The value is accepted when either validator accepts it, as a company fiscal id or as
            // a CNP. Both validators see the value before trimming.
            var isFiscalId = RoFiscalId.IsValid(payload.FiscalId);
            var isCnp = RoCnp.IsValid(payload.FiscalId);
            if (isFiscalId == false && isCnp == false)
            {
                return new Result { Status = Status.ErrorInvalidForm };
            }
        }

        // The key is built from the untrimmed FiscalId, and the second tuple element is discarded.
        var (key, _) = InvoiceParty.MakeKey(payload.FiscalId, null);
        var record = await db.TrackedClients.Where(r => r.PartnerKey == key).FirstOrDefaultAsync();
        if (record != null)
        {
            return new Result { Status = Status.ErrorDuplicateKey };
        }

        // Trimming affects only the stored Name and FiscalId, not the key.
        var name = payload.Name.Trim();
        var fiscalId = payload.FiscalId.Trim();
        var created = db.TrackedClients.Add(new DbTrackedClient
        {
            Name = name,
            FiscalId = fiscalId,
            PartnerKey = key,
            CreatedAt = DateTime.UtcNow,
        });

        await db.SaveChangesAsync();

        // The Id is read after SaveChangesAsync so that a store-generated value is filled in.
        return new Result { CreatedId = created.Entity.Id, Status = Status.Created };
    }

    public class Payload
    {
        public required string Name { get; set; } // maybe null empty or missing
        public required string FiscalId { get; set; } // maybe null empty or missing
    }

    public class Result
    {
        public long? CreatedId { get; set; }
        public Status Status { get; set; }
    }

    /// <summary>
    /// Created is the only success value; CreatedId is set only with it.
    /// </summary>
    public enum Status
    {
        Created,
        ErrorDuplicateKey,
        ErrorInvalidForm,
    }
}
