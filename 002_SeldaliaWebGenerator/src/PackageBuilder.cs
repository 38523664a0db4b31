/*
 * Builds one generated TypeScript package from its list of endpoints. Endpoints are grouped into
 * one client module per controller, and each endpoint's return and parameter types are registered
 * with a TypeDefinitionTracker, which then decides where each type is declared. Types needed by
 * one module are defined in that module, named types needed by several modules go into a shared
 * types.ts, and types already defined by previously built dependency packages are imported from
 * them. Build then adds the runtime helper imports each module needs and appends options.ts and
 * index.ts. Every TrackFromModule call must happen before CalculateInstructions, because the split
 * depends on the complete per-module counts.
 */
using Seldalia.Utilities;

namespace Seldalia.WebGenerator;

/// <summary>
/// PackageDefinition/Endpoints   =>   Package
/// 
/// PackageDefinition[]           =>   CodeGenModule[]              1
/// 
///                                    TypeMap
///                                    
///                               =>   CodeGenModule[]              2
/// </summary>
/// 
/// 

#region Step 2

public class PackageBuilder(TypeWalker walker, PathFinderFactory pathFinderFactory)
{
    private readonly TypeWalker _walker = walker;
    private readonly PathFinderFactory _pathFinderFactory = pathFinderFactory;

    /// <summary>
    /// builtDeps are packages built earlier. Their DefinedTypes seed the tracker so those types are
    /// imported rather than redefined. Every entry must list this package's id, otherwise the build
    /// throws.
    /// </summary>
    public Package Build(PackageDefinition packageDefinition, List<ApiEntry> entries, List<Package> builtDeps)
    {
        var modules = new List<CodeGenModule>();
        var tracker = new TypeDefinitionTracker(_walker, builtDeps);

        foreach (var api in entries)
        {
            if (!api.PackageIds.Contains(packageDefinition.PackageId))
            {
                throw new Exception($"Current package {packageDefinition.PackageId} does not include endpoint {api.Path}");
            }

            // Modules are found by controller name, so all endpoints of one controller share a
            // single "{Controller}Client.ts" file.
            var module = modules.FirstOrDefault(m => m.ControllerName == api.ControllerName);
            if (module == null)
            {
                module = new CodeGenModule
                {
                    FileName = $"{api.ControllerName}Client.ts",
                    ControllerName = api.ControllerName
                };
                modules.Add(module);
            }

            RegisterApiEntry(module, api);

            // Each call to the tracker also registers the module, so every client module receives
            // an entry in the instruction map.
            tracker.TrackFromModule(api.ReturnType, module);
            foreach (var parameter in api.Parameters)
            {
                tracker.TrackFromModule(parameter.Type, module);
            }
        }

        var instructions = tracker.CalculateInstructions();

        foreach (var module in modules)
        {
            if (instructions.ModuleInstructionMap.TryGetValue(module.ModuleId, out var moduleInstructions))
            {
                module.TypeImports.AddRange(moduleInstructions.SharedImports);
                module.Definitions.AddRange(moduleInstructions.Definitions);
                module.RequiredTypes.AddRange(moduleInstructions.DirectDependencies);
                module.PackageImports.AddRange(moduleInstructions.PackageImports);
            }
        }

        // types.ts is created only when some named type is shared by more than one module. It gets
        // no shared imports because it holds those shared definitions itself.
        if (instructions.SharedModuleInstructions.Definitions.Any())
        {
            var typesModule = new CodeGenModule
            {
                FileName = "types.ts"
            };

            typesModule.Definitions.AddRange(instructions.SharedModuleInstructions.Definitions);
            typesModule.RequiredTypes.AddRange(instructions.SharedModuleInstructions.DirectDependencies);
            typesModule.PackageImports.AddRange(instructions.SharedModuleInstructions.PackageImports);
            modules.Add(typesModule);
        }

        foreach (var module in modules)
        {
            
            // types.ts has no API entries, so it skips the endpoint helpers and can only receive
            // the Luxon import below.
            if (module.ApiEntries.Any())
            {
                module.OtherImports.Add(KnownImport.ApiOptions);
                module.OtherImports.Add(KnownImport.HandleResponse);
                module.OtherImports.Add(KnownImport.HandleNullResponse);
                module.OtherImports.Add(KnownImport.ComposeUrl);
                foreach (var api in module.ApiEntries)
                {
                    var endpoint = api.Endpoint;
                    var epType = endpoint.EndpointType;
                    var parameterCount = endpoint.Parameters.Count;

                    KnownImport knownImport;
                    // Each `when` guard applies to both alternatives of its `or` pattern. The
                    // endpoint kind and whether the endpoint has parameters pick the helper, so a
                    // Mutation with zero parameters imports MutationEndpointNoArgs. Any other kind
                    // throws.
                    switch (epType)
                    {
                        case EndpointType.Query or EndpointType.JsonAsset when parameterCount > 0:
                            knownImport = KnownImport.QueryEndpoint;
                            break;
                        case EndpointType.Query or EndpointType.JsonAsset when parameterCount == 0:
                            knownImport = KnownImport.QueryEndpointNoArgs;
                            break;
                        case EndpointType.Mutation when parameterCount > 0:
                            knownImport = KnownImport.MutationEndpoint;
                            break;
                        case EndpointType.Mutation when parameterCount == 0:
                            knownImport = KnownImport.MutationEndpointNoArgs;
                            break;
                        case EndpointType.UrlOnly or EndpointType.Blob when parameterCount > 0:
                            knownImport = KnownImport.UrlEndpoint;
                            break;
                        case EndpointType.UrlOnly or EndpointType.Blob when parameterCount == 0:
                            knownImport = KnownImport.UrlEndpointNoArgs;
                            break;
                        default:
                            throw new Exception("Unknown endpoint type");
                    }

                    module.OtherImports.Add(knownImport);
                }
            }

            // Rehydrate is needed when a return type contains date-like values. Dehydrate is
            // needed when a parameter contains them.
            if (module.ApiEntries.Any(x => x.OutgoingCustomTypePaths.Any()))
            {
                module.OtherImports.Add(KnownImport.Rehydrate);
            }

            if (module.ApiEntries.Any(x => x.IncomingCustomTypePaths.Any()))
            {
                module.OtherImports.Add(KnownImport.Dehydrate);
            }

            foreach (var requiredType in module.RequiredTypes)
            {
                // The break stops at the first date-like required type, so Luxon is added at most
                // once per module by this loop.
                if (requiredType is CustomType { KnownType: KnownCustomType.Date or KnownCustomType.DateTime or KnownCustomType.Timespan })
                {
                    module.OtherImports.Add(KnownImport.Luxon);
                    break;
                }
            }
        }

        List<GenericModule> allModules = [];
        allModules.AddRange(modules);
        allModules.Add(new OptionsModule { FileName = "options.ts" });
        allModules.Add(new IndexModule { FileName = "index.ts" });
        
        // DefinedTypes collects the definitions of the client modules and of types.ts. A package
        // that lists this one in builtDeps passes these to its tracker, which imports them instead
        // of defining them again.
        return new Package
        {
            Modules           = allModules,
            PackageId         = packageDefinition.PackageId,
            DefinedTypes = modules.SelectMany(r => r.Definitions).ToHashSet()
        };
    }

