/*
 * Turns a sequence into a list, serializes it to JSON with Newtonsoft.Json and writes it to a
 * file, replacing any content already there.
 */
namespace Seldalia.Utilities;

using Newtonsoft.Json;

public static class JsonDump
{
    public static void DumpToFile<T>(string fileName, IEnumerable<T> items)
    {
        var js = JsonConvert.SerializeObject(items.ToList());
        File.WriteAllText(fileName, js);
    }
}
