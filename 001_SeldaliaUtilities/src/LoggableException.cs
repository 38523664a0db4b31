/*
 * Exception that carries a name-to-value dictionary of extra data for logging, built either from a
 * dictionary, which becomes empty when null, or from the public properties of any object.
 */
namespace Seldalia.Utilities;

public class LoggableException(string message, IDictionary<string, object> structuredData) : Exception(message)
{
    public IDictionary<string, object> StructuredData { get; } = structuredData ?? new Dictionary<string, object>();

    public LoggableException(string message, object structuredData) : this(message, ConvertToDictionary(structuredData))
    {
    }

    private static IDictionary<string, object> ConvertToDictionary(object obj)
    {
        // Each public property becomes an entry, so new { OrderId = 5 } gives the entry OrderId =
        // 5; obj must not be null.
        return obj.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(obj));
    }
}
