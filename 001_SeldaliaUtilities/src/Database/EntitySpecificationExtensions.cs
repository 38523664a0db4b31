/*
 * Scans the assemblies of the given marker types for classes that implement IEntitySpec<T>. For
 * each such class it calls ModelBuilder.Entity<T>() through reflection, creates the spec with its
 * parameterless constructor, and passes the resulting entity builder to the spec's Build method.
 */
using Microsoft.EntityFrameworkCore;

namespace Seldalia.Utilities.Database;

public static class EntitySpecificationExtensions
{
    /// <summary> Add entity specifications to model builder inside all marker types's Assemblies </summary>
    public static void UseSpecifications(this ModelBuilder modelBuilder, List<Type> markerTypes)
    {
        var interfaceType = typeof(IEntitySpec<>);

        foreach (var markerType in markerTypes)
        {
            var specTypes = markerType.Assembly.GetTypes()
                .Where(r => r.GetInterfaces().Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == interfaceType)
                            && r != interfaceType && r.IsClass)
                .ToList();


            foreach (var specType in specTypes)
            {
                // Single throws if a class implements IEntitySpec<> for more than one entity type;
                // the first generic argument is taken as the entity type.
                var entityType = specType.GetInterfaces()
                    .Where(r => r.IsGenericType && r.GetGenericTypeDefinition() == interfaceType)
                    .Single()
                    .GetGenericArguments()[0];


                // The parameterless generic Entity overload returns the EntityTypeBuilder<T> that
                // Build receives.
                var entityMethod = typeof(ModelBuilder).GetMethod("Entity", Type.EmptyTypes);
                Guard.NotNull(entityMethod);

                var entityRunArgument = entityMethod
                    .MakeGenericMethod(entityType)
                    .Invoke(modelBuilder, [])!;

                // Get the spec's Build method
                var runnerMethod = specType.GetMethod("Build");
                Guard.NotNull(runnerMethod);

                // A spec class without a public parameterless constructor throws here.
                var specInstance = Activator.CreateInstance(specType)!;


                runnerMethod.Invoke(specInstance, [entityRunArgument]);
            }
        }
    }
}
