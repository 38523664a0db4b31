/*
 * Decimal closeness test; the comparison is strict, so a difference of exactly delta counts as
 * unequal.
 */
namespace Seldalia.Utilities;

public static class MathUtils
{
    public static bool ApproxEq(decimal a, decimal b, decimal delta = 0.01m) => Math.Abs(a - b) < delta;
}
