/*
 * Creates PathFinders for a chosen set of custom types, all sharing the WarningStore injected
 * here.
 */
namespace Seldalia.WebGenerator;

public class PathFinderFactory
{
    private readonly WarningStore warningStore;

    public PathFinderFactory(WarningStore warningStore)
    {
        this.warningStore = warningStore;
    }
    
    public PathFinder Create(params KnownCustomType[] knownTypes)
    {
        return new PathFinder(knownTypes, warningStore);
    }
}
