/*
 * Converts CLR types into a graph of BasicType schema nodes cached by type. Callers Track root
 * types in any order, then Process walks each one recursively, and GetForClrType reads the cache
 * afterwards. Most nodes are cached before their properties, base types or union members are
 * walked, so self-referencing types resolve to the cached node instead of looping.
 */
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;


namespace Seldalia.WebGenerator;

public class TypeWalker
{
	private IOptions<WebGeneratorOptions> _options;

	/// <summary>
	/// Root types as tracked; duplicates and null are allowed and cost little after the first
	/// because of the cache.
	/// </summary>
	private readonly List<Type> _types;
	/// <summary>
	/// Shared by every Process call and read by GetForClrType, so results accumulate for the
	/// walker's lifetime.
	/// </summary>
	private readonly Dictionary<Type, BasicType> _results;
	
	public TypeWalker(IOptions<WebGeneratorOptions> options)
	{
		_options = options;
		
		_types = new List<Type>();
		_results = new Dictionary<Type, BasicType>();
	}
	
	public void Track(Type type)
	{
		_types.Add(type);
	}
	
	/// Generates "schema" of the given types
	/// 
	/// Usage:
	/// 
	/// typeWalker.Track(typeof(int?))// or adding nested properties can be in arbitrary order
	/// typeWalker.Process() // process all types that were given and output the result
	/// 
	public Dictionary<Type, BasicType> Process()
	{
		foreach (var type in _types)
		{
			// Each root gets a fresh guard, so the limit of 500 applies per root walk rather than
			// across all roots.
			ProcessType(type, new DepthGuard(500));
		}
		return _results;
	}
	