    private void RegisterApiEntry(CodeGenModule module, ApiEntry entry)
    {
        var outType = _walker.GetForClrType(entry.ReturnType);
        // The return type has no property name (null). Parameter metas carry the parameter's name.
        List<PropertySerializationMeta> outCustomTypes = ExtractCustomTypes(propName: null, outType.ClrType);
        List<PropertySerializationMeta> inCustomTypes = entry.Parameters.SelectMany(r => ExtractCustomTypes(propName: r.Name, clrType: r.Type)).ToList();
        var moduleEntry = new ModuleApiEntry
        {
            Endpoint = entry,
            OutgoingCustomTypePaths = outCustomTypes,
            IncomingCustomTypePaths = inCustomTypes
        };
        module.ApiEntries.Add(moduleEntry);
    }

    private List<PropertySerializationMeta> ExtractCustomTypes(string? propName, Type clrType)
    {
        // Path finding is limited to the three date-like custom kinds, and a new finder is created
        // for each call.
        var pathFinder = _pathFinderFactory.Create(KnownCustomType.Date, KnownCustomType.DateTime, KnownCustomType.Timespan);
        var type = _walker.GetForClrType(clrType);
        var typePaths = pathFinder.FindCustom(type);
        // Paths are grouped by custom kind. A type with two Date properties and one Timespan
        // property yields two metas: Date with two paths and Timespan with one.
        var groupedByCustom = typePaths.GroupBy(r => r.CustomType);

        var typeMetas = new List<PropertySerializationMeta>();
        foreach (var custom in groupedByCustom)
        {
            typeMetas.Add(new PropertySerializationMeta
            {
                Property = propName,
                Type = custom.Key,
                Paths = custom.Select(r => r.Path).ToHashSet()
            });
        }

        return typeMetas;
    }
}

