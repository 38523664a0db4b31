/*
 * Keeps one string per file format in memory for the whole app; reads and writes lock the same
 * dictionary, and a format never set yields null.
 */
using Seldalia.Envoice;

namespace Seldalia.InspectorApi.Services;
[Service(Lifetime = ServiceLifetime.Singleton)]
public class AggregatedSchemaCache
{
    private readonly Dictionary<EnvoiceFileFormat, string> _storage = new();

    public string? Get(EnvoiceFileFormat fileFormat)
    {
        lock (_storage)
            return _storage.GetValueOrDefault(fileFormat);
    }

    public void Set(EnvoiceFileFormat fileFormat, string value)
    {
        lock (_storage)
            _storage[fileFormat] = value;
    }
}
