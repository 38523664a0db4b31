/*
 * Walks a type tree and returns the path of every occurrence of the requested custom types. Paths
 * start at "$", and each step adds a segment: ".name" for a property, ".[]" for array entries,
 * ".<>" for dictionary values and ".{disc=value}" for a union member. Nullable wrappers and
 * non-union base types add nothing. Example: a Date property on array entries gives
 * "$.[].<camel-cased name>".
 */
using Seldalia.WebGenerator;

namespace Seldalia.WebGenerator;

public class PathFinder
{
    private readonly KnownCustomType[] knownTypes;
    private readonly WarningStore warningStore;

    public PathFinder(KnownCustomType[] knownTypes, WarningStore warningStore)
    {
        this.knownTypes = knownTypes;
        this.warningStore = warningStore;
    }
    public List<CustomTypePath> FindCustom(BasicType type)
    {
        var results = new List<CustomTypePath>();
        // The walk starts at the root "$" with an empty visited chain and a depth guard created
        // with a limit of 500.
        FindCustomInner(type, "$", results, new DepthGuard(500), []);
        return results;
    }
 
    private void FindCustomInner(BasicType type, string path,
        List<CustomTypePath> results, DepthGuard depthGuard, List<BasicType> visitedTypes)
    {
        // Only complex types stop at a repeat, which ends self-referencing types. Other kinds are
        // walked again.
        if (type is ComplexType && visitedTypes.Contains(type)) {
            return;
        }

        // The visited list is copied for each branch, so it holds only the current chain. A type
        // used by two sibling properties is walked, and reported, under both.
        var newVisitedTypes = new List<BasicType>(1 + visitedTypes.Count);
        newVisitedTypes.AddRange(visitedTypes);
        newVisitedTypes.Add(type);

        // The guard is entered with the current path and disposed when this call returns.
        using var guard = depthGuard.Enter(path);

        // The match is recorded, and the walk still carries on through the checks below, which are
        // independent ifs rather than else-ifs.
        if (type is CustomType ct && knownTypes.Contains(ct.KnownType)) {
            results.Add(new CustomTypePath(path, ct.KnownType));
        }

        if (type is NullableType nt) {
            FindCustomInner(nt.UnderlyingType, path, results, depthGuard, newVisitedTypes);
        }
        
        if (type is ArrayType at) {
            FindCustomInner(at.EntryType, path + ".[]", results, depthGuard, newVisitedTypes);
        }
        
        if (type is DictionaryType dt) {
            // Dictionary value type
            FindCustomInner(dt.ValueType, path + ".<>", results, depthGuard, newVisitedTypes);
        }
        
        if (type is UnionBase union) {
            // With SkipHydrationPaths set, no path inside the union is reported and a warning
            // names the path instead.
            if (union.SkipHydrationPaths) {
                warningStore.Add("Skipping hydration paths for " + path);
                return;
            }
            FindCustomInner(union.InheritsFrom, path, results, depthGuard, newVisitedTypes);
            foreach (var item in union.UnionItems) {
                // The segment uses the discriminator's integer value, e.g. "{<camel-cased
                // discriminator>=2}" for a member whose value is 2.
                var disc = $"{EmitTypeUtils.NameToCamelCase(union.Discriminator.Name)}={(int)item.DiscriminatorValue}";
                FindCustomInner(item, path + ".{" + disc + "}", results, depthGuard, newVisitedTypes);    
            }

            // Returning here keeps the ComplexType branch below from also walking a union.
            return;
        }

        if (type is ComplexType complexType) {
            foreach (var prop in complexType.Properties) {
                FindCustomInner(prop.Type, path + "." + EmitTypeUtils.NameToCamelCase(prop.Name), results, depthGuard, newVisitedTypes);
            }

            // A union base is not walked from a subtype, so union members get paths only through
            // their discriminated segments.
            if (complexType.InheritsFrom is not null && complexType.InheritsFrom is not UnionBase) {
                FindCustomInner(complexType.InheritsFrom, path, results, depthGuard, newVisitedTypes);    
            }
        }
    }
}
