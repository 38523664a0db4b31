/*
 * Attribute that stores the type-name strings given to its constructor as a list.
 */
namespace Seldalia.InspectorApi.Data;

public class ManuallyMappedAttribute : Attribute
{
    public ManuallyMappedAttribute(params string[] types)
    {
        Types = types.ToList();
    }

    public List<string> Types { get; set; }
}
