/*
 * Loads the default country list from DefaultCountriesReader and upserts every row into
 * catalog_country in one transaction, using the EF context's underlying connection through Dapper.
 * Rows that are already in the table and are absent from the list are left as they are.
 * GetSeedHash takes its hash from the same reader that Run reads from.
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

public class CountriesSeeder : ISeedRunner, IHashableSeedRunner
{

    private InspectorDbContext ctx;

    public CountriesSeeder(InspectorDbContext ctx)
    {
        this.ctx = ctx;
    }

    /// <summary>
    /// Order 3 places this seeder after VatexSeeder (2) and before KnownCertsSeeder (4).
    /// </summary>
    public int Order => 3;
    public bool AllowMultipleRuns => true;

    public string Key => nameof(CountriesSeeder);

    public async Task Run()
    {
        var records = DefaultCountriesReader.Read();
        var conn = ctx.Database.GetDbConnection();
        // BeginTransactionAsync needs an open connection, so a closed EF connection is opened
        // first.
        if (conn.State != ConnectionState.Open)
        {
            conn.Open();
        }

        // With await using, the transaction is rolled back on dispose if any insert throws before
        // CommitAsync, so a partial list is never committed.
        await using var transaction = await conn.BeginTransactionAsync();

        // upsert
        await conn.ExecuteAsync(
                @"INSERT OR REPLACE INTO catalog_country (iso_code, romanian_short, romanian_long, ""group"", ""order"")
                  VALUES (@IsoCode, @RomanianShort, @RomanianLong, @Group, @Order);"
                , records, transaction);
        await transaction.CommitAsync();
    }

    public string GetSeedHash() => DefaultCountriesReader.GetHash();
}
