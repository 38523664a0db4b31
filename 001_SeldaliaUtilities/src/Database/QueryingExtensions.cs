using System.Linq.Expressions;
using System.Text;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.Utilities.Database;

public static class QueryingExtensions
{
    /// <summary>
    /// Escape character for <see cref="WhereLike{TSource}(System.Linq.IQueryable{TSource},System.Linq.Expressions.Expression{System.Func{TSource,string}},string)"/>
    /// </summary>
    public const char LikeEscapeChar = '\\';
    
    public static IOrderedQueryable<TSource> OrderByDirection<TSource, TKey>(this IQueryable<TSource> source, SortDirection direction, Expression<Func<TSource, TKey>> keySelector)
        => direction switch
        {
            SortDirection.Ascending => source.OrderBy(keySelector),
            _ => source.OrderByDescending(keySelector),
        };
    
    public static IQueryable<TSource> WhereIf<TSource>(this IQueryable<TSource> source, bool condition, Expression<Func<TSource, bool>> predicate)
    {
        
        return condition switch
        {
            // For performance reasons, return the source unchanged
            false => source,
            true => source.Where(predicate)
        };
    }
    
    public static IQueryable<TSource> WhereIfNotNull<TSource, TTarget>(this IQueryable<TSource> source, TTarget target, Expression<Func<TSource, bool>> predicate)
    {
        // The predicate is built regardless of target; only whether it is applied depends on the
        // null check.
        return source.WhereIf(target is not null, predicate);
    }
    
    /// <summary>
    /// Query Where if target is not null, else return source unchanged.
    /// <br />
    /// Allows for creating predicates dependent on the query argument without changing the size of the query arguments, which is easily > 2 GB for our use cases <br />
    /// Note that the query root (i.e. final type of source) must be exactly a Type of TSource. It cannot be supertype of TSource <br />
    /// https://github.com/dotnet/efcore/issues/14935
    /// </summary>
    public static IQueryable<TSource> WhereIfNotNull<TSource, TTarget>(this IQueryable<TSource> source, TTarget target, Func<TTarget, Expression<Func<TSource, bool>>> predicateBuilder)
    {
        if (target is null)
        {
            return source;
        }

        // The builder runs only with a non-null target, so it can dereference target freely.
        return source.Where(predicateBuilder(target));
    }
    
    /// <summary>
    /// Take count if condition, else unchanged
    /// </summary>
    public static IQueryable<TSource> TakeIf<TSource>(this IQueryable<TSource> source, bool condition, int count) 
    {
        return condition ? source.Take(count) : source;
    }
    
    /// <summary>
    /// Perform a SQL LIKE on the Propertysselector of source, using the proper Escapemethods
    /// </summary>
    public static IQueryable<TSource> WhereLike<TSource>(this IQueryable<TSource> source, Expression<Func<TSource, string>> propertySelector, string searchTerm)
    {
        // The term is trimmed and escaped so user-typed % and _ match literally, e.g. "50%"
        // becomes "50\%".
        var escaped = EscapeLikePattern(searchTerm);
        // Wrapped in % on both sides: a contains match. An empty term matches every non-null
        // value.
        var pattern = $"%{escaped}%";
        var parameter = propertySelector.Parameters[0];

        //generate
        //   destargument.Property LIKE '%searchterm%'
        var likeExpression = Expression.Lambda<Func<TSource, bool>>(
            Expression.Call(
                typeof(DbFunctionsExtensions),
                nameof(DbFunctionsExtensions.Like),
                Type.EmptyTypes,
                Expression.Property(null, typeof(EF), nameof(EF.Functions)),
                propertySelector.Body,
                Expression.Constant(pattern),
                Expression.Constant(LikeEscapeChar.ToString())),
            parameter);

        return source.Where(likeExpression);
    }
    
    /// <summary>
    /// <see cref="WhereLike{TSource}"/> Conditionally, else return source unchanged
    /// </summary>
    public static IQueryable<TSource> WhereLikeIf<TSource>(this IQueryable<TSource> source, bool condition, Expression<Func<TSource, string>> propertySelector, string searchTerm)
    {
        return condition ? source.WhereLike(propertySelector, searchTerm) : source;
    }
    
    /// <summary>
    /// <see cref="WhereLike{TSource}"/> If search term is not whitespace, else return source unchanged
    /// </summary>
    public static IQueryable<TSource> WhereLikeIfNotEmpty<TSource>(this IQueryable<TSource> source, string searchTerm, Expression<Func<TSource, string>> propertySelector)
    {
        // Return the source unchanged if there is nothing to search for
        return string.IsNullOrWhiteSpace(searchTerm) ? source : source.WhereLike(propertySelector, searchTerm);
    }    
    
   private static bool IsLikeWildChar(char c) => c == '%' || c == '_';

    public static string EscapeLikePattern(this string pattern)
    {
        // Leading and trailing whitespace never takes part in the match.
        var trim = pattern.Trim();

        var sb = new StringBuilder(trim.Length);

        for (var i = 0; i < trim.Length; i++)
        {
            var c = trim[i];
            
            
            // Escape like-wild-chars and the escape char
            if (IsLikeWildChar(c) || c == LikeEscapeChar)
            {
                sb.Append(LikeEscapeChar);
            }
            
            sb.Append(c);
        }

        return sb.ToString();
    }
}
