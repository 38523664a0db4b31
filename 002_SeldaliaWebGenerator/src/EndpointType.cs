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
    /// <summary>
    /// A POST with a JSON body whose answer is read like a query's.
    /// </summary>
    JsonAsset,
    /// <summary>
    /// The answer is a file, not JSON: the client only builds its URL.
    /// </summary>
    Blob,
}
