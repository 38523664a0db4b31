/*
 * Models a CLR type with named, typed properties and one base type, and reports the base and each
 * property's type as its dependencies.
 */
namespace Seldalia.WebGenerator;

public record ComplexType(Type ClrType) : NamedType(ClrType)
{
    private List<Property> _properties = [];
    private BasicType _inheritsFrom;

    /// <summary>
    /// Union drops repeated types by record equality, so two properties of the same type yield one
    /// entry.
    /// </summary>
    protected override List<BasicType> DependenciesInner => new List<BasicType> { InheritsFrom }
        .Union(Properties.Select(r => r.Type))
        .ToList();

    public List<Property> Properties
    {
        get => _properties;
        set => _properties = value;
    }

    public BasicType InheritsFrom
    {
        get => _inheritsFrom;
        set => _inheritsFrom = value;
    }

    public override string ToString() => $"[{GetType().Name}]: {ClrType?.ToString() ?? "null"}";

    public record Property(string Name, BasicType Type);
}
