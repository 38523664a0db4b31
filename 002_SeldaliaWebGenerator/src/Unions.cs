/*
 * Models a discriminated union: a union type that holds a discriminator property and its item
 * types, with each item carrying the value the discriminator takes for it. The union lists its
 * items as dependencies alongside its base and property types.
 */
namespace Seldalia.WebGenerator;

public record UnionBase(Type ClrType) : ComplexType(ClrType)
{
    private ComplexType.Property _discriminator;
    /// <summary>
    /// This field has no initializer, so UnionItems must be set before DependenciesInner is read;
    /// otherwise Union throws on the null source.
    /// </summary>
    private List<UnionItem> _unionItems;
    private bool _skipHydrationPaths;

    /// <summary>
    /// Because the type that generates these entities is singular, this name will always represent the singular generated TypeScript type. 
    /// </summary>
    public override string Name => base.Name + "__Union";

    public ComplexType.Property Discriminator
    {
        get => _discriminator;
        set => _discriminator = value;
    }

    public List<UnionItem> UnionItems
    {
        get => _unionItems;
        set => _unionItems = value;
    }

    public bool SkipHydrationPaths
    {
        get => _skipHydrationPaths;
        set => _skipHydrationPaths = value;
    }

    protected override List<BasicType> DependenciesInner => new List<BasicType> { InheritsFrom }
        .Union(UnionItems)
        .Union(Properties.Select(r => r.Type))
        .ToList();
    
    public override string ToString() => $"[{GetType().Name}]: {ClrType?.ToString() ?? "null"}";
}

public record UnionItem(Type ClrType) : ComplexType(ClrType)
{
    /// <summary>
    /// The value is stored as object, so it can hold any type, and comparing two values falls to
    /// object.Equals.
    /// </summary>
    private object _discriminatorValue;

    public object DiscriminatorValue
    {
        get => _discriminatorValue;
        set => _discriminatorValue = value;
    }
    
    public override string ToString() => $"[{GetType().Name}]: {ClrType?.ToString() ?? "null"}";
}