#endregion

#region Step 3

/// <summary>
/// Records, for every type reached from module endpoint signatures, which modules use it directly,
/// which reach it through other types, and which types require it. Types from dependency packages
/// are stored first with FromDependency set. _store depends on BasicType equality to merge repeated
/// references into one record.
/// </summary>
public class TypeDefinitionTracker
{
    private readonly TypeWalker _walker;
    private readonly Dictionary<BasicType, TrackedType> _store = new();
    private readonly HashSet<CodeGenModule> _modules = new(new ModuleEqualityComparer());

    public TypeDefinitionTracker(TypeWalker walker, List<Package> packageDeps)
    {
        _walker = walker;
        foreach (var package in packageDeps)
        {
            foreach (var type in package.DefinedTypes)
            {
                TrackFromDependencies(type, package);
            }
        }
    }

    public void TrackFromModule(Type clrType, CodeGenModule module)
    {
        var type = _walker.GetForClrType(clrType);
        TrackFromModule(type, module);
    }

    public void TrackFromModule(BasicType type, CodeGenModule module)
    {
        // Each type that Unwrap yields is marked as direct and required for the module, and then
        // its dependency graph is walked.
        _modules.Add(module);
        var flattened = type.Unwrap();

        foreach (var subType in flattened)
        {
            var tracked = GetOrAdd(subType);
            tracked.DirectForModules.Add(module.ModuleId);
            tracked.RequiredForModules.Add(module.ModuleId);
            TrackTypeDependencies(subType, module);
        }
    }

    public void TrackTypeDependencies(BasicType requestingType, CodeGenModule module, HashSet<BasicType>? tracked = null)
    {
        // A new visited set is created for each top-level call, so the same type is walked again
        // for another module and records that module's id. Within one walk the set stops cycles
        // and repeated visits.
        tracked ??= new();
        var added = tracked.Add(requestingType);
        if (!added)
        {
            return;
        }

        foreach (var dep in requestingType.Dependencies)
        {
            // Each dependency is recorded as required by the type that refers to it before
            // recursion continues into that dependency.
            TrackWrapped(dep, requestingType, module);
            TrackTypeDependencies(dep, module, tracked);
        }
    }

    private void TrackWrapped(BasicType wrappedType, BasicType requestingType, CodeGenModule module)
    {
        var flattenedUnwrapped = wrappedType.Unwrap();

        foreach (var flat in flattenedUnwrapped)
        {
            var tracked = GetOrAdd(flat);
            tracked.RequiredForTypes.Add(requestingType);
            tracked.IndirectForModules.Add(module.ModuleId);
            tracked.RequiredForModules.Add(module.ModuleId);
        }
    }

