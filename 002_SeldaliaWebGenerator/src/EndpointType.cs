namespace Seldalia.WebGenerator;

/// <summary>
/// Ignored endpoints are excluded from generated clients.
/// </summary>
public enum EndpointType
{
    Ignored,
    Query,
    Mutation,
    UrlOnly,
}
