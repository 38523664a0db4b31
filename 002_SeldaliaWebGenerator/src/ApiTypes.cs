/*
 * Data shapes shared by the inspector, walker and filter: an endpoint entry with its parameters,
 * plus attributes that set an endpoint's type or package.
 */
namespace Seldalia.WebGenerator;

public class ApiEntry
{
	public string Path { get; init; }
	public string HttpMethod { get; init; }
	public string ControllerName { get; init; }
	public string ActionName { get; init; }
	public EndpointType EndpointType { get; init; } 
	/// <summary>
	/// Null when the action declares no response type; the walker maps that to BasicType.Null.
	/// </summary>
	public Type ReturnType { get; init; }
	public List<ParameterEntry> Parameters { get; init; } = new List<ParameterEntry>();
	public List<string> PackageIds { get; set; } = new List<string>();
}
public class ParameterEntry
{
	public string Name { get; init; }
	public BindingType BindingType { get; init; }
	public Type Type { get; init; }
}

[AttributeUsage(AttributeTargets.Method)]
public class EndpointTypeAttribute : Attribute
{
	public EndpointTypeAttribute(EndpointType type) {
		Type = type;
	}
	public EndpointType Type { get; set; }
}
/// <summary>
/// Has no AttributeUsage, so it can sit on a controller as well as on an action.
/// </summary>
public class EndpointPackageAttribute : Attribute
{
	public EndpointPackageAttribute(string packageId) {
		PackageId = packageId;
	}
	public string PackageId { get; set; }
}
