/*
 * Models the types the generator handles as records. BasicType holds the CLR type and a dependency
 * list, which the wrapper records replace with their component types: the nullable's underlying
 * type, the array's entry type, and the dictionary's key and value types. Unwrap strips wrapper
 * layers down to the types inside them, and GetTransitiveDependencies walks the dependency graph
 * depth-first. At the base level, equality and hashing look only at the CLR type, so list lookups
 * such as Contains match on it. Each record overrides ToString and PrintMembers so output is
 * limited to the record's name, the CLR type and that record's own fields.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Text;

namespace Seldalia.WebGenerator;


public record BasicType(Type ClrType) {

    /// <summary>
    /// Null has a null ClrType, and Equals maps null to typeof(void), so Null compares equal to any
    /// BasicType whose ClrType is void.
    /// </summary>
    public static readonly BasicType Null = new PrimitiveType(null, "void");

    private readonly List<BasicType> dependencies = [];
    /// <summary>
    /// At the base this list is always empty; wrapper records override this property with a list of
    /// their component types.
    /// </summary>
    protected virtual List<BasicType> DependenciesInner => dependencies;

    /// <summary>
    /// Null entries are dropped, and callers get a read-only copy rather than the underlying list.
    /// </summary>
    public ReadOnlyCollection<BasicType> Dependencies => DependenciesInner.Where(r => r != null).ToList().AsReadOnly();

    /// <summary>
    /// Returns the innermost types beneath the wrapper layers. Nullable and array recurse into
    /// their inner type, a dictionary keeps only its value type, and a generic instance merges its
    /// arguments' results with its definition's, with Union removing duplicates by Equals. For
    /// example, an array of nullable X yields [X], and any other type yields a list holding just
    /// itself.
    /// </summary>
    public List<BasicType> Unwrap(DepthGuard dg = null!, string path = null!) {
         // The guard with limit 500 is created only at the outermost call, and the same guard is
         // passed down so depth is counted across the whole recursion. Only the nullable case
         // passes a path; the other cases fall back to the runtime type name.
         dg ??= new DepthGuard(500);
         using var _ = dg.Enter(path ?? GetType().ToString());
         return this switch {
            NullableType nullable => nullable.UnderlyingType.Unwrap(dg, $"NullableType<{nullable.UnderlyingType}>"),
            ArrayType array => array.EntryType.Unwrap(dg),
            DictionaryType dict => dict.ValueType.Unwrap(dg),
            GenericInstanceType genericInstance => genericInstance.GenericArguments
                .SelectMany(r => r.Unwrap(dg)).Union(genericInstance.GenericDefinition.Unwrap(dg))
                .ToList(),
            _ => [this]
        };
    }

    /// <summary>
    /// True only for named types that are not generic instances.
    /// </summary>
    public bool IsDefinable() {
        return this is NamedType and not GenericInstanceType;
    }

    public List<BasicType> GetTransitiveDependencies() {
        return GetTransitiveDependenciesInner([]);
    }

    /// <summary>
    /// This is a depth-first walk that shares trackedEntries across the recursion. If A depends on
    /// B and C, and B depends on C, the walk yields [B, C, C]. C is added twice but expanded once.
    /// The root itself is never tracked.
    /// </summary>
    private List<BasicType> GetTransitiveDependenciesInner(List<BasicType> trackedEntries) {
        List<BasicType> fromDependencies = [];

        foreach (BasicType dependency in Dependencies) {
            fromDependencies.Add(dependency);

            // The check comes after the add, so a type reached by several routes appears once per
            // route. It is still expanded only once, which also stops cycles from recursing
            // forever.
            if (trackedEntries.Contains(dependency)) {
                continue;
            }

            trackedEntries.Add(dependency);

            fromDependencies.AddRange(dependency.GetTransitiveDependenciesInner(trackedEntries));
        }

        return fromDependencies;
    }

    #region Overrides

    /// <summary>
    /// Only ClrType is compared, and null counts as void. The dependency list and the runtime
    /// record type are ignored at this level.
    /// </summary>
    public virtual bool Equals(BasicType? other) {
        if (other == null) {
            return false;
        }

        return (ClrType ?? typeof(void)) == (other.ClrType ?? typeof(void));
    }

    public override int GetHashCode() {
        // Returns -1 when ClrType is null.
        return (ClrType)?.GetHashCode() ?? -1;
    }

    /// <summary>
    /// Declared here and in each subclass, because a record otherwise gets a synthesized ToString
    /// that lists all of its members.
    /// </summary>
    public override string ToString() {
        return $"[{GetType().Name}]: {ClrType?.ToString() ?? "null"}";
    }

    protected virtual bool PrintMembers(StringBuilder builder) {
        // Throws InsufficientExecutionStackException when the stack is nearly exhausted, instead
        // of overflowing while printing deeply nested types.
        RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append("ClrType = ");
        builder.Append(ClrType);

        builder.Append(", Dependencies = ");
        builder.Append(Dependencies);
        return true;
    }


    #endregion
}


public record PrimitiveType(Type ClrType, string CallSite) 
    : BasicType(ClrType) {

    #region Overrides

    public override string ToString() {
        return $"[{GetType().Name}]: {ClrType?.ToString() ?? "null"}";
    }

    /// <summary>
    /// Each override appends its own fields after the base members, separated by a comma.
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder) {
        if (base.PrintMembers(builder)) {
            builder.Append(", ");
        }

        builder.Append("CallSite = ");
        builder.Append(CallSite);

        return true;
    }

    #endregion
}

public record CustomType(Type ClrType) : BasicType(ClrType) {
    public required KnownCustomType KnownType { get; set; }

    #region Overrides

    public override string ToString() {
        return $"[{GetType().Name}]: {ClrType?.ToString() ?? "null"}";
    }

    protected override bool PrintMembers(StringBuilder builder) {
        if (base.PrintMembers(builder)) {
            builder.Append(", ");
        }

        builder.Append("KnownType = ");
        builder.Append(KnownType.ToString());

        return true;
    }

    #endregion
}

public record NullableType(Type ClrType) : BasicType(ClrType) {
    /// <summary>
    /// Replaces the base's empty list with the single wrapped type.
    /// </summary>
    protected override List<BasicType> DependenciesInner => [UnderlyingType];
    public required BasicType UnderlyingType { get; init; }

    #region Overrides

    public override string ToString() {
        return $"[{GetType().Name}]: {ClrType?.ToString() ?? "null"}";
    }

    protected override bool PrintMembers(StringBuilder builder) {
        if (base.PrintMembers(builder)) {
            builder.Append(", ");
        }

        builder.Append("UnderlyingType = ");
        builder.Append(UnderlyingType);

        return true;
    }

    #endregion
}

public record ArrayType(Type ClrType) : BasicType(ClrType) {
    protected override List<BasicType> DependenciesInner => [EntryType];
    public required BasicType EntryType { get; init; }

    #region Overrides

    public override string ToString() {
        return $"[{GetType().Name}]: {ClrType?.ToString() ?? "null"}";
    }

    protected override bool PrintMembers(StringBuilder builder) {
        if (base.PrintMembers(builder)) {
            builder.Append(", ");
        }

        builder.Append("EntryType = ");
        builder.Append(EntryType);

        return true;
    }

    #endregion
}

public record DictionaryType(Type ClrType) : BasicType(ClrType) {
    /// <summary>
    /// Both key and value count as dependencies, although Unwrap follows only the value.
    /// </summary>
    protected override List<BasicType> DependenciesInner => [KeyType, ValueType];
    public required BasicType KeyType { get; init; }
    public required BasicType ValueType { get; init; }

    #region Overrides

    public override string ToString() {
        return $"[{GetType().Name}]: {ClrType?.ToString() ?? "null"}";
    }

    protected override bool PrintMembers(StringBuilder builder) {
        if (base.PrintMembers(builder)) {
            builder.Append(", ");
        }

        builder.Append("KeyType = ");
        builder.Append(KeyType);
        builder.Append(", ValueType = ");
        builder.Append(ValueType);

        return true;
    }

    #endregion
}

public record NamedType(Type ClrType) : BasicType(ClrType) {
    public virtual string Name => GetNameFromType();

    /// <summary>
    /// For a type Inner`2 nested in Outer`1, this yields "Outer_Inner".
    /// </summary>
    public string GetNameFromType() {
        static string cleanName(string name) {
            
            // Cuts the generic arity suffix, so "Dictionary`2" becomes "Dictionary"; names without
            // a backtick are returned unchanged.
            int index = name.IndexOf('`');
            if (index < 0) {
                return name;
            }

            return name.Substring(0, index);
        }

        string prefix = "";
        // Only the immediate declaring type becomes a prefix, and ClrType must be non-null because
        // it is dereferenced here.
        if (ClrType.DeclaringType != null) {
            prefix = $"{cleanName(ClrType.DeclaringType.Name)}_";
        }

        return prefix + cleanName(ClrType.Name);
    }

    #region Overrides

    public override string ToString() {
        return $"[{GetType().Name}]: {ClrType?.ToString() ?? "null"}";
    }

    protected override bool PrintMembers(StringBuilder builder) {
        if (base.PrintMembers(builder)) {
            builder.Append(", ");
        }

        builder.Append("Name = ");
        builder.Append(Name);

        return true;
    }

    #endregion
}

public record EnumType(Type ClrType) : NamedType(ClrType) {
    public required List<EnumValue> Values { get; set; }

    #region Overrides

    public override string ToString() {
        return $"[{GetType().Name}]: {ClrType?.ToString() ?? "null"}";
    }

    protected override bool PrintMembers(StringBuilder builder) {
        if (base.PrintMembers(builder)) {
            builder.Append(", ");
        }

        builder.Append("Values = ");
        builder.Append(Values);

        return true;
    }

    #endregion

    /// <summary>
    /// Holds one enum member, with its value widened to long.
    /// </summary>
    public record EnumValue(string Name, long Value) {

        #region Overrides

        /// <summary>
        /// Builds the record-style text "EnumValue { Name = A, Value = 1 }" by hand, through this
        /// record's own PrintMembers.
        /// </summary>
        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("EnumValue");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder)) {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        protected virtual bool PrintMembers(StringBuilder builder) {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Name = ");
            builder.Append(Name);

            builder.Append(", Value = ");
            builder.Append(Value.ToString());

            return true;
        }

        #endregion
    }
}
