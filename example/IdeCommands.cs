/*
 * Adds the "ide" command. It points telemetry at the given endpoint, sets usage and crash
 * reporting from options, starts the IDE with the customizer, dispatches one command and reports a
 * sample exception. It then prints two branding values, exits the IDE, and returns 2 when
 * --endpoint is missing.
 */
using System;
using System.Threading;
using MonoDevelop.Core;
using MonoDevelop.Components.Commands;
using MonoDevelop.Ide;
using MonoDevelop.Ide.Gui.Dialogs;
using Xamarin.IdeCustomization;

// ide: the IDE customizer (004) in the host stand-in.
static partial class Program
{
	static partial void RegisterIdeCommands ()
	{
		commands ["ide"] = Ide;
	}

	static int Ide (Options o)
	{
		var endpoint = o.Get ("endpoint");
		if (endpoint == null) {
			Console.Error.WriteLine ("ide needs --endpoint URL (a loopback listener)");
			return 2;
		}
		// Set before IdeApp.Initialize, because AppInsightsService.Start reads this setting when
		// it creates its channel.
		PropertyService.Set ("Telemetry.Endpoint", endpoint);
		// Only the exact value "on" turns reporting on; a missing option or any other value leaves
		// it off.
		LoggingService.ReportUsage = o.Get ("usage", "off") == "on";
		LoggingService.ReportCrashes = o.Get ("crashes", "off") == "on";

		IdeApp.Initialize (new XamarinCustomizer ());
		// With no --command option this dispatches the Build command.
		IdeApp.CommandService.DispatchCommand (o.Get ("command", "MonoDevelop.Ide.Commands.ProjectCommands.Build"), null, CommandSource.MainMenu, null, () => Thread.Sleep (20));
		LoggingService.ReportUnhandledException (new InvalidOperationException ("Example failure"), false, "example");
		// The IDE runs on a moment, long enough for the background crash report to be queued.
		Thread.Sleep (1000);
		Console.WriteLine ("ApplicationLongName: " + BrandingService.ApplicationLongName);
		Console.WriteLine ("AboutDialogImage.Name: " + AboutDialogImage.Name);
		IdeApp.Exit ();
		return 0;
	}
}
