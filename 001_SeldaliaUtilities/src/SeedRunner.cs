/*
 * Finds seed runner classes in an assembly, registers them for dependency injection, then runs
 * them in ascending Order against a database and records each run as a seed history row. A seed is
 * skipped when its key already has history and multiple runs aren't allowed. It is also skipped
 * when its content hash matches the most recently recorded hash for that key. AddSeedRunners must
 * register the types before Run is called, since Run drops any type the provider can't resolve.
 */
using Seldalia.Utilities.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Seldalia.Utilities;

public static class SeedRunner
{
    public static void AddSeedRunners(this IServiceCollection service, Type assemblyMarker)
    {
        var seederType = typeof(ISeedRunner);

        var seederTypes = assemblyMarker.Assembly
            .GetTypes().Where(r => r.IsClass && seederType.IsAssignableFrom(r)).ToList();

        foreach (var type in seederTypes)
        {
            service.AddTransient(type);
        }
    }
    
    public static async Task Run(IServiceProvider provider, DbContext ctx, Type assemblyMarker)
    {
        var seedBase = typeof(ISeedRunner);

        // GetService returns null for types that aren't registered, such as interfaces or abstract
        // classes, and OfType removes those nulls.
        var list = assemblyMarker.Assembly
            .GetTypes().Where(r => seedBase.IsAssignableFrom(r) && r != seedBase).ToList()
            .Select(r => provider.GetService(r)).OfType<ISeedRunner>().ToList();

        var orderedInstances = list.OrderBy(r => r.Order).ToList();
        
        var dbSet = ctx.Set<DbSeedHistoryEntry>();

        // Applied keys are read once before the loop, so seeds applied during this run are not
        // seen here.
        var appliedSeeds = await dbSet.Select(r => r.SeedKey).Distinct().ToListAsync();
        var appliedSeedLookup = appliedSeeds.ToHashSet();

        foreach (var seedInstance in orderedInstances)
        {
            var localStartTime = Stopwatch.GetTimestamp();

            // True means the key already has history, which is the case for skipping.
            var alreadyApplied = appliedSeedLookup.Contains(seedInstance.Key);
            if (alreadyApplied && !seedInstance.AllowMultipleRuns) continue;
            
            string hash = null;
            if (seedInstance is IHashableSeedRunner hashableSeedInstance)
            {
                hash = hashableSeedInstance.GetSeedHash();
                if (!string.IsNullOrWhiteSpace(hash))
                {
                    var lastAppliedSeedHash = await dbSet
                        .Where(r => r.SeedKey == seedInstance.Key).OrderByDescending(r => r.AppliedAtUtc)
                        .Select(r => r.HashValue).FirstOrDefaultAsync();
    
                    
                    if (lastAppliedSeedHash == hash)
                    {
                        Serilog.Log.Information("[Startup] Skipped seeding [{Run}] in {Elapsed}ms", seedInstance.Key, Stopwatch.GetElapsedTime(localStartTime).TotalMilliseconds);
                        continue;
                    }
                }
            }
            
            // History is saved right after each seed, so seeds completed before a later failure
            // stay recorded. The hash stays null for runners without one.
            await seedInstance.Run();

            dbSet.Add(new DbSeedHistoryEntry { SeedKey = seedInstance.Key, AppliedAtUtc = DateTime.UtcNow, HashValue = hash });
            await ctx.SaveChangesAsync();

            Serilog.Log.Information("[Startup] Done seeding [{Run}] in {Elapsed}ms", seedInstance.Key, Stopwatch.GetElapsedTime(localStartTime).TotalMilliseconds);
        }
    }

}
