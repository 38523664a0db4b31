/*
 * Groups modules under a package id, together with the types that package defines.
 */
namespace Seldalia.WebGenerator;

public class Package
{
    public string PackageId { get; set; }
    public List<GenericModule> Modules { get; set; } = [];
    public HashSet<NamedType> DefinedTypes { get; set; } = [];
}
