// Stand-in for the Flurl.Http.Newtonsoft package (not served by NuGet): a Newtonsoft.Json
// serializer for Flurl 4's ISerializer and the UseNewtonsoft extension that makes it the default.
using Flurl.Http.Configuration;
using Newtonsoft.Json;

namespace Flurl.Http.Newtonsoft;

public class NewtonsoftJsonSerializer(JsonSerializerSettings? settings = null) : ISerializer
{
    private readonly JsonSerializer _serializer = JsonSerializer.Create(settings);

    public string Serialize(object obj) => JsonConvert.SerializeObject(obj, settings);

    public T Deserialize<T>(string s) => JsonConvert.DeserializeObject<T>(s, settings)!;

    public T Deserialize<T>(Stream stream)
    {
        using var reader = new JsonTextReader(new StreamReader(stream));
        return _serializer.Deserialize<T>(reader)!;
    }
}

public static class NewtonsoftExtensions
{
    /// <summary>
    /// Every client the cache builds from now on serializes with Newtonsoft.Json.
    /// </summary>
    public static IFlurlClientCache UseNewtonsoft(this IFlurlClientCache cache, JsonSerializerSettings? settings = null) =>
        cache.WithDefaults(builder => builder.Settings.JsonSerializer = new NewtonsoftJsonSerializer(settings));
}
