/*
 * Starts the inspector server and checks that its first run seeded app.db with the catalogs, the
 * one known certificate and the install settings. It then starts the server again on the same data
 * folder and pings it.
 */
using Microsoft.Data.Sqlite;

namespace Seldalia.Tests;

public class StartupTests
{
    private static long Count(string dataDir, string table)
    {
        // Pooling=False lets the connection close its file handle on dispose, so no pooled
        // connection keeps app.db open while the server restarts.
        using var conn = new SqliteConnection($"Data Source={Path.Combine(dataDir, "app.db")};Pooling=False");
        conn.Open();
        using var cmd = conn.CreateCommand();
        // The table text goes in as it is, which lets a caller append a WHERE clause, as the
        // install-settings check does.
        cmd.CommandText = $"SELECT count(*) FROM {table}";
        return (long)cmd.ExecuteScalar()!;
    }

    [Fact]
    public async Task Starts_migrates_seeds_and_starts_again_on_the_same_folder()
    {
        using var server = new InspectorServer();
        Assert.Equal("pong", await server.Http.GetStringAsync("api/health/ping"));
        server.Stop();

        Assert.True(Count(server.DataDir, "catalog_country") > 0);
        Assert.True(Count(server.DataDir, "catalog_measurement") > 0);
        Assert.True(Count(server.DataDir, "catalog_vatex") > 0);
        Assert.Equal(1, Count(server.DataDir, "known_certificate"));
        Assert.Equal(2, Count(server.DataDir, "app_setting WHERE key IN ('InstallId', 'InstallDate')"));

        server.Start();
        Assert.Equal("pong", await server.Http.GetStringAsync("api/health/ping"));
    }
}
