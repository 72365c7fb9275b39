using System;
using System.Collections.Generic;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using MonoDevelop.Core;
using Xamarin.Ide.LogReporting.AppInsights.Channel;

namespace Xamarin.Ide.LogReporting
{
	/// <summary>
	/// Sends telemetry through Application Insights. The endpoint is the "Telemetry.Endpoint"
	/// setting, whose default is the ingestion endpoint.
	/// </summary>
	static class AppInsightsService
	{
		// The channel drops items without an instrumentation key; the endpoint decides where they go.
		const string InstrumentationKey = "00000000-0000-0000-0000-000000000000";

		static TelemetryClient client;
		static InMemoryChannel channel;

		public static void Start ()
		{
			channel = new InMemoryChannel {
				EndpointAddress = PropertyService.Get ("Telemetry.Endpoint", Constants.TelemetryServiceEndpoint),
			};
			var configuration = new TelemetryConfiguration {
				TelemetryChannel = channel,
			};
#pragma warning disable CS0618
			configuration.InstrumentationKey = InstrumentationKey;
#pragma warning restore CS0618
			client = new TelemetryClient (configuration);
		}

		public static void Stop ()
		{
			if (client == null)
				return;
			client.Flush ();
			channel.Dispose ();
			client = null;
		}

		public static void ReportEvent (string eventId, IDictionary<string, string> metadata)
		{
			client?.TrackEvent (eventId, metadata);
		}

		public static void ReportTimedEvent (string eventId, IDictionary<string, string> metadata, IDictionary<string, double> metrics)
		{
			client?.TrackEvent (eventId, metadata, metrics);
		}

		/// <summary>
		/// Sets a property that goes with every later item.
		/// </summary>
		public static void SetContextProperty (string trait, string value)
		{
			if (client != null)
				client.Context.GlobalProperties [trait] = value;
		}

		/// <summary>
		/// Sets the property and posts it at once.
		/// </summary>
		public static void ReportContextProperty (string trait, string value)
		{
			SetContextProperty (trait, value);
			ReportEvent (Telemetry.Events.ContextPostProperty, null);
		}

		public static void ReportContextProperties (string[] traits, string[] values)
		{
			for (int i = 0; i < traits.Length; i++)
				SetContextProperty (traits [i], values [i]);
			ReportEvent (Telemetry.Events.ContextPostProperty, null);
		}

		public static void ReportException (Exception ex, bool willShutDown, IDictionary<string, string> metadata)
		{
			var current = client;
			if (current == null)
				return;
			current.TrackException (ex, metadata);
			if (willShutDown)
				current.Flush ();
		}
	}
}
