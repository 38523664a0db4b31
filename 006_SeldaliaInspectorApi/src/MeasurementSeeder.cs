/*
 * Seeds the catalog_measurement table from DefaultMeasurementsReader inside one transaction.
 * INSERT OR REPLACE replaces any row that conflicts on a unique key instead of failing, which lets
 * the seed run again. GetSeedHash exposes the reader's hash of the same data.
 */
using Seldalia.Envoice;
using Seldalia.InspectorApi.Data;
using Seldalia.SharedResources;
using Seldalia.Utilities;
using Dapper;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi;

public class MeasurementSeeder(InspectorDbContext ctx) : ISeedRunner, IHashableSeedRunner
{
    public int Order => 1;

    public bool AllowMultipleRuns => true;

    public string Key => "MeasurementSeeder";

    public async Task Run()
    {
        var packed = DefaultMeasurementsReader.Read();

        var conn = ctx.Database.GetDbConnection();
        // Dapper needs an open connection to begin the transaction, so the connection is opened
        // when EF has not already done so.
        if (conn.State != System.Data.ConnectionState.Open) {
            conn.Open();
        }
        
        
        await using var tran = await conn.BeginTransactionAsync();
        
        // Parameters are bound by name from the properties of the rows read from
        // DefaultMeasurementsReader. The quoted "order" column is needed because ORDER is an SQL
        // keyword.
        await conn.ExecuteAsync(
            """
            INSERT OR REPLACE INTO catalog_measurement (code, "order", name_theirs_en, name_theirs_ro, name_ours_en, name_ours_ro, abbreviation_en, abbreviation_ro)
            VALUES (@Code, @Order, @NameTheirsEn, @NameTheirsRo, @NameOursEn, @NameOursRo, @AbbreviationEn, @AbbreviationRo);
            """, packed, tran);
        
        // Without this commit, disposing the transaction rolls back every row.
        await tran.CommitAsync();
    }
    
    public string GetSeedHash()
    {
        return DefaultMeasurementsReader.GetHash();
    }
}
