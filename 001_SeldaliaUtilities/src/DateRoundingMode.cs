/*
 * Lists rounding units as enum values, from year down to second.
 */
namespace Seldalia.Utilities;

public enum DateRoundingMode
{
    Year,
    Month,
    Day,
    Hour,
    Minute,
    Second
}
