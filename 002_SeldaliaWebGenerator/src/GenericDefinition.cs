/*
 * Models open generic definitions, their type parameters, and closed instances built from a
 * definition plus argument types. Each record overrides DependenciesInner to report the types it
 * refers to.
 */
namespace Seldalia.WebGenerator;

public record GenericDefinitionType(Type ClrType) : ComplexType(ClrType)
{
    private readonly List<GenericDefinitionParameterType> _genericArguments = [];

    /// <summary>
    /// Unlike ComplexType, this list also includes the type parameters, merged with the base type
    /// and property types.
    /// </summary>
    protected override List<BasicType> DependenciesInner => new List<BasicType> { InheritsFrom }
        .Union(GenericArguments)
        .Union(Properties.Select(r => r.Type))
        .ToList();

    public List<GenericDefinitionParameterType> GenericArguments => _genericArguments;

    public override string ToString() => $"[{GetType().Name}]: {ClrType?.ToString() ?? "null"}";
}

public record GenericDefinitionParameterType(Type ClrType) : BasicType(ClrType)
{
    public override string ToString() => $"[{GetType().Name}]: {ClrType?.ToString() ?? "null"}";
}

public record GenericInstanceType(Type ClrType) : ComplexType(ClrType)
{
    private GenericDefinitionType _genericDefinition;
    private readonly List<BasicType> _genericArguments = [];

    /// <summary>
    /// An instance reports only its definition and its argument types, not its properties or base
    /// type. For example, List&lt;int&gt; would give the List&lt;T&gt; definition and int.
    /// </summary>
    protected override List<BasicType> DependenciesInner => new List<BasicType> { GenericDefinition }
        .Union(GenericArguments)
        .ToList();

    /// <summary>
    /// Because this is required, an initializer must set it, so DependenciesInner has a definition
    /// to list.
    /// </summary>
    public required GenericDefinitionType GenericDefinition
    {
        get => _genericDefinition;
        set => _genericDefinition = value;
    }

    public List<BasicType> GenericArguments
    {
        get => _genericArguments;
        init => _genericArguments = value;
    }

    public override string ToString() => $"[{GetType().Name}]: {ClrType?.ToString() ?? "null"}";
}
