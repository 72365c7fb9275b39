/*
 * Hooks IDE lifecycle stages: telemetry starts at initialization, IDE events and edition branding
 * begin once the IDE is up, and telemetry stops at core shutdown.
 */
using MonoDevelop.Ide.Extensions;
using Xamarin.Ide.LogReporting;

namespace Xamarin.IdeCustomization
{
	public class XamarinCustomizer : IdeCustomizer
	{
		protected override void Initialize()
		{
			TelemetryService.Initialize();
		}

		protected override void OnIdeInitialized()
		{
			TelemetryService.EnableIdeEvents();
            ApplicationNameCustomizer.Initialize();
        }

		protected override void OnCoreShutdown()
		{
			TelemetryService.Shutdown();
		}
	}
}
