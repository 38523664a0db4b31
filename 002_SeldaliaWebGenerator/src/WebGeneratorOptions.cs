using System.Reflection;

namespace Seldalia.WebGenerator;
 
public class WebGeneratorOptions
{
    public string SharedPackageImportPath { get; set; }
    public bool RemovePathLeadingSlashes { get; set; }
    
    /// <summary>
    /// Union types configuration mapping C# union base types and their discriminators to TypeScript literal types
    /// </summary>
    public List<UnionConfiguration> Unions { get; set; } = [];
    
    // You can make multiple independent packages
    public List<PackageDefinition> PackageDefinitions { get; set; } = [];
}
 
public class UnionConfiguration
{
    /// <summary>
    /// The base type that should be treated as a union (e.g., "UpdateActionBase")
    /// </summary>
    public Type BaseType { get; init; }
 
    /// <summary>
    /// List of member types to include in the union.
    /// </summary>
    public List<Type> UnionMembers { get; init; }

    /// <summary>
    /// The discriminator property to check on variant types
    /// </summary>
    public PropertyInfo Discriminator { get; init; }
    
    /// <summary>
    /// Set to true to not store the paths to the type leading to a child type. Use this for extreme cases.
    /// </summary>
    public bool SkipHydrationPaths { get; init; }
}

public class PackageDefinition
{
    /// <summary>
    /// Package ids must be unique, since lookups take the first match.
    /// </summary>
    public string PackageId { get; set; }
    public List<PackageDependency> Dependencies { get; set; } = [];
}

public class PackageDependency
{
    public string PackageId { get; set; }
    
    /// <summary>
    /// The import location for the package. If null, uses the bundler import location. 
    /// </summary>
    public string ImportPath { get; set; }
}
