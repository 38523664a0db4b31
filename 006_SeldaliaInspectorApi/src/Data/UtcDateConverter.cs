using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Seldalia.InspectorApi.Data;

/// <summary>
/// Stores DateTimes as UTC and reads them back with a UTC kind.
/// </summary>
public class UtcDateConverter() : ValueConverter<DateTime, DateTime>(
    v => v.Kind == DateTimeKind.Local ? v.ToUniversalTime() : v,
    v => v.ForceUtcKind());
