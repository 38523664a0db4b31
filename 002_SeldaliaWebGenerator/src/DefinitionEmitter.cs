/*
 * Turns a named type from the generator's type model into TypeScript declaration text: enums
 * become `export enum` blocks, complex and generic-definition types become `export type X = { ...
 * }` object types intersected with their base, and unions become an object type plus an alias
 * intersecting it with the parenthesised union of their items. Emit dispatches on the runtime
 * type. Every emitter writes into the one shared TextWriter and returns its text through
 * GetAndClear, so each emit must finish and clear before the next one starts. WriteProperties
 * supplies the object bodies, GetInheritanceTag supplies the `& Base` suffix, and EmitTypeUtils
 * formats the property type references.
 */
namespace Seldalia.WebGenerator;

public class DefinitionEmitter
{
    private readonly TextWriter _tw = new();

    public string Emit(NamedType type)
    {
        string eType;
        // UnionBase and GenericDefinitionType are both passed where a ComplexType is expected, so
        // their cases must come before the ComplexType case or they would take the plain object
        // path.
        switch (type)
        {
            case UnionBase union:
                eType = EmitUnion(union);
                break;
            case GenericDefinitionType genericDef:
                eType = EmitGenericDefinition(genericDef);
                break;
            // A generic instance gets no declaration of its own, because it is written as
            // `Definition<Args>` where it is used, so reaching this case throws.
            case GenericInstanceType:
                throw new InvalidOperationException();
            case ComplexType complexType:
                eType = EmitComplex(complexType);
                break;
            case EnumType enumType:
                eType = EmitEnum(enumType);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type));
        }

        return eType;
    }

    private string EmitGenericDefinition(GenericDefinitionType genericType)
    {
        // For a definition named Page with arguments T and U, the loop yields "Page<T, U, ".
        // TrimEnd then strips the trailing comma and space before ">" is added.
        string typeString = genericType.Name + "<";
        foreach (var argument in genericType.GenericArguments)
        {
            // The CLR parameter name is used, which is the same text EmitTypeUtils writes for a
            // GenericDefinitionParameterType, so the parameters referenced inside the body match
            // the header.
            typeString += argument.ClrType.Name + ", ";
        }

        typeString = typeString.TrimEnd(',', ' ');
        typeString += ">";

        _tw.WriteAligned($"export type {typeString} = {{\n");

        _tw.IncreaseDepth();
        WriteProperties(genericType);
        _tw.DecreaseDepth();
        _tw.WriteAligned($"}}{GetInheritanceTag(genericType)}\n");

        return _tw.GetAndClear();
    }

    private string EmitEnum(EnumType enumType)
    {
        _tw.WriteAligned($"export enum {enumType.Name} {{\n");

        _tw.IncreaseDepth();
        for (var v = 0; v < enumType.Values.Count; v++)
        {
            var value = enumType.Values[v];
            // Only the last value omits the comma, so values A=0 and B=1 produce "A = 0," followed
            // by "B = 1".
            var separator = v == enumType.Values.Count - 1 ? "\n" : ",\n";
            _tw.WriteAligned($"{value.Name} = {value.Value}{separator}");
        }

        _tw.DecreaseDepth();
        _tw.WriteAligned("}\n");

        return _tw.GetAndClear();
    }

    private string EmitUnion(UnionBase type)
    {
        // EmitComplex writes into the same writer and then returns and clears it, so its text is
        // written back as the first chunk. The union's own properties are declared under the name
        // from GetNameFromType.
        _tw.WriteAligned(EmitComplex(type, type.GetNameFromType()));

        // The exported union name is defined as that object type intersected with the alternatives
        // of all union items, one "| Item" line each.
        _tw.WriteAligned($"export type {type.Name} =");
        _tw.WriteAligned($"{type.GetNameFromType()}\n &");
        _tw.WriteAligned("(\n");
        _tw.IncreaseDepth();
        foreach (var ui in type.UnionItems)
        {
            _tw.WriteAligned($"| {ui.Name}\n");
        }

        _tw.DecreaseDepth();
        _tw.WriteAligned(")\n");

        return _tw.GetAndClear();
    }

    private string EmitComplex(ComplexType type, string? nameOverride = null)
    {
        _tw.WriteAligned($"export type {nameOverride ?? type.Name} = {{\n");

        _tw.IncreaseDepth();
        WriteProperties(type);

        _tw.DecreaseDepth();
        _tw.WriteAligned($"}}{GetInheritanceTag(type)}\n");

        return _tw.GetAndClear();
    }

    private void WriteProperties(ComplexType type)
    {
        foreach (var p in type.Properties)
        {
            if (type is UnionBase ub && ub.Discriminator.Name == p.Name)
            {
                // Do not write the discriminator property, because it is also typically a property of the union item, and
                // putting it here - without narrowing the type - breaks TypeScript since `https://github.com/microsoft/TypeScript/issues/18758`.
                continue;
            }

            // For UnionItems, we need to write the discriminator property with the proper enum type specialization, since it's "special",
            // and this is not the layout we're putting in the enum type.
            if (type is UnionItem ui)
            {
                // A union item's discriminator is written as a single enum member type rather than
                // the whole enum, for example `kind: Kind.Circle;`.
                var baseUnion = type.InheritsFrom as UnionBase;
                if (baseUnion != null && baseUnion.Discriminator.Name == p.Name)
                {
                    var discriminatorEnum = p.Type as EnumType;
                    if (discriminatorEnum == null)
                    {
                        throw new Exception($"Unsupported discriminator type {p.Type}");
                    }

                    if (ui.DiscriminatorValue == null)
                    {
                        throw new Exception($"Discriminator value not set for {ui.Name}");
                    }

                    // The discriminator value is cast to int and then to long before object.Equals
                    // compares it, so it matches only members whose Value is a boxed long with
                    // that number. A member stored as a boxed int would not match and would reach
                    // the exception below.
                    var discriminatorMember = discriminatorEnum.Values.Where(r => object.Equals(r.Value, (long)(int)ui.DiscriminatorValue)).FirstOrDefault();
                    if (discriminatorMember == null)
                    {
                        throw new Exception($"Discriminator value {ui.DiscriminatorValue} not found in {discriminatorEnum.Name}");
                    }

                    _tw.WriteAligned($"{GetPropertyName(p)}: {discriminatorEnum.Name}.{discriminatorMember.Name};\n");
                    continue;
                }
            }

            // Each other property gets a camelCase name, with "?" if its type is nullable, and its
            // type from GetTypeCallSite, for example `note?: X | null;`.
            _tw.WriteAligned($"{GetPropertyName(p)}: {EmitTypeUtils.GetTypeCallSite(p.Type)};\n");
        }
    }

    private string? GetInheritanceTag(ComplexType type)
    {
        if (type is UnionItem)
        {
            // A union item is intersected with its union's object-shaped part (the GetNameFromType
            // name), not with the exported union alias.
            return " & " + (type.InheritsFrom as UnionBase)?.GetNameFromType();
        }
        var extends = type.InheritsFrom;

        if (extends is not null)
        {
            return " & " + EmitTypeUtils.GetTypeCallSite(extends);
        }

        // A null tag interpolates as nothing, so a type without a base closes with a bare "}".
        return null;
    }

    private string GetPropertyName(ComplexType.Property property)
    {
        var output = EmitTypeUtils.NameToCamelCase(property.Name);
        // For example, a nullable property "UserName" becomes "userName?".
        if (property.Type is NullableType)
        {
            output += "?";
        }

        return output;
    }
}
