namespace Seldalia.WebGenerator;

/// <summary>
/// Two modules match only when both the runtime type and ModuleId agree, so an IndexModule and a
/// CodeGenModule with the same id stay distinct.
/// </summary>
public class ModuleEqualityComparer : IEqualityComparer<GenericModule>
{
    public bool Equals(GenericModule x, GenericModule y)
    {
        //Check whether the compared objects reference the same data.
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        //Check whether any of the compared objects is null.
        if (x is null)
        {
            return false;
        }
        if (y is null)
        {
            return false;
        }

        //Check whether the module types and ids are equal.
        return x.GetType() == y.GetType() && x.ModuleId.Equals( y.ModuleId);
    }

    //Compute hash code based only on the module id.
    public int GetHashCode(GenericModule obj) => obj.ModuleId.GetHashCode();
}

public class GenericModule
{
    public string FileName { get; init; }
    /// <summary>
    /// Each module gets a fresh id on creation; copying an id over makes two modules equal under
    /// ModuleEqualityComparer.
    /// </summary>
    public Guid ModuleId { get; set; } = Guid.NewGuid();
}

public class CodeGenModule : GenericModule
{
    public string ControllerName { get; init; }
    public List<ModuleApiEntry> ApiEntries { get; } = [];
    public HashSet<NamedType> Definitions { get; } = [];
    public HashSet<NamedType> TypeImports { get; } = [];
    public HashSet<KnownImport> OtherImports { get; } = [];
    public HashSet<BasicType> RequiredTypes { get; set;  } = [];
    public HashSet<PackageImport> PackageImports { get; set; } = [];
}

public class IndexModule : GenericModule
{

}
public class OptionsModule : GenericModule
{
    
}
