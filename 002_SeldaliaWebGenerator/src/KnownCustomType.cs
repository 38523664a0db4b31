/*
 * The custom types PathFinder can be asked to locate.
 */
namespace Seldalia.WebGenerator;

public enum KnownCustomType
{
    Date,
    DateTime,
    Timespan
}
