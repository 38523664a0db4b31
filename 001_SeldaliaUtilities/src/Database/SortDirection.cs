/*
 * Lists the two sort directions, ascending and descending, as enum values.
 */
namespace Seldalia.Utilities.Database;

public enum SortDirection
{
    Ascending,
    Descending
}
