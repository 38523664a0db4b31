/*
 * Loads the default VATEX codes from DefaultVatexReader and upserts them into catalog_vatex with
 * Dapper inside one transaction on the EF context's connection. Rows that are absent from the list
 * are kept. GetSeedHash comes from the same reader.
 */
using System;
using System.Data;
using System.Threading.Tasks;

using Seldalia.InspectorApi.Data;
using Seldalia.UpdaterShared;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;
using Dapper;
using Seldalia.SharedResources;

namespace Seldalia.InspectorApi;

public class VatexSeeder : ISeedRunner, IHashableSeedRunner
{

    private InspectorDbContext ctx;

    public VatexSeeder(InspectorDbContext ctx)
    {
        this.ctx = ctx;
    }

    public int Order => 2;
    public bool AllowMultipleRuns => true;
    public string Key => nameof(VatexSeeder);

    public async Task Run()
    {
        var records = DefaultVatexReader.Read();
        // The connection is opened only if it is closed, because a transaction cannot begin on a
        // closed connection.
        var conn = ctx.Database.GetDbConnection();
        if (conn.State != ConnectionState.Open)
        {
            conn.Open();
        }

        // If an insert throws, disposing the uncommitted transaction rolls back every row of this
        // run.
        await using var transaction = await conn.BeginTransactionAsync();

        // upsert
        await conn.ExecuteAsync(
                @"INSERT OR REPLACE INTO catalog_vatex (code, name_ro, name_en, description_ro, description_en)
                  VALUES (@Code, @NameRo, @NameEn, @DescriptionRo, @DescriptionEn);"
                , records, transaction);
        await transaction.CommitAsync();
    }

    public string GetSeedHash() => DefaultVatexReader.GetHash();
}
