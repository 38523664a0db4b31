/*
 * Picks axis bounds and tick spacing that land on round values of 1, 2 or 5 times a power of ten.
 * Calculate calls NiceNum twice and then snaps min and max outward to the tick spacing.
 */
using System;

namespace Seldalia.Utilities;

public static class NiceScale
{
    /// <summary>
    /// Adapted from https://stackoverflow.com/a/326175 and https://stackoverflow.com/a/363452. The classic Graphics
    /// Gems algorithm
    /// </summary>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <param name="maxTicks"></param>
    /// <param name="tickSpacing"></param>
    /// <param name="niceMin"></param>
    /// <param name="niceMax"></param>
    public static void Calculate(
        double min, double max, int maxTicks,
        out double range, out double tickSpacing, out double niceMin, out double niceMax
    )
    {
        // Needs max greater than min and maxTicks above 1, because the logarithm and the division
        // require positive input. For 0 to 97 with 5 ticks, the range rounds up to 100 and the
        // spacing is 100/4 = 25, which becomes 20. The bounds are then 0 and ceil(97/20) × 20 =
        // 100.
        range = NiceNum(max - min, false);
        tickSpacing = NiceNum(range / (maxTicks - 1), true);

        niceMin = Math.Floor(min / tickSpacing) * tickSpacing;
        niceMax = Math.Ceiling(max / tickSpacing) * tickSpacing;
    }

    private static double NiceNum(double range, bool round)
    {
        // Splits the value into a power of ten and a fraction f between 1 and 10. The fraction is
        // snapped to the nearest tick step when round is true, or to the next step up when it is
        // false.
        var exponent = Math.Pow(10, Math.Floor(Math.Log10(range)));
        var f = range / exponent;

        double resF;

        if (round)
        {
            if (f < 1.5)
                resF = 1;
            else if (f < 3)
                resF = 2;
            else if (f < 7)
                resF = 5;
            else
                resF = 10;
        }
        else
        {
            if (f <= 1)
                resF = 1;
            else if (f <= 2)
                resF = 2;
            else if (f <= 5)
                resF = 5;
            else
                resF = 10;
        }

        return resF * exponent;
    }
}
