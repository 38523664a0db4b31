/*
 * Makes sure the AppSettings table holds two install values: an "InstallId" row with a
 * JSON-serialized version-7 Guid, and an "InstallDate" row with the JSON-serialized current UTC
 * time. Each key is looked up and created only when it is missing. A value is filled only when it
 * is null, so values already stored are kept. One SaveChangesAsync writes both rows.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using Seldalia.Envoice;
using Seldalia.InspectorApi.Data;
using Seldalia.InspectorResources;
using Seldalia.UpdaterShared;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Seldalia.InspectorApi;

public class InstallIdSeeder : ISeedRunner
{
    private InspectorDbContext db;

    public InstallIdSeeder(InspectorDbContext db)
    {
        this.db = db;
    }

    public int Order => 5;
    /// <summary>
    /// Reports false, unlike the catalog and certificate seeders.
    /// </summary>
    public bool AllowMultipleRuns => false;

    public string Key => nameof(InstallIdSeeder);

    public async Task Run()
    {
        {
            var record = await db.AppSettings.Where(r => r.Key == "InstallId").FirstOrDefaultAsync();
            if (record == null)
            {
                record = new DbAppSetting{ Key = "InstallId" };
                db.AppSettings.Add(record);
            }

            // JsonConvert writes a Guid as a quoted JSON string, so the stored value includes the
            // quotes.
            record.Value ??= JsonConvert.SerializeObject(Guid.CreateVersion7());
        }

        {
            var record = await db.AppSettings.Where(r => r.Key == "InstallDate").FirstOrDefaultAsync();
            if (record == null)
            {
                record = new DbAppSetting{ Key = "InstallDate" };
                db.AppSettings.Add(record);
            }

            record.Value ??= JsonConvert.SerializeObject(DateTime.UtcNow);
        }

        await db.SaveChangesAsync();
    }

}