    public PackageTypeInstructions CalculateInstructions()
    {
        var instructions = new PackageTypeInstructions
        {
            SharedModuleInstructions = new ModuleTypeInstructions()
        };

        // All further decisions filter this one snapshot of the store. Only definable types become
        // definitions or package imports.
        var allLocals = _store.Values.ToList();
        var allDefinables = _store.Values.Where(r => r.Type.IsDefinable()).ToList();
        // Example: a local type required by modules A and B (count 2) is shared and defined in
        // types.ts, while one required only by A is defined in A's file. Dependency types never
        // count as local definitions.
        var allSharedNamed = allDefinables.Where(r => r.FromDependency == null && r.RequiredForModules.Count > 1 && r.Type is NamedType).ToList();
        var sharedDefs = allSharedNamed.Select(r => r.Type).Cast<NamedType>().ToList();

        instructions.SharedModuleInstructions.Definitions.AddRange(sharedDefs);

        // shared stuff
        var sharedDeps = allLocals.Where(r => r.FromDependency == null && r.RequiredForTypes.Any(x => sharedDefs.Contains(x))).Select(r => r.Type).ToList();
        // types.ts depends on every local tracked type, definable or not, that a shared definition
        // requires. Build copies these into RequiredTypes, which drives the Luxon check.
        instructions.SharedModuleInstructions.DirectDependencies.AddRange(sharedDeps);
        // Dependency types that the shared definitions refer to are imported into types.ts.
        instructions.SharedModuleInstructions.PackageImports.AddRange(allDefinables
            .Where(r => r.FromDependency != null && r.RequiredForTypes.Any(x => sharedDefs.Contains(x)))
            .Select(r => new PackageImport { PackageId = r.FromDependency!.PackageId, Type = r.Type }));

        foreach (var module in _modules)
        {
            var moduleInstructions = new ModuleTypeInstructions();
            instructions.ModuleInstructionMap[module.ModuleId] = moduleInstructions;
            // A module defines exactly the local definable types that no other module requires.
            var defs = allDefinables
                .Where(r => r.FromDependency == null)
                .Where(r => r.RequiredForModules.Count == 1 && r.RequiredForModules.Contains(module.ModuleId))
                .Select(r => r.Type)
                .Cast<NamedType>()
                .ToList();
            moduleInstructions.Definitions.AddRange(defs);

            // A module's dependencies are the local types used in its signatures or required by
            // its own definitions.
            var deps = allLocals
                .Where(r => r.FromDependency == null)
                .Where(r => r.DirectForModules.Contains(module.ModuleId) || r.RequiredForTypes.Any(x => moduleInstructions.Definitions.Contains(x)))
                .Select(r => r.Type)
                .ToList();
            moduleInstructions.DirectDependencies = deps;

            // A module imports the shared types used in its signatures and those its own
            // definitions require. The HashSet keeps a type that falls in both groups from being
            // imported twice.
            var sharedImports = allSharedNamed.Where(r => r.DirectForModules.Contains(module.ModuleId)).Select(r => r.Type).Cast<NamedType>().ToHashSet();
            var sharedImportsOfDefinitions = allSharedNamed.Where(r => r.RequiredForTypes.Any(x => moduleInstructions.Definitions.Contains(x))).Select(r => r.Type).Cast<NamedType>();
            sharedImports.AddRange(sharedImportsOfDefinitions);
            moduleInstructions.SharedImports.AddRange(sharedImports);

            // Dependency-package types are imported under the same two conditions, each paired
            // with the id of the package that defines it.
            var packageImports = allDefinables
                .Where(r => r.FromDependency != null)
                .Where(r => r.DirectForModules.Contains(module.ModuleId) || r.RequiredForTypes.Any(x => moduleInstructions.Definitions.Contains(x)))
                .Select(r =>
                {
                    return new PackageImport
                    {
                        PackageId = r.FromDependency!.PackageId,
                        Type = r.Type
                    };
                })
                .ToList();
            moduleInstructions.PackageImports.AddRange(packageImports);
        }

        return instructions;
    }

    private void TrackFromDependencies(BasicType type, Package package)
    {
        // This runs in the constructor before any module tracking. Later tracking reuses the same
        // record through GetOrAdd, so the FromDependency mark keeps the type out of local
        // definitions however many modules use it.
        var tracked = GetOrAdd(type);
        tracked.FromDependency = package;
    }

    private TrackedType GetOrAdd(BasicType type)
    {
        if (!_store.TryGetValue(type, out var tracker))
        {
            _store[type] = tracker = new()
            {
                Type = type
            };
        }

        return tracker;
    }
}

/// <summary>
/// Holds the usage record for one type. RequiredForModules is always the union of DirectForModules
/// and IndirectForModules, because every add to either set also adds to it.
/// </summary>
public class TrackedType
{
    public BasicType Type { get; set; }
    public Package? FromDependency { get; set; }

    public HashSet<Guid> RequiredForModules { get; } = [];
    public HashSet<Guid> DirectForModules { get; } = [];
    public HashSet<Guid> IndirectForModules { get; } = [];
    public HashSet<BasicType> RequiredForTypes { get; } = [];

    public override string ToString()
    {
        return Type.ToString()!;
    }
}

#endregion

/// <summary>
/// Holds the instructions for types.ts and, keyed by ModuleId, for each client module.
/// </summary>
public class PackageTypeInstructions
{
    public ModuleTypeInstructions SharedModuleInstructions { get; set; }
    public Dictionary<Guid, ModuleTypeInstructions> ModuleInstructionMap { get; set; } = [];
}

/// <summary>
/// Holds what one module must define, which local types it depends on, which shared types it
/// imports from types.ts, and which types it imports from dependency packages.
/// </summary>
public class ModuleTypeInstructions
{
    public List<BasicType> DirectDependencies { get; set; } = [];
    public List<NamedType> Definitions { get; set; } = [];
    public List<NamedType> SharedImports { get; set; } = [];
    public List<PackageImport> PackageImports { get; set; } = [];
}
