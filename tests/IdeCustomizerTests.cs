/*
 * Tests the IDE customizer's telemetry, branding and edition names. Most tests start Example.exe
 * as a child "ide" process with its own properties path, point its --endpoint at a loopback
 * TelemetryListener, then check the JSON lines that arrived and the branding printed on standard
 * output. One test starts the IDE inside this process with XamarinCustomizer and switches usage
 * and crash reporting while commands are dispatched. The rest call Telemetry's static helpers
 * directly, except build info, which is read in a separate AppDomain where Example.exe is the
 * entry assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using MonoDevelop.Components.Commands;
using MonoDevelop.Core;
using MonoDevelop.Ide;
using MonoDevelop.Ide.Gui.Dialogs;
using Xamarin.Components.Ide.Activation;
using Xamarin.Ide.LogReporting;
using Xamarin.IdeCustomization;
using Xunit;

/// <summary>
/// A loopback endpoint that keeps every telemetry item posted to it, one JSON line each.
/// </summary>
sealed class TelemetryListener : IDisposable
{
	readonly HttpListener listener = new HttpListener ();
	/// <summary>
	/// Requests are served on a background thread while tests read Items, so items is only touched
	/// under its own lock.
	/// </summary>
	readonly List<string> items = new List<string> ();
	public readonly string Url;

	public TelemetryListener ()
	{
		// Port 0 lets the system pick a free loopback port; the probe is stopped again once that
		// number is known, so HttpListener can use it.
		var probe = new TcpListener (IPAddress.Loopback, 0);
		probe.Start ();
		var port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop ();
		Url = "http://127.0.0.1:" + port + "/v2/track";
		// The prefix covers the whole port, so the /v2/track path in Url is served, as is any
		// other path.
		listener.Prefixes.Add ("http://127.0.0.1:" + port + "/");
		listener.Start ();
		// A background thread, so a GetContext still waiting when a test ends does not keep the
		// process alive.
		new Thread (Serve) { IsBackground = true }.Start ();
	}

	void Serve ()
	{
		while (listener.IsListening) {
			HttpListenerContext context;
			try {
				// GetContext throws once Dispose closes the listener, which ends this loop and the
				// thread.
				context = listener.GetContext ();
			} catch (Exception) {
				return;
			}
			Stream body = context.Request.InputStream;
			// Compressed bodies are unpacked first so the lines can be split as text.
			if (context.Request.Headers ["Content-Encoding"] == "gzip")
				body = new GZipStream (body, CompressionMode.Decompress);
			var text = new StreamReader (body).ReadToEnd ();
			lock (items)
				items.AddRange (text.Split (new [] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
			context.Response.StatusCode = 200;
			context.Response.Close ();
		}
	}

	public string[] Items {
		// Returns a copy, so callers can enumerate it while the server thread keeps adding.
		get { lock (items) return items.ToArray (); }
	}

	public void Dispose ()
	{
		listener.Close ();
	}
}

public class IdeCustomizerTests
{
	static string TempPropertiesFile ()
	{
		// A fresh path on each call ("N" gives 32 hex digits without hyphens), so no run sees
		// properties saved by another; the file itself is not created here.
		return Path.Combine (Path.GetTempPath (), Guid.NewGuid ().ToString ("N") + ".xml");
	}

	static string RunIde (TelemetryListener listener, params string[] options)
	{
		var exe = Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "Example.exe");
		// Options are joined with plain spaces and are not quoted, so none of them may contain a
		// space.
		var psi = new ProcessStartInfo ("mono", "\"" + exe + "\" ide --endpoint " + listener.Url + " " + string.Join (" ", options)) {
			UseShellExecute = false,
			RedirectStandardOutput = true,
		};
		psi.EnvironmentVariables ["VALVAVIK_PROPERTIES"] = TempPropertiesFile ();
		using (var process = Process.Start (psi)) {
			// Output is read to the end before WaitForExit so the child cannot block on a full
			// pipe.
			var output = process.StandardOutput.ReadToEnd ();
			process.WaitForExit ();
			Assert.Equal (0, process.ExitCode);
			return output;
		}
	}

	[Fact]
	public void OptedOutSessionSendsOnlyTheOptedInPropertyAndBrandingStaysPlain ()
	{
		using (var listener = new TelemetryListener ()) {
			var output = RunIde (listener);
			// With no options the child sends exactly one item: the posted property IsOptedIn with
			// the value False.
			var item = Assert.Single (listener.Items);
			Assert.Contains ("\"name\":\"context/postproperty\"", item);
			Assert.Contains ("\"Context.Default.XS.Core.User.IsOptedIn\":\"False\"", item);
			// Plain branding: the long name printed is the bare application name, and the about
			// image is AboutImage.png.
			Assert.Contains ("ApplicationLongName: " + BrandingService.ApplicationName + "\n", output);
			Assert.Contains ("AboutDialogImage.Name: AboutImage.png\n", output);
		}
	}

	[Fact]
	public void OptedInSessionSendsCommandExceptionAndSessionEnd ()
	{
		using (var listener = new TelemetryListener ()) {
			RunIde (listener, "--usage", "on");
			var items = listener.Items;
			// Opted in, the run yields exactly three items: a command, an exception and the
			// session end.
			Assert.Equal (3, items.Length);
			var command = items.Single (i => i.Contains ("\"name\":\"xs/core/command\""));
			Assert.Contains ("\"XS.Core.Command.ID\":\"MonoDevelop.Ide.Commands.ProjectCommands.Build\"", command);
			Assert.Contains ("\"XS.Core.Command.Source\":\"MainMenu\"", command);
			Assert.Contains ("\"XS.Core.Command.Duration\":", command);
			var exception = items.Single (i => i.Contains ("\"AppExceptions\""));
			Assert.Contains ("\"XS.Core.Exception.Tag\":\"example\"", exception);
			Assert.Contains ("\"XS.Core.Exception.Tag.Count\":\"1\"", exception);
			Assert.Contains (items, i => i.Contains ("\"name\":\"xs/core/sessionend\"") && i.Contains ("\"Context.Default.XS.Core.User.IsOptedIn\":\"True\""));
		}
	}

	// The only test that starts the IDE in this process: the telemetry service starts once a process.
	[Fact]
	public void OptInsSwitchTrackingWhileTheIdeRunsAndAShutdownCrashIsSentAtOnce ()
	{
		// RunIde is not used here, so the properties path has to be set in this process, before
		// IdeApp.Initialize.
		Environment.SetEnvironmentVariable ("VALVAVIK_PROPERTIES", TempPropertiesFile ());
		using (var listener = new TelemetryListener ()) {
			PropertyService.Set ("Telemetry.Endpoint", listener.Url);
			// Both start off; the "Off." commands are dispatched while usage reporting is off, and
			// none of them may appear among the items below.
			LoggingService.ReportUsage = false;
			LoggingService.ReportCrashes = false;
			IdeApp.Initialize (new XamarinCustomizer ());
			try {
				IdeApp.CommandService.DispatchCommand ("Off.Before");
				LoggingService.ReportUsage = true;
				IdeApp.CommandService.DispatchCommand ("On.Tracked");
				LoggingService.ReportUsage = false;
				IdeApp.CommandService.DispatchCommand ("Off.After");

				LoggingService.ReportCrashes = true;
				LoggingService.ReportUnhandledException (new InvalidOperationException ("fatal"), true, "shutdown");
				// Sent before ReportCrash returned: the shutdown crash flushes everything tracked so far.
				var items = listener.Items;
				Assert.Contains (items, i => i.Contains ("\"message\":\"fatal\""));
				Assert.Contains (items, i => i.Contains ("\"XS.Core.Command.ID\":\"On.Tracked\""));
				Assert.DoesNotContain (items, i => i.Contains ("Off."));
				Assert.Equal (BrandingService.ApplicationName, BrandingService.ApplicationLongName);
			} finally {
				// Exit runs in finally so the IDE is shut down even when an assertion fails.
				IdeApp.Exit ();
			}
		}
	}

	[Theory]
	[InlineData (XamarinEdition.Business, "Business")]
	[InlineData (XamarinEdition.Enterprise, "Enterprise")]
	[InlineData (XamarinEdition.EnterpriseUnknown, "Enterprise")]
	[InlineData (XamarinEdition.Indie, "Indie")]
	[InlineData (XamarinEdition.Starter, "Starter")]
	[InlineData (XamarinEdition.Individual, "Community")]
	[InlineData (XamarinEdition.Professional, "Professional")]
	[InlineData (XamarinEdition.TrialBusiness, "TrialBusiness")]
	[InlineData (XamarinEdition.None, "")]
	public void EditionNames (XamarinEdition edition, string name)
	{
		// Most editions keep their enum name; EnterpriseUnknown becomes "Enterprise", Individual
		// becomes "Community" and None gives an empty string.
		Assert.Equal (name, edition.GetValvaVikEditionName ());
	}

	// Build info sits beside the entry assembly, which the test host lacks: the start is the entry
	// assembly of a domain of its own.
	static string ReadBuildInfo (string text)
	{
		var directory = AppDomain.CurrentDomain.BaseDirectory;
		var buildInfo = Path.Combine (directory, "buildinfo");
		// The domain's base directory is the test directory, so Example.exe and buildinfo are both
		// found there.
		var domain = AppDomain.CreateDomain ("buildinfo", null, directory, null, false);
		try {
			File.WriteAllText (buildInfo, text);
			// Running Example.exe's entry point with no arguments makes it the entry assembly of
			// that domain before the callback reads build info.
			domain.ExecuteAssembly (Path.Combine (directory, "Example.exe"), new string[0]);
			domain.DoCallBack (ReadBuildInfoInDomain);
			// The result comes back as a string in the domain's data; unloading the domain and
			// deleting buildinfo in finally keeps later calls from seeing this text.
			return (string)domain.GetData ("result");
		} finally {
			AppDomain.Unload (domain);
			File.Delete (buildInfo);
		}
	}

	static void ReadBuildInfoInDomain ()
	{
		// Pairs are joined as key=value with ';' so the test can compare a single string.
		AppDomain.CurrentDomain.SetData ("result", string.Join (";", Telemetry.GetBuildInfo ().Select (p => p.Key + "=" + p.Value)));
	}

	[Fact]
	public void BuildInfoTakesKeyValueLinesAndABareRevision ()
	{
		// Traced: "Release ID: 42" gives BuildNumber=42, "Git revision: abc123" gives
		// BranchName=abc123 and the build date line adds nothing; a file holding only a bare
		// token, trimmed, gives just BranchName.
		Assert.Equal ("Context.Default.XS.Core.BuildNumber=42;Context.Default.XS.Core.BranchName=abc123",
			ReadBuildInfo ("Release ID: 42\nGit revision: abc123\nBuild date: 2026:12:13\n"));
		Assert.Equal ("Context.Default.XS.Core.BranchName=deadbeef", ReadBuildInfo ("\n  deadbeef  \n"));
	}

	[Fact]
	public void TelemetryValueRules ()
	{
		// Values are joined with '|'; a single value stands alone and an empty array gives "".
		Assert.Equal ("a|b|c", Telemetry.GetSeparatedValues (new [] { "a", "b", "c" }));
		Assert.Equal ("a", Telemetry.GetSeparatedValues (new [] { "a" }));
		Assert.Equal ("", Telemetry.GetSeparatedValues (new string[0]));

		// Empty and null input both give "" rather than a hash.
		Assert.Equal ("", Telemetry.HashUserData (""));
		Assert.Equal ("", Telemetry.HashUserData (null));
		// The hash does not contain the plain text, equals itself for equal input and differs here
		// for a different address.
		var hash = Telemetry.HashUserData ("user@example.org");
		Assert.DoesNotContain ("user", hash);
		Assert.Equal (hash, Telemetry.HashUserData ("user@example.org"));
		Assert.NotEqual (hash, Telemetry.HashUserData ("other@example.org"));

		// A single null tag still counts as 1 and is written as an empty string.
		var metadata = Telemetry.GetCrashMetadata (new Exception (), false, new string[] { null });
		Assert.Equal ("1", metadata ["XS.Core.Exception.Tag.Count"]);
		Assert.Equal ("", metadata ["XS.Core.Exception.Tag"]);
	}

	[Fact]
	public void UserIdIsKeptAcrossCalls ()
	{
		bool isNew;
		var id = Telemetry.GetUserId (out isNew);
		Assert.Equal (32, id.Length);
		// A second call must return the same 32-character id and report it as not new.
		Assert.Equal (id, Telemetry.GetUserId (out isNew));
		Assert.False (isNew);
	}
}
