/*
 * Holds the service name used to identify this API in telemetry, which follows the linked semantic
 * conventions.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.InspectorApi.Services;
using Seldalia.InspectorResources;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace Seldalia.InspectorApi;
#pragma warning disable ASPDEPR002

public static class TelemetryConstants
{
    // https://opentelemetry.io/docs/concepts/semantic-conventions
    public const string ServiceName = "Seldalia.InspectorApi";
}
#pragma warning restore ASPDEPR002
