/*
 * Connects the instrumentation consumer hook to telemetry. Whether a counter is supported is
 * decided by Telemetry.SupportedCounter, and only counters with an id are considered. Values and
 * timers are handed to TelemetryService.
 */
using System;
using MonoDevelop.Core.Instrumentation;

namespace Xamarin.Ide.LogReporting
{
	public class TelemetryInstrumentationConsumer : InstrumentationConsumer
	{
		public override bool SupportsCounter (Counter counter)
		{
			return counter.Id != null && Telemetry.SupportedCounter (counter.Id);
		}

		public override void ConsumeValue (Counter counter, CounterValue value)
		{
			TelemetryService.ReportCounter (counter, value);
		}

		public override IDisposable BeginTimer (TimerCounter counter, CounterValue value)
		{
			return TelemetryService.ReportTimedCounter (counter, value);
		}
	}
}
