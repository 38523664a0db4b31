namespace Seldalia.WebGenerator;

public class ModuleApiEntry
{
    public ApiEntry Endpoint { get; init; }
    // When Property String is null => the result is the complete payload
    public List<PropertySerializationMeta> OutgoingCustomTypePaths { get; init; } = [];
    // When Property String is null => the parameter is the complete payload
    public List<PropertySerializationMeta> IncomingCustomTypePaths { get; init; } = [];
}

public class PropertySerializationMeta
{
    public string Property { get; init; }
    public KnownCustomType Type { get; init; }
    /// <summary>
    /// Paths into the payload where values of this custom type sit, with duplicates removed.
    /// </summary>
    public HashSet<string> Paths { get; init; }
}

public record PackageImport
{
    public BasicType Type { get; set; }
    public string PackageId { get; set; }
}
