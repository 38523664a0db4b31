/*
 * Stores application settings as JSON strings keyed by name in the AppSettings table. The typed
 * readers go through GetJson and return null when a key is absent. The typed writers serialize
 * with Newtonsoft and upsert through WriteJson, which saves at once.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Seldalia.InspectorApi.Services;

[Service]
public class ManageAppSettings(InspectorDbContext db)
{
  public async Task<string?> GetJson(string key)
  {
    // No tracking is needed because reads never change the row.
    return (await db.AppSettings.AsNoTracking().Where(r => r.Key == key).FirstOrDefaultAsync())?.Value;
    
  }

  public async Task<bool?> GetBoolean(string key)
  {
    var val = await GetJson(key);
    if (val == null) return null;
    // For example, a stored value of true deserializes to the boolean true.
    return JsonConvert.DeserializeObject<bool>(val);
  }

  public async Task<DateTime?> GetDate(string key)
  {
    var val = await GetJson(key);
    if( val == null ) return null;
    return JsonConvert.DeserializeObject<DateTime>(val);
  }


  public async Task WriteBoolean(string key, bool val)
  {
    await WriteJson(key, JsonConvert.SerializeObject(val));
  }

  public async Task WriteDate(string key, DateTime date)
  {
    await WriteJson(key, JsonConvert.SerializeObject(date));
  }

  public async Task WriteJson(string key, string value)
  {
    // This query is tracked, so changing Value on an existing row is picked up by
    // SaveChangesAsync.
    var dbSetting = await db.AppSettings.Where(r => r.Key == key).FirstOrDefaultAsync();
    if (dbSetting == null)
    {
      dbSetting = new DbAppSetting { Key = key };
      db.AppSettings.Add(dbSetting);
    }
    // An existing key is overwritten, so a second write replaces the first value and adds no
    // duplicate row.
    dbSetting.Value = value;
    await db.SaveChangesAsync();
  }

  public async Task<string> GetInstallId()
  {
    var match = await GetJson("InstallId");
    // Unlike the nullable readers, install id and date are required settings, and their absence
    // goes to Guard.
    Guard.NotNull(match);
    return JsonConvert.DeserializeObject<string>(match);
  }

  public async Task<DateTime> GetInstallDate()
  {
    var match = await GetJson("InstallDate");
    Guard.NotNull(match);
    return JsonConvert.DeserializeObject<DateTime>(match);
  }

  public async Task<DateTime?> GetLastAdDisplay()
  {
    // The key read here is LastAdShow.
    var val = await GetJson("LastAdShow");
    if (val == null) return null;
    return JsonConvert.DeserializeObject<DateTime>(val);
  }
}
