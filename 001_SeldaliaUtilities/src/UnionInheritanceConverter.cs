/*
 * Newtonsoft.Json converter for a class hierarchy rooted at TRoot, where a derived converter
 * supplies the name of the discriminator property. The constructor maps the string form of each
 * known type's discriminator value to that type. WriteJson adds the value to the serialized
 * object, and ReadJson uses it to choose the concrete type. Thread-static flags make CanWrite or
 * CanRead report false once during the nested serializer call, so that call uses default handling
 * instead of re-entering the converter.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Seldalia.Utilities;

public abstract class UnionInheritanceConverter<TRoot> : JsonConverter
{
    [ThreadStatic]
    private static bool _isReading;

    [ThreadStatic]
    private static bool _isWriting;

    private readonly Dictionary<string, Type> _discriminatedTypes = new Dictionary<string, Type>();
    private readonly Type _baseType;

    protected abstract string DiscriminatorName { get; }

    protected UnionInheritanceConverter()
    {
        _baseType = typeof(TRoot);
        // This runs in the base constructor, so the derived DiscriminatorName getter must not rely
        // on state that the derived constructor sets.
        foreach (var type in typeof(TRoot).GetKnownTypes())
        {
            // Each known type needs a public parameterless constructor and a public instance
            // property named DiscriminatorName; two types with the same value make Add throw.
            _discriminatedTypes.Add(ExtractDiscriminator(type), type);
        }
    }

    private string ExtractDiscriminator(Type type)
    {
        var instance = Activator.CreateInstance(type);
        Guard.NotNull(instance);
        var discriminatorValue = type.CallPropertyGetter(instance, DiscriminatorName);
        if (discriminatorValue is null)
        {
            throw new Exception($"Failed to get discriminator value for type {type.Name}");
        }

        // The property value is unboxed as int, so a value of 3 gives the key "3".
        return ((int)discriminatorValue).ToString();
    }

    public string GetDiscriminatorValue(Type type) => ExtractDiscriminator(type);

    protected Type GetDiscriminatorType(JObject jObject, Type objectType, string discriminatorValue)
    {
        if (discriminatorValue is null || !_discriminatedTypes.ContainsKey(discriminatorValue))
        {
            throw new Exception($"Could not find subclass for discriminator {discriminatorValue}");
        }

        return _discriminatedTypes[discriminatorValue];
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        try
        {
            _isWriting = true;
            // FromObject serializes through the same serializer, which asks CanWrite; with
            // _isWriting set, it answers false once, so the object gets default handling instead
            // of recursing here.
            JObject jObject = JObject.FromObject(value, serializer);
            // The discriminator is written as a string and overwrites any property of the same
            // name that the object already produced.
            jObject[DiscriminatorName] = JToken.FromObject(GetDiscriminatorValue(value.GetType()));

            writer.WriteToken(jObject.CreateReader());
        }
        finally
        {
            _isWriting = false;
        }
    }

    public override bool CanWrite
    {
        get
        {
            if (!_isWriting)
            {
                return true;
            }

            // Resetting here means only the first check after the flag is set opts out; later
            // checks, such as those for nested values, return true again.
            _isWriting = false;
            return false;
        }
    }

    public override bool CanRead
    {
        get
        {
            if (!_isReading)
            {
                return true;
            }

            _isReading = false;
            return false;
        }
    }

    /// <summary>
    /// Walks the base-class chain, so TRoot and every class derived from it match; interfaces are
    /// not considered.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        for (var type = objectType; type != null; type = type.GetTypeInfo().BaseType)
        {
            if (type == _baseType)
                return true;
        }

        return false;
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue,
        JsonSerializer serializer)
    {
        // A JSON null produces a null JObject and is returned as null.
        var jObject = serializer.Deserialize<JObject>(reader);

        if (jObject is null)
        {
            return null;
        }

        // The property is found case-insensitively and read as a string; when it is missing, the
        // value is null and GetDiscriminatorType throws.
        var discriminatorValue = jObject.GetValue(DiscriminatorName, StringComparison.OrdinalIgnoreCase)?.Value<string>();
        var targetType = GetDiscriminatorType(jObject, objectType, discriminatorValue);

        // The discriminator is removed before deserializing unless the target's contract has a
        // property with that exact name.
        if (serializer.ContractResolver.ResolveContract(targetType) is not
            JsonObjectContract contract
            || contract.Properties.All(p => p.PropertyName != DiscriminatorName))
            jObject.Remove(DiscriminatorName);
        try
        {
            // With _isReading set, the serializer's CanRead check declines once, so the target
            // type is filled in by default handling.
            _isReading = true;
            return serializer.Deserialize(jObject.CreateReader(), targetType);
        }
        finally
        {
            _isReading = false;
        }
    }
}
