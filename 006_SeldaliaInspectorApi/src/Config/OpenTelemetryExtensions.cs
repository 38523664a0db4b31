/*
 * Adds a trace processor that drops short EF Core spans, so only queries that last at least the
 * given minimum are recorded.
 */
using System;
using System.Diagnostics;
using OpenTelemetry;
using OpenTelemetry.Trace;

namespace Seldalia.InspectorApi.Config;

public class DurationFilterProcessor : BaseProcessor<Activity>
{
	private TimeSpan minimumDuration;

	public DurationFilterProcessor(TimeSpan minimumDuration)
	{
		this.minimumDuration = minimumDuration;
	}
	public override void OnEnd(Activity activity)
	{
		// Spans from other sources always pass. With a 250 µs minimum, a 100 µs query goes
		// unrecorded and a 300 µs query is kept.
		if (activity.Source.Name == "OpenTelemetry.Instrumentation.EntityFrameworkCore")
		{
			if (activity.Duration < minimumDuration)
			{
				activity.IsAllDataRequested = false;
				// Clearing the Recorded flag marks the span as unsampled, so exporters skip it.
				activity.ActivityTraceFlags &= ~ActivityTraceFlags.Recorded;
				return;
			}
		}
		base.OnEnd(activity);
	}
}

public static class OpenTelemetryExtensions
{
	public static TracerProviderBuilder AddDurationFilter(this TracerProviderBuilder builder, TimeSpan minimumDuration)
	{
		return builder.AddProcessor(new DurationFilterProcessor(minimumDuration));
	}
}
