/*
 * Wires the app's SQLite database. AddDatabase runs while the builder is open and registers the EF
 * Core context, a context factory, Dapper date and time handlers and the seed runners.
 * RunDatabaseSetup runs later: it applies migrations and then seeding in one DI scope, blocks
 * until each step finishes and logs how long it took. The two handler classes write DateOnly and
 * TimeOnly values as text for Dapper and read that text back.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Dapper;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.Data;
using System.Diagnostics;

namespace Seldalia.InspectorApi.Config;

public static class DatabaseSetup
{
	public static WebApplicationBuilder AddDatabase(this WebApplicationBuilder builder)
	{
		var dbPath = AppFolders.DatabasePath("app.db");
		// Creates the folder first so SQLite can create the database file on first run; an
		// existing folder is left as it is.
		Directory.CreateDirectory(Path.GetDirectoryName(dbPath));
		var connBuilder = new SqliteConnectionStringBuilder
		{
			DataSource = dbPath,
			Cache = SqliteCacheMode.Shared,
		};
		// Dapper keeps these handlers in process-wide static registrations, so they apply to every
		// Dapper query, not only to queries on this context.
		SqlMapper.AddTypeHandler(new SqlDateOnlyTypeHandler());
		SqlMapper.AddTypeHandler(new SqlTimeOnlyTypeHandler());

		builder.Services.AddDbContext<InspectorDbContext>(cfg =>
		{	
			cfg.UseSqlite(connBuilder.ToString())
				.AddInterceptors(InitConnectionInterceptor.Instance);
		});
		// The factory is scoped so it can use the scoped context options that AddDbContext
		// registered above; contexts made by the factory get the same connection string and
		// interceptor.
		builder.Services.AddDbContextFactory<InspectorDbContext>(lifetime: ServiceLifetime.Scoped);
		
		SeedRunner.AddSeedRunners(builder.Services, typeof(Program));

		return builder;
	}

	/// <summary>
	/// This should be run after the app is built but before it is started
	/// </summary>
	public static void RunDatabaseSetup(this WebApplication app)
	{
		// Both steps share this one scope, so migration and seeding get the same scoped context;
		// the scope is disposed when the method returns.
		using var scope = app.Services.CreateScope();

		var migrationStartTimestamp = Stopwatch.GetTimestamp();
		RunMigrations(scope).GetAwaiter().GetResult();
		Serilog.Log.Information("[Startup] Done migrating database in {Elapsed}ms", Stopwatch.GetElapsedTime(migrationStartTimestamp).TotalMilliseconds);

		// Seeding starts only after migration has finished, so the seeds see the current schema;
		// an exception in either step propagates and stops startup.
		var seedingStartTimestamp = Stopwatch.GetTimestamp();
		RunSeeding(scope).GetAwaiter().GetResult();
		Serilog.Log.Information("[Startup] Done seeding database in {Elapsed}ms", Stopwatch.GetElapsedTime(seedingStartTimestamp).TotalMilliseconds);
	}

	private static async Task RunMigrations(IServiceScope scope)
	{
		var db = scope.ServiceProvider.GetRequiredService<InspectorDbContext>();
		await db.Database.MigrateAsync();
	}

	private static async Task RunSeeding(IServiceScope scope)
	{
		var db = scope.ServiceProvider.GetRequiredService<InspectorDbContext>();
		await SeedRunner.Run(scope.ServiceProvider, db, typeof(Program));
	}
}

public class SqlDateOnlyTypeHandler : SqlMapper.TypeHandler<DateOnly>
{
	// It would be nice to use Dapper.Database.DateOnlyTypeHandler, but it doesn't work with nullable DateOnlys
	
	public override void SetValue(IDbDataParameter parameter, DateOnly date)
	{
		// For a DateOnly, format "O" gives yyyy-MM-dd, the exact pattern Parse expects, so stored
		// values round-trip.
		parameter.Value = date.ToString("O");
	}

	public override DateOnly Parse(object value)
	{
		// A null value becomes default(DateOnly), the minimum date, instead of throwing.
		if (value == null)
		{
			return default;
		}
		return DateOnly.ParseExact((string)value, "yyyy-MM-dd");
	}
}
public class SqlTimeOnlyTypeHandler : SqlMapper.TypeHandler<TimeOnly>
{
	public override void SetValue(IDbDataParameter parameter, TimeOnly time)
	{
		// Format "O" writes HH:mm:ss.fffffff, so 13:05 is stored as 13:05:00.0000000, which the
		// invariant-culture parse below reads back.
		parameter.Value = time.ToString("O");
	}

	public override TimeOnly Parse(object value)
	{
		// SQLite returns the stored text; a provider that returns a TimeSpan is still read as one.
		return value is TimeSpan span ? TimeOnly.FromTimeSpan(span) : TimeOnly.Parse((string)value, System.Globalization.CultureInfo.InvariantCulture);
	}
}
