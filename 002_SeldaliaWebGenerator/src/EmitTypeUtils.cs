/*
 * Renders a type-model type as the TypeScript expression written where the type is referenced,
 * such as property types and generic arguments. It recurses through nullable, array, dictionary
 * and generic-instance wrappers and uses the bare name for enums, complex and other named types.
 * The date-like custom types map to Luxon class names, and NameToCamelCase lowercases the first
 * character of a property name.
 */
namespace Seldalia.WebGenerator;

public static class EmitTypeUtils
{
    public static string GetTypeCallSite(BasicType type)
    {
        string cs;
        // Cases are tested in order, so the specific kinds such as EnumType must come before the
        // general ComplexType and NamedType cases that would also match them.
        switch (type)
        {
            case PrimitiveType primitiveType:
                cs = primitiveType.CallSite;
                break;
            case CustomType customType:
                cs = GetCustomTypeCallSite(customType);
                break;
            case NullableType nullableType:
                // A nullable X renders as "X | null". Nested wrappers recurse, so a nullable array
                // of X gives "X[] | null".
                cs = $"{GetTypeCallSite(nullableType.UnderlyingType)} | null";
                break;
            case ArrayType arrayType:
                // A nullable entry is a union, so it is parenthesised for the suffix to apply to it all.
                cs = arrayType.EntryType is NullableType ? $"({GetTypeCallSite(arrayType.EntryType)})[]" : GetTypeCallSite(arrayType.EntryType) + "[]";
                break;
            case DictionaryType dictionaryType:
                // Key and value types are rendered recursively, giving for example "Record<K, V>".
                cs = $"Record<{GetTypeCallSite(dictionaryType.KeyType)}, {GetTypeCallSite(dictionaryType.ValueType)}>";
                break;
            case EnumType enumType:
                cs = enumType.Name;
                break;
            case GenericInstanceType genericInstanceType:
                cs = GetGenericInstanceCallSite(genericInstanceType);
                break;
            case GenericDefinitionType:
                throw new InvalidOperationException();
            case GenericDefinitionParameterType:
                // A generic parameter is written by its CLR name, which matches the header that
                // DefinitionEmitter builds for the definition.
                cs = type.ClrType.Name;
                break;
            case ComplexType complexType:
                cs = complexType.Name;
                break;
            case NamedType namedType:
                cs = namedType.Name;
                break;
            default:
                throw new InvalidOperationException();
        }

        return cs;
    }

    private static string GetGenericInstanceCallSite(GenericInstanceType genericInstanceType)
    {
        // Each argument is rendered recursively, so a definition Page with a nullable X argument
        // becomes "Page<X | null>".
        var joined = string.Join(", ", genericInstanceType.GenericArguments.Select(GetTypeCallSite));
        return $"{genericInstanceType.GenericDefinition.Name}<{joined}>";
    }

    private static string GetCustomTypeCallSite(CustomType customType)
    {
        string cs;
        switch (customType.KnownType)
        {
            // Date and DateTime both map to the same DateTime class, so date-only values are not
            // distinguished in the emitted types.
            case KnownCustomType.Date:
                cs = "DateTime";
                break;
            case KnownCustomType.DateTime:
                cs = "DateTime";
                break;
            case KnownCustomType.Timespan:
                cs = "Duration";
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return cs;
    }

    public static string NameToCamelCase(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return name;
        }
        // Only the first character changes: "UserId" becomes "userId" and "ID" becomes "iD". A
        // null or empty name is returned unchanged.
        return $"{char.ToLower(name[0])}{name[1..]}";
    }
}
