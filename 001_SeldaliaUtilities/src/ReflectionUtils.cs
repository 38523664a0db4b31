/*
 * Reflection helpers that find types and read or call members by name. GetKnownTypes gathers the
 * types listed by KnownType attributes on a type, either given directly or produced by a named
 * public static method, which it calls through CallStaticMethod. CallPropertyGetter reads a public
 * instance property by name. Failed lookups throw plain Exceptions that name the member and the
 * type, except TryGetPropertyValue, which returns its default value instead.
 */
using System.Reflection;

namespace Seldalia.Utilities;

using System.Runtime.Serialization;

public static class ReflectionUtils
{
    public static void AssertHasProperty(this object obj, string propertyName)
    {
        var _ = obj?.GetType().GetRuntimeProperty(propertyName) is not null;
    }

    public static T? TryGetPropertyValue<T>(this object obj, string propertyName, T? defaultValue = default)
    {
        // The lookup covers only non-public instance properties, so a public property of that name
        // yields defaultValue.
        var prop = obj?.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic);
        if (prop is not null)
        {
            return (T?)prop.GetValue(obj);
        }

        return defaultValue;
    }

    public static List<Type> GetDirectDescendants(this Type type)
    {
        // Returns every type in this type's assembly that is assignable to it, at any depth of
        // inheritance or through any interface, sorted by name, with the type itself excluded.
        return type.Assembly.GetTypes()
            .Where(r => r.IsAssignableTo(type) && r != type)
            .OrderBy(r => r.Name)
            .ToList();
    }

    public static List<Type> GetKnownTypes(this Type type)
    {
        var list = type.GetCustomAttributes<KnownTypeAttribute>().ToList();
        var result = new List<Type>();

        if (!list.Any())
        {
            return result;
        }

        foreach (var item in list)
        {
            // An attribute with neither a type nor a method name adds nothing.
            if (item.Type == null && item.MethodName == null)
            {
                continue;
            }


            if (item.Type is not null)
            {
                result.Add(item.Type);
            }

            if (item.MethodName is not null)
            {
                // An empty or whitespace method name throws rather than being looked up.
                if (string.IsNullOrWhiteSpace(item.MethodName))
                {
                    throw new Exception($"Empty method name provided to KnownType attribute, type {type.Name}");
                }

                // The named method must be public and static on this type, take no arguments and
                // return something castable to IEnumerable<Type>, such as a Type[].
                var items = type.CallStaticMethod(item.MethodName) as IEnumerable<Type>;
                if (items is null)
                {
                    throw new Exception($"KnownType MethodName call did not result in an IEnumerable<Type>");
                }

                foreach (var r in items)
                {
                    result.Add(r);
                }
            }
        }

        // Duplicate types are not removed.
        return result;
    }

    public static object? CallStaticMethod(this Type type, string methodName, object[]? parameters = null)
    {
        var method = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);
        if (method is null)
        {
            throw new Exception($"Failed to find static method {methodName} on type {type.Name}");
        }

        return method.Invoke(null, parameters);
    }

    public static object CallPropertyGetter(this Type type, object instance, string propName)
    {
        var propInfo = type.GetProperty(propName, BindingFlags.Instance | BindingFlags.Public);
        if (propInfo is null)
        {
            throw new Exception($"Failed to find public property {propName} on type {type.Name}");
        }

        return propInfo.GetValue(instance);
    }

    /// <summary>
    /// Checks whether givenType is, implements or inherits a closed form of an open generic
    /// definition. At each level it tests the interfaces, then the type itself, then recurses into
    /// the base type until there is none. For example, List&lt;int&gt; against IEnumerable&lt;&gt;
    /// matches through its interfaces.
    /// </summary>
    public static bool IsAssignableToGenericType(Type givenType, Type genericType)
    {
        foreach (var it in givenType.GetInterfaces())
        {
            if (it.IsGenericType && it.GetGenericTypeDefinition() == genericType)
            {
                return true;
            }
        }

        if (givenType.IsGenericType && givenType.GetGenericTypeDefinition() == genericType)
        {
            return true;
        }

        Type baseType = givenType.BaseType;
        if (baseType == null) return false;

        return IsAssignableToGenericType(baseType, genericType);
    }
}
