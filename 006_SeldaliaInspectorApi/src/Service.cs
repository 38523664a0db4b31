/*
 * Attribute used as [Service] on this project's service classes; it adds no members.
 */
using Seldalia.Utilities;
using Microsoft.Extensions.DependencyInjection;

namespace Seldalia.InspectorApi;

public class Service : BaseServiceAttribute
{
}
