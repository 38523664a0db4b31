/*
 * Builds the client for one requested package. Generate collects every endpoint once and orders
 * the configured package definitions so that each comes after the packages it depends on. It then
 * builds them one at a time, giving each the endpoints tagged with its id and the packages already
 * built for its dependencies. As soon as the requested package is built, it is emitted and
 * returned, so definitions later in the order are never built.
 */
using Seldalia.WebGenerator;
using Microsoft.Extensions.Options;

namespace Seldalia.WebGenerator;

public class ClientGenerator
{
    private readonly ApiCollector apiCollector;
    private readonly PackageEmitter packageEmitter;
    private readonly PackageBuilder packageBuilder;
    private readonly IOptions<WebGeneratorOptions> options;
  
    public ClientGenerator(ApiCollector apiCollector, PackageEmitter packageEmitter, PackageBuilder packageBuilder, IOptions<WebGeneratorOptions> options)
    {
        this.apiCollector = apiCollector;
        this.packageEmitter = packageEmitter;
        this.packageBuilder = packageBuilder;
        this.options = options;
    }
  
    /// <summary>
    /// The id defaults to the package that AddWebGenerator registers; an id matching no definition
    /// ends in the throw below.
    /// </summary>
    public EmittedPackage Generate(string packageId = WebgenConstants.DefaultPackageId)
    {
        var endpoints = apiCollector.Collect();
        var orderedPackages = TopologicallySortPackages(options.Value.PackageDefinitions);
        var builtPackages = new List<Package>();
        foreach (var currentDef in orderedPackages)
        {
            // Dependencies are looked up only among packages built earlier in this loop, which
            // works because the sort puts every dependency before its dependents.
            var resolvedDependencies = currentDef.Dependencies.Select(dep => builtPackages.FirstOrDefault(bp => bp.PackageId == dep.PackageId) 
                                                                             ?? throw new Exception("Missing dependency " + dep.PackageId)).ToList();
            // An endpoint can list several package ids, and it is handed to every package whose id
            // it lists.
            var relevantEndpoints = endpoints.Where(r => r.PackageIds.Contains(currentDef.PackageId)).ToList();
            var currentPkg = packageBuilder.Build(currentDef, relevantEndpoints, resolvedDependencies);
            builtPackages.Add(currentPkg);
            // The return happens right after the match, so packages sorted after the requested one
            // are skipped.
            if (currentPkg.PackageId == packageId) {
                return packageEmitter.Emit(currentPkg);        
            }
        }

        // Reached when no definition carries the requested id, including when the definition list
        // is empty.
        throw new Exception("Could not find package " + packageId);
    }
    
    // Sort packages so that dependencies are processed before dependents
     private static List<PackageDefinition> TopologicallySortPackages(List<PackageDefinition> packageDefinitions)
     {
         // visited holds finished packages; visiting holds the chain currently being descended,
         // which is what exposes cycles. Example: definitions [A→B, B] visit A, then B; B finishes
         // first, giving the order [B, A].
         var sortedPackages = new List<PackageDefinition>();
         var visited = new HashSet<string>();
         var visiting = new HashSet<string>();
         
         foreach (var package in packageDefinitions)
         {
             if (!visited.Contains(package.PackageId))
             {
                 VisitPackage(package, packageDefinitions, visited, visiting, sortedPackages);
             }
         }
         
         return sortedPackages;
     }
     
     private static void VisitPackage(PackageDefinition package, List<PackageDefinition> allPackages, 
         HashSet<string> visited, HashSet<string> visiting, List<PackageDefinition> sorted)
     {
         // The id stays in visiting until all its dependencies are done, so meeting it again on
         // the same chain means a cycle. With A→B and B→A, the check throws "B -> A"; a package
         // listing itself throws at once.
         visiting.Add(package.PackageId);
         
         foreach (var dependency in package.Dependencies)
         {
             // Check for circular dependencies
             if (visiting.Contains(dependency.PackageId))
             {
                 throw new InvalidOperationException($"Circular dependency detected: {package.PackageId} -> {dependency.PackageId}");
             }
             
             // Find the dependency package and visit it if not already visited
             var dependencyPackage = allPackages.FirstOrDefault(p => p.PackageId == dependency.PackageId);
             if (dependencyPackage == null)
             {
                 throw new InvalidOperationException($"Dependency not found: {dependency.PackageId}");
             }
             
             if (!visited.Contains(dependency.PackageId))
             {
                 VisitPackage(dependencyPackage, allPackages, visited, visiting, sorted);
             }
         }
         
         // Post-order: the package is added only after all its dependencies, and moving it to
         // visited stops later loops from adding it twice.
         visiting.Remove(package.PackageId);
         visited.Add(package.PackageId);
         sorted.Add(package);
     }
}
