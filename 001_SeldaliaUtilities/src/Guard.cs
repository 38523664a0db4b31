using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace Seldalia.Utilities;

/// <summary>
/// Marks a parameter as checked for null by the method, for analyzers that look for this attribute
/// by name.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
public sealed class ValidatedNotNullAttribute : Attribute
{
    public ValidatedNotNullAttribute()
    {
    }
}

public class Guard
{
    /// <summary>
    /// A heavier method of checking for null that we use in some specific circumstances. Throws a message
    /// that has a little extra info and supplies an ID.
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    /// <typeparam name="TId"></typeparam>
    /// <param name="item"></param>
    /// <param name="itemId"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public static void NullEntity<TEntity, TId>([NotNull] [ValidatedNotNull] TEntity item, TId itemId) where TEntity : class
    {
        // Message text goes into the ParamName argument of ArgumentNullException, since the
        // single-string constructor takes the parameter name.
        if (item != null) return;

        var entityType = typeof(TEntity);

        throw new ArgumentNullException($"Could not find entity of type {entityType.Name} with id={itemId}");
    }

    /// <summary>
    /// This method protects against null values, but it still allows you at compile time, if you've annotated the
    /// type as nullable, to pass in values that admit being null.
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    /// <param name="item"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public static void NotNull<TEntity>([NotNull] [ValidatedNotNull] TEntity item,
        [CallerArgumentExpression("item")] string parameterName = null)
    {
        // This is a static stateless void method and returns nothing, just validates the input at ruintime
        if (item == null) throw new ArgumentNullException(parameterName);
    }

    /// <summary>
    /// Without a message the text starts with ": " and the failing expression is added by the
    /// compiler.
    /// </summary>
    public static void Assert(bool condition, string message = null, [CallerArgumentExpression("condition")] string expression = null)
    {
        if (!condition)
        {
            throw new AssertException(message + ": " + expression);
        }
    }
}

public class AssertException : Exception
{
    public AssertException(string message) : base(message)
    {
    }
}
