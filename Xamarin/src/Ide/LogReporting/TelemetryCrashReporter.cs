/*
 * Connects telemetry to the logging crash-reporter hook: each crash passed to ReportCrash is
 * forwarded unchanged to TelemetryService.ReportCrash, and TelemetryService registers an instance
 * of this class.
 */
using System;
using System.Collections.Generic;
using Microsoft.ApplicationInsights.DataContracts;
using MonoDevelop.Core;
using MonoDevelop.Core.LogReporting;

namespace Xamarin.Ide.LogReporting
{
	public class TelemetryCrashReporter : CrashReporter
	{
		public override void ReportCrash (Exception ex, bool willShutDown, IEnumerable<string> tags)
		{
			TelemetryService.ReportCrash (ex, willShutDown, tags);
		}
	}
}
