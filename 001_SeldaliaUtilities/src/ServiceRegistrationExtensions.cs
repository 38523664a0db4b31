/*
 * Registers classes in the DI container by scanning for a marker attribute derived from
 * BaseServiceAttribute. Each class is registered as its own concrete type, with the lifetime set
 * on its attribute.
 */
namespace Seldalia.Utilities;

using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

public class BaseServiceAttribute : Attribute
{
    public ServiceLifetime Lifetime { get; set; } = ServiceLifetime.Transient;
}

public static class ServiceRegistrationExtensions
{
    public static void RegisterByAttribute<T>(this IServiceCollection services) where T : BaseServiceAttribute
    {
        var serviceType = typeof(T);
        // Only the attribute's own assembly is scanned, and a type matches only when it carries
        // exactly T, not an attribute derived from T.
        var eligibleTypes = serviceType.Assembly.GetTypes()
            .Where(x => x.CustomAttributes.Any(x => x.AttributeType == serviceType))
            .ToList();
        foreach (var eligibleType in eligibleTypes)
        {
            var attribute = eligibleType.CustomAttributes
                .Where(r => r.AttributeType.IsAssignableTo(typeof(BaseServiceAttribute)))
                .FirstOrDefault();
            if (attribute is not null)
            {
                // The lifetime comes from the attribute's named arguments, so [My(Lifetime =
                // ServiceLifetime.Scoped)] gives Scoped, and an omitted Lifetime gives Transient.
                var serviceLifetime = (attribute.NamedArguments ?? new List<CustomAttributeNamedArgument>())
                    .Where(r => r.MemberName == "Lifetime")
                    .Select(r => (ServiceLifetime?)(int?)r.TypedValue.Value)
                    .FirstOrDefault() ?? ServiceLifetime.Transient;

                services.Add(new ServiceDescriptor(eligibleType, eligibleType, serviceLifetime));
            }
        }
    }
}