	/// Processes and registers a CLR type, handling nullable, generic, enum, union, and basic types.
	private BasicType ProcessType(Type? type, DepthGuard depthGuard)
	{
		using var d = depthGuard.Enter(type?.Name ?? "NULL");
		
		if(type == null) {
			return BasicType.Null;
		}

		// A hit may be a node whose properties are still being filled, when a type refers back to
		// itself.
		if (_results.TryGetValue(type, out var foundType))
		{
			return foundType;
		}
		// Registers the node in the cache and returns it typed; branches that recurse into
		// properties call this first.
		T BuildType<T>(T innerType) where T : BasicType {
			_results[innerType.ClrType] = innerType;
			return innerType;
		}
		
		// int? becomes a NullableType whose UnderlyingType is the 'number' primitive for int.
		var nullableUnderlyingType = Nullable.GetUnderlyingType(type);
		if (nullableUnderlyingType != null) {
			var underlyingType = ProcessType(nullableUnderlyingType, depthGuard);
			return BuildType(
				new NullableType(type) {
					UnderlyingType = underlyingType
				}
			);
		}
		
		if (type.IsGenericTypeParameter) {
			return BuildType(
				new GenericDefinitionParameterType(type)
			);
		}
		
		if (type == typeof(void))
		{
			return BuildType(new PrimitiveType(type, "void"));
		}
		
		var numberTypes = new List<Type> {
			typeof(sbyte), typeof(byte), 
			typeof(short), typeof(ushort),
			typeof(int), typeof(uint), 
			typeof(long), typeof(ulong), 
			typeof(nint), typeof(nuint),
			typeof(float), typeof(double), typeof(decimal) 
		};
		if (numberTypes.Contains(type))
		{
			return BuildType(new PrimitiveType(type, "number"));
		}
	
		if (type == typeof(bool)) { return BuildType(new PrimitiveType(type, "boolean")); }
		if (type == typeof(char)) { return BuildType(new PrimitiveType(type, "string")); }
		if (type == typeof(string)) { return BuildType(new PrimitiveType(type, "string")); }
		if (type == typeof(Guid)) { return BuildType(new PrimitiveType(type, "string")); }
	
		if (type == typeof(DateTime) || type == typeof(DateTimeOffset)) { return BuildType(new CustomType(type){KnownType = KnownCustomType.DateTime}); }
		if (type == typeof(DateOnly)) { return BuildType(new CustomType(type){KnownType = KnownCustomType.Date}); }
		if (type == typeof(TimeSpan)) { return BuildType(new CustomType(type){KnownType = KnownCustomType.Timespan}); }
		
		// Values are kept as name and long pairs, so enum Color { Red = 1, Blue = 4 } yields (Red,
		// 1) and (Blue, 4).
		if (type.IsAssignableTo(typeof(Enum))) {
			var enumValuesOrigin = Enum.GetValues(type);
			var enumValues = new List<EnumType.EnumValue>();
			foreach (var ev in enumValuesOrigin)
			{
				var name = Enum.GetName(type, ev);
				enumValues.Add(new EnumType.EnumValue(name, Convert.ToInt64(ev)));
			}
		
			return BuildType(
				new EnumType(type) {
					Values = enumValues
				}
			);
		}
	
		// Generic dictionaries and the generic dictionary interfaces must be checked before the
		// IEnumerable case, because every dictionary is also enumerable.
		if (type.IsGenericType && (type.IsAssignableTo(typeof(System.Collections.IDictionary)) || type.GetGenericTypeDefinition() == typeof(IDictionary<,>) || type.GetGenericTypeDefinition() == typeof(IReadOnlyDictionary<,>))) {
			// Dictionary<string, int> gives a string key and a number value.
			var keyType = ProcessType(type.GetGenericArguments()[0], depthGuard);
			var valueType = ProcessType(type.GetGenericArguments()[1], depthGuard);
			
			return BuildType(
				new DictionaryType(type) {
					KeyType = keyType,
					ValueType = valueType
				}
			);
		}
	
		// Uses the first generic argument as the entry type, so List<int> becomes an array of
		// numbers.
		if (type.IsGenericType && type.IsAssignableTo(typeof(System.Collections.IEnumerable))) {
			var entryType = ProcessType(type.GetGenericArguments()[0], depthGuard);
			return BuildType(
				new ArrayType(type) { 
					EntryType = entryType
				}
			);
		}
	
		// byte[] becomes an array of numbers here; ApiFilter blocks it separately.
		if (type.IsArray) {
			var entryType = ProcessType(type.GetElementType(), depthGuard);
			return BuildType(
				new ArrayType(type) { 
					EntryType = entryType
				}
			);
		}
		
		// The first union configuration naming this type as base or member decides how it is
		// built.
		var unionConfiguration = _options.Value.Unions
			.Where(r => r.BaseType == type || 
			            r.UnionMembers.Any(x => x == type))
			.FirstOrDefault();
		if(unionConfiguration != null) {
			if(type.IsGenericType) {
				throw new Exception("Generic unions are not supported");
			}
			
			//Is Base
			if(unionConfiguration.BaseType == type) {
				// The base is cached before members are walked, so a member whose base class is
				// this type finds it in the cache during RegisterParent.
				var baseType = BuildType(new UnionBase(type));
				baseType.SkipHydrationPaths = unionConfiguration.SkipHydrationPaths;
				baseType.Discriminator = new ComplexType.Property(
					unionConfiguration.Discriminator.Name, 
					ProcessType(unionConfiguration.Discriminator.PropertyType, depthGuard)
				);
				baseType.UnionItems = unionConfiguration.UnionMembers.Select((Type r) => {
					return ProcessType(r, depthGuard) as UnionItem;
				}).ToList();
				
				RegisterFields(baseType);
				
				return baseType;
			}
			
			//Is Member
			var instance = Activator.CreateInstance(type);
			if (instance == null) {
				throw new Exception("Failed instance creation for type " + type.Name);
			}

			var unionType = BuildType(new UnionItem(type) {
				DiscriminatorValue = unionConfiguration.Discriminator.GetValue(instance)
			});
			RegisterParent(unionType);
			RegisterFields(unionType);
			
			return unionType;
		}
		
		if (type.IsGenericType) {
			// An open definition such as Page<> is cached first, then each of its parameters must
			// come back as a GenericDefinitionParameterType.
			if(type.IsGenericTypeDefinition) {
				var gdType = BuildType(
					new GenericDefinitionType(type)
				);
				foreach(var param in type.GetGenericArguments()) {
					var genericParamType = ProcessType(param, depthGuard);
					if (genericParamType is not GenericDefinitionParameterType gdpt) {
						throw new InvalidOperationException("Expected GenericDefinitionParameterType but got " + genericParamType.GetType().Name);
					}
					gdType.GenericArguments.Add(gdpt);
				}
				RegisterParent(gdType);
				RegisterFields(gdType);
				return gdType;
			} else {
				// A closed type such as Page<User> reuses the cached Page<> node and adds its
				// walked arguments; its own properties are walked with concrete types, and no
				// parent is registered.
				var genericDefinitionType = ProcessType(type.GetGenericTypeDefinition(), depthGuard);
				if (genericDefinitionType is not GenericDefinitionType gdt) {
					throw new InvalidOperationException("Expected GenericDefinitionType but got " + genericDefinitionType.GetType().Name);
				}
				var genericArguments = type.GetGenericArguments();
				var genericArgumentsTypes = new List<BasicType>();
				foreach(var arg in genericArguments) {
					genericArgumentsTypes.Add(ProcessType(arg, depthGuard));
				}
				
				var genericInstanceType = BuildType(new GenericInstanceType(type) {
					GenericDefinition = gdt,
					GenericArguments = genericArgumentsTypes
				});
				RegisterFields(genericInstanceType);
				return genericInstanceType;
			}
		}

		var complexType = BuildType(new ComplexType(type));
		RegisterParent(complexType);
		RegisterFields(complexType);

		return complexType;

		// Reads the outer call's type; object is skipped, and any other base must resolve to a
		// ComplexType or GenericInstanceType.
		void RegisterParent(ComplexType complexType) {
			var baseType = type.BaseType;
			if(baseType != null && baseType != typeof(object)) {
				var parentType = ProcessType(baseType, depthGuard);
				if (parentType is not ComplexType and not GenericInstanceType) {
					throw new InvalidOperationException($"Expected {nameof(ComplexType)} or {nameof(GenericInstanceType)} but got {parentType.GetType().Name}");
				}
				complexType.InheritsFrom = parentType;
			}
		}
		
		void RegisterFields(ComplexType complexType) {
			// DeclaredOnly leaves inherited properties to the parent node linked through
			// InheritsFrom; properties with Newtonsoft's JsonIgnore are left out.
			foreach (var prop in complexType.ClrType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
				if(prop.GetCustomAttribute<JsonIgnoreAttribute>() != null) {
					continue;
				}
				var propType = ProcessType(prop.PropertyType, depthGuard);
				complexType.Properties.Add(new ComplexType.Property(
					prop.Name,
					propType					
				));
			}
		}
	}
	
	public BasicType GetForClrType(Type type)
	{
		// Null maps to BasicType.Null; any other type not produced by Process makes the dictionary
		// indexer throw KeyNotFoundException.
		if (type == null) {
			return BasicType.Null;
		}
		return _results[type];
	}
}
