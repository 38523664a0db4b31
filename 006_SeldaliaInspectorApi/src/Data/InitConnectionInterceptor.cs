using System.Data.Common;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Seldalia.InspectorApi.Data;

public class InitConnectionInterceptor : IDbConnectionInterceptor
{
    /// <summary>
    /// Shared single instance, which works because the type holds no state.
    /// </summary>
    public static readonly InitConnectionInterceptor Instance = new();

    public void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData)
    {
        using var pragmaCommand = connection.CreateCommand();
        pragmaCommand.CommandText =
            """
                        PRAGMA page_size=16384;
                        PRAGMA TEMP_STORE=MEMORY;
                        PRAGMA cache_size=2000;
            """;
        pragmaCommand.ExecuteNonQuery();
    }

    public Task ConnectionOpenedAsync(DbConnection connection, ConnectionEndEventData eventData, CancellationToken cancellationToken = default)
    {
        ConnectionOpened(connection, eventData);
        return Task.CompletedTask;
    }
}
