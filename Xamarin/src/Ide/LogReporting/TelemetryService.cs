/*
 * Sends IDE telemetry to AppInsightsService, gated on the user's usage and crash-reporting
 * preferences. Initialize runs once: it starts the service, registers the crash reporter,
 * subscribes to preference changes and calls UpdateService. UpdateService combines both
 * preferences into one opted-in state. That state sets EventsCollectionEnabled and
 * CrashReportingEnabled, and it attaches or detaches the instrumentation consumer and the add-in,
 * command and focus handlers. The public reporting methods check those flags before forwarding.
 * Shutdown reports the session end and then stops the service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using MonoDevelop.Core;
using MonoDevelop.Core.Instrumentation;
using MonoDevelop.Ide;
using Mono.Addins;
using MonoDevelop.Components.Commands;

namespace Xamarin.Ide.LogReporting
{
	public static class TelemetryService
	{
		/// <summary>
		/// One shared consumer instance, so each unregister call removes the same object that was
		/// registered.
		/// </summary>
		static TelemetryInstrumentationConsumer eventsConsumer = new TelemetryInstrumentationConsumer ();
		static TelemetryCrashReporter crashReporter = new TelemetryCrashReporter ();

		/// <summary>
		/// When false, Initialize skips starting AppInsightsService and UpdateService treats the
		/// user as opted out.
		/// </summary>
		public static readonly bool Enabled = true;
		static bool initialized;
		/// <summary>
		/// Both flags start false and are set only through UpdateService, so event and crash
		/// reporting stay off until Initialize has run.
		/// </summary>
		static bool EventsCollectionEnabled;
		static bool CrashReportingEnabled;

		public static void ReportSessionStart ()
		{		
			// When the user has not opted in, ContextPostProperty is sent in place of
			// SessionStarted; both events carry no metadata.
			if (EventsCollectionEnabled)
				AppInsightsService.ReportEvent (Telemetry.Events.SessionStarted, null);
			else
				AppInsightsService.ReportEvent (Telemetry.Events.ContextPostProperty, null);
		}

		public static void ReportSessionEnd ()
		{
			if (EventsCollectionEnabled)
				AppInsightsService.ReportEvent (Telemetry.Events.SessionEnded, null);
			else
				AppInsightsService.ReportEvent (Telemetry.Events.ContextPostProperty, null);
		}

		// This properties are being send within each event so it's better to send them as context properties
		public static void ReportContextProperty (string trait, string value, bool isOptOutFriendly = false)
		{
			// isOptOutFriendly lets a property through even when collection is off. A null or
			// empty trait is never sent.
			if ((EventsCollectionEnabled || isOptOutFriendly) && !string.IsNullOrEmpty (trait))
				AppInsightsService.ReportContextProperty (trait, value);
		}

		// This properties are being send within each event so it's better to send them as context properties
		public static void ReportContextProperties (string[] traits, string[] values, bool isOptOutFriendly = false)
		{
			// Unlike ReportContextProperty, this method does not check the traits; the arrays are
			// passed on as given.
			if (EventsCollectionEnabled || isOptOutFriendly)
				AppInsightsService.ReportContextProperties (traits, values);
		}

		public static void SetContextProperty (string trait, string value, bool isOptOutFriendly = false)
		{
			if ((EventsCollectionEnabled || isOptOutFriendly) && !string.IsNullOrEmpty (trait))
				AppInsightsService.SetContextProperty (trait, value);
		}

		public static void IdentifyUserId (string id)
		{
		}

		#region Events collection
		public static void ReportCounter (Counter counter, CounterValue value)
		{
			// Initialize runs only when collection is already on, so this path never starts
			// telemetry by itself.
			if (EventsCollectionEnabled) {
				Initialize ();

				var metadata = Telemetry.GetCounterMetadata (counter, value);
			}
		}

		/// <summary>
		/// Returns a handle whose Dispose runs the completion delegate. When collection is off, the
		/// shared DefaultInstance is returned instead, so callers can always dispose the result.
		/// </summary>
		public static IDisposable ReportTimedCounter (TimerCounter counter, CounterValue value)
		{
			if (EventsCollectionEnabled) {
				Initialize ();

				var metadata = Telemetry.GetCounterMetadata (counter, value);

				return new CompleteOnDisposeHandler (delegate {
					var metrics = Telemetry.GetCounterMetrics (counter, value);
				});
			} else
				return CompleteOnDisposeHandler.DefaultInstance;
		}
		#endregion

		#region Other events
		public static void Track (string eventId, IDictionary<string, string> metadata)
		{
			if (EventsCollectionEnabled)
				AppInsightsService.ReportEvent (eventId, metadata);
		}

		/// <summary>
		/// Timing starts at the call and the event is reported on Dispose, with the elapsed
		/// milliseconds as Duration. For example, disposing 250 ms later reports Duration 250.
		/// </summary>
		public static IDisposable TrackTime (string eventId, Dictionary<string, string> metadata)
		{
			if (EventsCollectionEnabled) {
				var sw = new Stopwatch ();
				sw.Start ();
				return new CompleteOnDisposeHandler (delegate {
					sw.Stop ();
					var metrics = Telemetry.GetTimedEventMetrics (eventId, sw.ElapsedMilliseconds);

					AppInsightsService.ReportTimedEvent (eventId, metadata, metrics);
				});
			} else
				return CompleteOnDisposeHandler.DefaultInstance;
		}
		#endregion

		#region Crash reports

		// Be conservative here, as the app is likely unstable and might not be able to continue with IO operations
		public static void ReportCrash (Exception ex, bool willShutDown, IEnumerable<string> tags)
		{
			// Initialize runs first so that CrashReportingEnabled reflects the current preferences
			// even if nothing else has started telemetry.
			Initialize ();
			if (CrashReportingEnabled) {
				// When the process is shutting down, the crash is reported on the calling thread,
				// because queued pool work may not run before exit. Otherwise the report is queued
				// so the caller does not wait for it.
				if (willShutDown) {
					ReportCrashImmediate (ex, willShutDown, tags);
				} else {
					ReportCrashBackground (ex, willShutDown, tags);
				}
			}
		}

		static void ReportCrashBackground (Exception ex, bool willShutDown, IEnumerable<string> tags)
		{
			// ReportCrashImmediate catches all of its own exceptions, so none escape on the pool
			// thread.
			ThreadPool.QueueUserWorkItem (delegate {
				ReportCrashImmediate(ex, willShutDown, tags);
			});
		}

		static void ReportCrashImmediate (Exception ex, bool willShutDown, IEnumerable<string> tags)
		{
			try {
				var metadata = Telemetry.GetCrashMetadata(ex, willShutDown, tags);

				AppInsightsService.ReportException (ex, willShutDown, metadata);
			} catch {
				// Ignore all exceptions if we fail to report crashes
				// This is to avoid infinite loops in the telemetry service if something wrong happens there
			}
		}
		#endregion

		internal static void Initialize ()
		{
			if (initialized) {
				// Nothing to do here
				return;
			}

			// The flag is set before any other step, so a repeated call returns at once, even one
			// made while these steps are still running. After this, any change to either
			// preference re-runs UpdateService.
			initialized = true;
			if (Enabled) {
				AppInsightsService.Start ();
				LoggingService.RegisterCrashReporter (crashReporter);
			}

			LoggingService.ReportCrashesChanged += delegate {
				UpdateService();
			};
			LoggingService.ReportUsageChanged += delegate {
				UpdateService();
			};

			// Enable/Disable event/crash reporting
			UpdateService ();
		}

		/// <summary>
		/// Attaches the IDE handlers once IdeApp is up. This covers the case where opt-in happened
		/// before the IDE was initialized and EnableIdeEventTracking attached nothing.
		/// </summary>
		internal static void EnableIdeEvents ()
		{
			if (EventsCollectionEnabled)
				EnableIdeEventTracking ();
		}

		internal static void Shutdown ()
		{
			// The session end is reported before Stop, while the service is still running.
			ReportSessionEnd ();
			AppInsightsService.Stop ();
		}

		static void UpdateService ()
		{
			// A preference counts only when Enabled is true and the user has set it; an unset
			// preference reads as false. For example, ReportUsage unset and ReportCrashes true
			// give optedIn true, which turns on both event tracking and crash reporting.
			var reportUsageEvents = Enabled && LoggingService.ReportUsage.HasValue ?
				LoggingService.ReportUsage.Value
				: false;
			var reportUncaughtExceptions = Enabled && LoggingService.ReportCrashes.HasValue ?
				LoggingService.ReportCrashes.Value
				: false;
			var optedIn = reportUsageEvents || reportUncaughtExceptions;

			if (!optedIn) {
				DisableEventTracking ();
			}
			
			// The opted-in state is written as a context property whether it is true or false.
			if (Enabled)
				AppInsightsService.SetContextProperty (Telemetry.Properties.OptedIn, optedIn.ToString ());
			if (optedIn) {
				EnableCoreEventTracking ();
				EnableIdeEventTracking ();
			} else {
				DisableEventTracking ();
			}

			// Crash reporting follows the combined opt-in state, not ReportCrashes alone.
			CrashReportingEnabled = optedIn;
		}

		/// <summary>
		/// Detaches everything first, so repeated calls (one per preference change) leave a single
		/// registration and a single subscription per handler.
		/// </summary>
		static void EnableCoreEventTracking ()
		{
			// Enable/Disable instrumentation
			InstrumentationService.UnregisterInstrumentationConsumer (eventsConsumer);
			AddinManager.AddinLoaded -= HandleAddinLoaded;
			AddinManager.AddinUnloaded -= HandleAddinUnloaded;

			// The flag is raised before the consumer is registered, so ReportCounter and
			// ReportTimedCounter accept values from the moment registration completes.
			EventsCollectionEnabled = true;

			InstrumentationService.RegisterInstrumentationConsumer (eventsConsumer);
			AddinManager.AddinLoaded += HandleAddinLoaded;
			AddinManager.AddinUnloaded += HandleAddinUnloaded;
		}

		static void EnableIdeEventTracking ()
		{
			// Handlers are attached only once IdeApp is initialized; EnableIdeEvents can attach
			// them later.
			if (IdeApp.IsInitialized) {
				IdeApp.CommandService.CommandActivated -= HandleCommandActivated;
				IdeApp.FocusIn -= HandleFocusIn;
				IdeApp.FocusOut -= HandleFocusOut;

				IdeApp.CommandService.CommandActivated += HandleCommandActivated;
				IdeApp.FocusIn += HandleFocusIn;
				IdeApp.FocusOut += HandleFocusOut;
			}
		}

		static void DisableEventTracking ()
		{
			// Clearing the flag first makes the reporting methods and HandleCommandActivated stop
			// sending even before the handlers are detached.
			EventsCollectionEnabled = false;

			InstrumentationService.UnregisterInstrumentationConsumer (eventsConsumer);
			AddinManager.AddinLoaded -= HandleAddinLoaded;
			AddinManager.AddinUnloaded -= HandleAddinUnloaded;

			// IDE events are attached only once the IDE is up, so before that there is nothing
			// more to detach.
			if (!IdeApp.IsInitialized)
				return;

			IdeApp.CommandService.CommandActivated -= HandleCommandActivated;
			IdeApp.FocusIn -= HandleFocusIn;
			IdeApp.FocusOut -= HandleFocusOut;
		}

		#region Event handlers
		static void HandleAddinLoaded (object sender, AddinEventArgs args)
		{
			// Keeps Telemetry's set of loaded add-ins in step with the add-in engine while
			// tracking is on.
			Telemetry.AddAddin (args.AddinId);
		}

		static void HandleAddinUnloaded (object sender, AddinEventArgs args)
		{
			Telemetry.RemoveAddin (args.AddinId);
		}

		static void HandleFocusIn (object sender, EventArgs e)
		{
		}

		static void HandleFocusOut (object sender, EventArgs e)
		{
		}

		static void HandleCommandActivated (object sender, CommandActivationEventArgs args)
		{
			// Telemetry.SupportedCommand accepts every id, so each activation is sent as one timed
			// Command event carrying the id, source, optional option text and duration.
			if (EventsCollectionEnabled && Telemetry.SupportedCommand (args.CommandId.ToString ())) {
				var metadata = Telemetry.GetCommandActivatedMetadata (args);
				var metrics = Telemetry.GetCommandActivatedMetrics (args);
				AppInsightsService.ReportTimedEvent (Telemetry.Events.Command, metadata, metrics);
			}
		}
		#endregion
	}
}
