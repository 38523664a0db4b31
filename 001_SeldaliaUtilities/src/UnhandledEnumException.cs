/*
 * Exception for an enum value that a switch does not handle. Its message names the value and the
 * enum type, and the static helpers create or throw it.
 */
namespace Seldalia.Utilities;

public class UnhandledEnumException<T>(T enumVal) : Exception
    where T : Enum
{
    public override string Message => $"Unknown value {enumVal} for enum of type {typeof(T).Name}";
}

public static class UnhandledEnumException
{
    public static UnhandledEnumException<T> Create<T>(T enumVal) where T : Enum => new(enumVal);
    public static void Throw<T>(T enumVal) where T : Enum => throw new UnhandledEnumException<T>(enumVal);
}
