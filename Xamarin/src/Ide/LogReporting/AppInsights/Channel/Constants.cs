/*
 * Holds the endpoint address that telemetry data is sent to.
 */
namespace Xamarin.Ide.LogReporting.AppInsights.Channel
{
	class Constants
	{
		internal const string TelemetryServiceEndpoint = "https://dc.services.visualstudio.com/v2/track";
	}
}
