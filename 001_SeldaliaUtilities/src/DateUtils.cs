/*
 * Date helpers that fix local time to the Europe/Bucharest zone, convert between DateTime,
 * DateTimeOffset and DateOnly, turn the framework's minimum value into null, and round times down
 * or up to a calendar unit. The zone is looked up once into a static field, and RomanianNow and
 * RomanianToday build on ToRomanianTime. RoundUp uses RoundDown as its floor.
 */
#nullable enable

using System;

namespace Seldalia.Utilities;

public static class DateUtils
{
    /// <summary>
    /// Resolved once when the type is first used. If the host has no zone with this IANA id, the
    /// lookup throws TimeZoneNotFoundException from the type initializer.
    /// </summary>
    private static TimeZoneInfo _romanianTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Bucharest");

    /// <summary>
    /// Compares the raw clock values only, so Kind is ignored. On a tie, Max returns a and Min
    /// returns b.
    /// </summary>
    public static DateTime Max(DateTime a, DateTime b) => a >= b ? a : b;
    public static DateOnly Max(DateOnly a, DateOnly b) => a >= b ? a : b;

    public static DateTime Min(DateTime a, DateTime b) => a < b ? a : b;
    public static DateOnly Min(DateOnly a, DateOnly b) => a < b ? a : b;

    #region DateOnly conversions

    public static DateOnly ToDateOnly(this DateTime dt) => DateOnly.FromDateTime(dt);

    /// <summary>
    /// Throws ArgumentOutOfRangeException when the day does not exist in that month, e.g. day 31 in
    /// a 30-day month.
    /// </summary>
    public static DateOnly WithDay(this DateOnly dt, int day) => new DateOnly(dt.Year, dt.Month, day);

    public static DateOnly StartOfMonth(this DateOnly dt) => WithDay(dt, 1);

    public static DateOnly ToDateOnly(
        this DateTimeOffset dto
    )
    {
        // dto.Date is the calendar date in the value's own offset, not the UTC date.
        return DateOnly.FromDateTime(dto.Date);
    }

    public static DateOnly? ToDateOnly(this DateTime? dt)
    {
        if (dt == null) return null;

        return DateOnly.FromDateTime(dt.Value);
    }

    public static DateOnly? ToDateOnly(this DateTimeOffset? dto)
    {
        if (dto == null) return null;

        return DateOnly.FromDateTime(dto.Value.Date);
    }

    /// <summary>
    /// The result is midnight with Kind Unspecified.
    /// </summary>
    public static DateTime ToDateTime(this DateOnly date) => new DateTime(date.Year, date.Month, date.Day);

    #endregion

    #region Nullifs

    public static DateTime? NullIfDefault(this DateTime date)
    {
        // Only the exact minimum value maps to null, not other early dates.
        if (date == DateTime.MinValue) return null;

        return date;
    }

    public static DateTimeOffset? NullIfDefault(this DateTimeOffset dto)
    {
        // Tests the clock time while ignoring the offset.
        if (dto.DateTime == DateTime.MinValue) return null;

        return dto;
    }

    #endregion

    #region TimeOnly conversions

    public static TimeOnly ToTimeOnly(this DateTime dt) => TimeOnly.FromDateTime(dt);

    #endregion

    public static DateOnly RomanianToday() => RomanianNow().ToDateOnly();

    /// <summary>
    /// Takes UTC now and shifts it into Bucharest time.
    /// </summary>
    public static DateTime RomanianNow() => DateTime.UtcNow.ToRomanianTime();

    public static long ToUnixSeconds(this DateTime dt)
    {
        // Integer division truncates toward zero, so 1,500 ms gives 1 s and -1,500 ms gives -1 s.
        return dt.ToUnixMilliseconds() / 1000L;
    }

    public static long ToUnixMilliseconds(this DateTime dt)
    {
        // Uses raw ticks whatever the Kind, so the value is read as if it were UTC.
        var unixTicks = dt.Ticks / TimeSpan.TicksPerMillisecond;
        var epochTicks = DateTime.UnixEpoch.Ticks / TimeSpan.TicksPerMillisecond;
        return unixTicks - epochTicks;
    }

    /// <summary>
    /// Infrastructural libraries sometimes read a DateTime and set their kind to unspecified, even if they were UTC
    /// before. This can break the conversion in situations where we know better ergo this method overide in such situations
    /// just so it works
    /// </summary>
    /// <param name="dt"></param>
    /// <returns></returns>
    public static DateTime ForceUtcKind(this DateTime dt)
    {
        return DateTime.SpecifyKind(dt, DateTimeKind.Utc);
    }

    public static DateTime ToRomanianTime(this DateTime utcDateTime)
    {
        // ConvertTimeFromUtc reads an Unspecified value as UTC and throws ArgumentException for a
        // Local one.
        return TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, _romanianTimeZone);
    }

    public static DateTime FromRomanianTime(this DateTime roDateTime)
    {
        // Throws ArgumentException for a clock time that falls in the spring-forward gap, or for a
        // value whose Kind is Utc.
        return TimeZoneInfo.ConvertTimeToUtc(roDateTime, _romanianTimeZone);
    }

    public static DateTime RoundDown(this DateTime original, DateRoundingMode mode)
    {
        switch (mode)
        {
            case DateRoundingMode.Year:
                // Each case keeps the fields down to the chosen unit, zeroes the rest and drops
                // sub-millisecond ticks. The Kind is kept, so 14:37:22 with Minute gives 14:37:00.
                return new DateTime(original.Year, 1, 1, 0, 0, 0, 0, original.Kind);
            case DateRoundingMode.Month:
                return new DateTime(original.Year, original.Month, 1, 0, 0, 0, 0, original.Kind);
            case DateRoundingMode.Day:
                return new DateTime(original.Year, original.Month, original.Day, 0, 0, 0, 0, original.Kind);
            case DateRoundingMode.Hour:
                return new DateTime(original.Year, original.Month, original.Day, original.Hour, 0, 0, 0, original.Kind);
            case DateRoundingMode.Minute:
                return new DateTime(original.Year, original.Month, original.Day, original.Hour, original.Minute, 0, 0, original.Kind);
            case DateRoundingMode.Second:
                return new DateTime(original.Year, original.Month, original.Day, original.Hour, original.Minute, original.Second, 0, original.Kind);
            default:
                throw UnhandledEnumException.Create(mode);
        }
    }

    public static DateTime RoundUp(this DateTime original, DateRoundingMode mode)
    {
        // The floor is always advanced by one unit, so a value already on a boundary still moves:
        // 10:00:00 with Hour gives 11:00:00.
        var floor = original.RoundDown(mode);

        switch (mode)
        {
            case DateRoundingMode.Year:
                return floor.AddYears(1);
            case DateRoundingMode.Month:
                return floor.AddMonths(1);
            case DateRoundingMode.Day:
                return floor.AddDays(1);
            case DateRoundingMode.Hour:
                return floor.AddHours(1);
            case DateRoundingMode.Minute:
                return floor.AddMinutes(1);
            case DateRoundingMode.Second:
                return floor.AddSeconds(1);
            default:
                throw UnhandledEnumException.Create(mode);
        }
    }
}
