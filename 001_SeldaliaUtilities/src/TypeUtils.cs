/*
 * Decides whether a type is simple: a CLR primitive, an enum, one of the listed value-like types
 * including string, or a Nullable wrapping any of these, such as int? or DateTime?.
 */
namespace Seldalia.Utilities;

public static class TypeUtils
{
    private static List<Type> PrimitiveStructs = new()
    {
        typeof(string),
        typeof(decimal),
        typeof(DateTime),
        typeof(DateTimeOffset),
        typeof(TimeSpan),
        typeof(Guid)
    };

    public static bool IsSimpleType(this Type type)
    {
        var isNullableSimpleType = type.IsGenericType 
                                   && type.GetGenericTypeDefinition() == typeof(Nullable<>)
                                   && IsSimpleType(type.GetGenericArguments()[0]);
        
        return type.IsPrimitive || type.IsEnum || PrimitiveStructs.Contains(type) || isNullableSimpleType;
    }
}
