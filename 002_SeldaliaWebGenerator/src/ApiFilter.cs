/*
 * Drops endpoint entries whose types cannot be carried, using the walker's processed results and
 * logging each rejection as a warning. An entry is kept only if four things hold. Its return type
 * and every parameter type, with everything they depend on, avoid uploaded files and byte arrays.
 * Its query parameters are simple values. A GET carries no body.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Seldalia.WebGenerator;

//Filters out api entries that include blocked types or parameters
public class ApiFilter
{
	
	private TypeWalker _walker;
	private WarningStore _warningStore;

	public ApiFilter(TypeWalker walker, WarningStore warningStore) {
		_walker = walker;
		_warningStore = warningStore;
	}

	public List<ApiEntry> Filter(List<ApiEntry> original)
	{
		var allowed = new List<ApiEntry>();
		foreach (var entry in original) {
			if(IsApiEntryAllowed(entry)) {
				allowed.Add(entry);
			}
		}
		return allowed;
	}


	private bool IsApiEntryAllowed(ApiEntry entry)
	{
		// A null return type maps to BasicType.Null; any other type must already be in the
		// walker's results.
		var returnTypeWithDependencies = _walker.GetForClrType(entry.ReturnType);
		
		if(IsBlockedType(returnTypeWithDependencies)) {
			_warningStore.Add($"Skipping {entry.ActionName} because of return type block: {entry.ReturnType.Name}");
			return false;
		}
		
		foreach (var parameter in entry.Parameters) {
			var parameterTypeWithDependencies = _walker.GetForClrType(parameter.Type);
			if (IsBlockedType(parameterTypeWithDependencies)) {
				_warningStore.Add($"Skipping {entry.ActionName} because of parameter type block: {parameter.Name}");
				return false;
			}

			// Query-bound parameters must be primitive, custom (date and time), nullable or enum,
			// so a List<int> or a complex object on the query is rejected.
			if (parameter.BindingType == BindingType.Query && parameterTypeWithDependencies is not PrimitiveType && parameterTypeWithDependencies is not CustomType && parameterTypeWithDependencies is not NullableType && parameterTypeWithDependencies is not EnumType) {
				_warningStore.Add($"Skipping {entry.ActionName} because of parameter type block on query binding: {parameter.Name}");
				return false;
			}
			if (entry.HttpMethod == "GET" && parameter.BindingType == BindingType.Body) {
				_warningStore.Add($"Skipping {entry.ActionName} because of binding type body on GET: {parameter.Name}");
				return false;
			}
		}
		return true;
	}


	/// <summary>
	/// Checks the type itself plus all its transitive dependencies, so a class with a byte[]
	/// property anywhere below it is blocked.
	/// </summary>
	private bool IsBlockedType(BasicType type)
	{
		var types = type.GetTransitiveDependencies();
		types.Add(type);
		
		return types.Any(x => x.ClrType != null && IsBlockedType(x.ClrType));
	}
	internal static bool IsBlockedType(Type clrType)
	{
		return clrType.IsAssignableTo(typeof(IFormFile)) || clrType.IsAssignableTo(typeof(IFormFileCollection)) || clrType == typeof(byte[]);
	}
}
