/*
 * Holds the names and helpers that TelemetryService uses for telemetry: fixed event and property
 * names, filters that decide which commands and counters are reported, and builders that turn
 * command activations, counters, timings and crashes into string metadata and numeric metric
 * dictionaries. It keeps a lock-guarded set of loaded add-in ids, which TelemetryService's add-in
 * handlers update. It reads or creates a per-machine user id stored in a text file. It reads the
 * build number and revision from buildinfo files beside the entry assembly, and it hashes user
 * data before sending it. All members are static, and the add-in set is the only state that
 * changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.ApplicationInsights.DataContracts;
using MonoDevelop.Components.Commands;
using MonoDevelop.Core;
using MonoDevelop.Core.Instrumentation;
using MonoDevelop.Core.LogReporting;

namespace Xamarin.Ide.LogReporting
{
	public static class Telemetry
	{
		public static readonly bool UseDeveloperMode = false;

		static readonly string[] SupportedCounters = new string [] {
			"Ide.Initialization",
			"Core.AddinsLoaded",
			"Projects.WorkspaceItemRead",
			"Projects.SolutionItemRead",
			"Projects.MSBuildProjectRead",
			"Projects.MSBuildProjectWritten",
			"Projects.BuildSolution",
			"Projects.BuildProjectAndReferences",
			"Projects.BuildProject",
			"Projects.CleanProject",
			"Projects.BuildMSBuildProject",
			"Projects.CleanMSBuildProject",
			"Projects.RunMSBuildTarget",
			"Projects.ResolveMSBuildReferences",
			"Core.Template.Instantiated",
			"PackageManagement.Package.Installed",
			"PackageManagement.Package.Uninstalled",
			"Ide.Publish.Build.Android",
			"Ide.Publish.Build.iOS",
			"Ide.Publish.Build.Mac",
			"Ide.Publish.Distribute",
			"Ide.Project.Open",
			"Ide.Shell.PadShown",
			"Ide.Shell.DocumentOpened",
			"Ide.Deploy.iOS",
			"Ide.Deploy.Android",
			"NativeLibraryBinding.Build.Android",
			"NativeLibraryBinding.Build.iOS",
			"VersionControl.RepositoryOpened",
		};

		static readonly HashSet<string> SupportedCommands = new HashSet<string> {
			"MonoDevelop.Ide.Commands.ProjectCommands.AddNewProject",
			"MonoDevelop.Ide.Commands.ProjectCommands.AddProject",
			"MonoDevelop.Ide.Commands.ProjectCommands.AddItem",
			"MonoDevelop.Ide.Commands.ProjectCommands.RemoveFromProject",
			"MonoDevelop.Ide.Commands.ProjectCommands.Options",
			"MonoDevelop.Ide.Commands.ProjectCommands.SolutionOptions",
			"MonoDevelop.Ide.Commands.ProjectCommands.ProjectOptions",
			"MonoDevelop.Ide.Commands.ProjectCommands.AddReference",
			"MonoDevelop.Ide.Commands.ProjectCommands.AddNewFiles",
			"MonoDevelop.Ide.Commands.ProjectCommands.AddFiles",
			"MonoDevelop.Ide.Commands.ProjectCommands.NewFolder",
			"MonoDevelop.Ide.Commands.ProjectCommands.AddFilesFromFolder",
			"MonoDevelop.Ide.Commands.ProjectCommands.AddExistingFolder",
			"MonoDevelop.Ide.Commands.ProjectCommands.IncludeToProject",
			"MonoDevelop.Ide.Commands.ProjectCommands.BuildSolution",
			"MonoDevelop.Ide.Commands.ProjectCommands.Build",
			"MonoDevelop.Ide.Commands.ProjectCommands.RebuildSolution",
			"MonoDevelop.Ide.Commands.ProjectCommands.Rebuild",
			"MonoDevelop.Ide.Commands.ProjectCommands.SetAsStartupProject",
			"MonoDevelop.Ide.Commands.ProjectCommands.Run",
			"MonoDevelop.Ide.Commands.ProjectCommands.Clean",
			"MonoDevelop.Ide.Commands.ProjectCommands.CleanSolution",
			"MonoDevelop.Ide.Commands.ProjectCommands.Stop",
			"MonoDevelop.Debugger.DebugCommands.Debug",
			"MonoDevelop.Debugger.DebugCommands.DebugEntry",
			"MonoDevelop.Debugger.DebugCommands.DebugApplication",
			"MonoDevelop.MonoDroid.MonoDroidCommands.UploadToDevice",
			"MonoDevelop.MonoDroid.MonoDroidCommands.CreateAndroidPackage",
			"MonoDevelop.MonoDroid.MonoDroidCommands.RemovePackageFromDevice",
			"MonoDevelop.MonoDroid.MonoDroidCommands.OpenSdkManager",
			"MonoDevelop.MonoDroid.MonoDroidCommands.OpenDebugMonitor",
			"MonoDevelop.MonoDroid.MonoDroidCommands.OpenCommandPrompt",
			"MonoDevelop.MonoDroid.MonoDroidCommands.Profile",
			"MonoDevelop.MonoDroid.MonoDroidCommands.ProfileItem",
			"MonoDevelop.IPhone.IPhoneCommands.UploadToDevice",
			"MonoDevelop.IPhone.IPhoneCommands.SelectSimulatorTarget",
			"MonoDevelop.IPhone.IPhoneCommands.ViewDeviceConsole",
			"MonoDevelop.IPhone.IPhoneCommands.ZipApp",
			"MonoDevelop.IPhone.IPhoneCommands.ProfileHeapShot",
			"MonoDevelop.IPhone.IPhoneCommands.Profile",
			"MonoDevelop.IPhone.IPhoneCommands.ProfileItem",
			"MonoDevelop.IPhone.IPhoneCommands.MigrateToUnified",
			"MonoDevelop.MonoMac.MonoMacCommands.MigrateToXamMac",
			"MonoDevelop.MonoMac.MonoMacCommands.MigrateToXamMac2",
			"MonoDevelop.MonoMac.MonoMacCommands.Profile",
			"MonoDevelop.MonoMac.MonoMacCommands.ProfileItem"
		};

		/// <summary>
		/// Lists the array commands whose activation can carry a chosen option.
		/// GetCommandActivatedMetadata adds the option's text only for command ids in this set.
		/// </summary>
		static readonly HashSet<string> CommandsWithOptionInfo = new HashSet<string> {
			"MonoDevelop.Ide.Commands.ProjectCommands.RunWithList",
			"MonoDevelop.Ide.Commands.ProjectCommands.RunEntryWithList",
			"MonoDevelop.Ide.Commands.FileCommands.SetBuildAction",
			"MonoDevelop.Ide.Commands.ViewCommands.ViewList",
			"MonoDevelop.Ide.Commands.ViewCommands.LayoutList",
			"MonoDevelop.Ide.Commands.ViewCommands.TreeDisplayOptionList",
			"MonoDevelop.Ide.Commands.ViewCommands.OpenWithList",
			"MonoDevelop.SourceEditor.SourceEditorCommands.MarkerOperations",
			"MonoDevelop.SourceEditor.MessageBubbleCommands.ToggleIssues",
			"MonoDevelop.Refactoring.RefactoryCommands.CurrentRefactoryOperations",
			"MonoDevelop.AnalysisCore.AnalysisCommands.FixOperations",
			"MonoDevelop.UnitTesting.Commands.TestCommands.RunTestWith",
			"MonoDevelop.Refactoring.RefactoryCommands.CurrentRefactoryOperations",
			"MonoDevelop.Refactoring.RefactoryCommands.CurrentRefactoryOperations"
		};

		/// <summary>
		/// Returns true for every id, so HandleCommandActivated in TelemetryService reports each
		/// activated command while events collection is on.
		/// </summary>
		public static bool SupportedCommand (string commandId)
		{
			return true;
		}

		/// <summary>
		/// Returns false for every id, so TelemetryInstrumentationConsumer.SupportsCounter reports
		/// no counter as supported.
		/// </summary>
		public static bool SupportedCounter (string counterId)
		{
			return false;
		}

		/// <summary>
		/// Holds the ids of loaded add-ins. TelemetryService's load and unload handlers keep it
		/// current while tracking is on. Every access locks the set itself so that concurrent add
		/// and remove calls are serialized.
		/// </summary>
		static readonly HashSet<string> LoadedAddins = new HashSet<string> ();

		public static void AddAddin (string addin)
		{
			lock (LoadedAddins) {
				// Adding an id that is already present leaves the set unchanged.
				LoadedAddins.Add (addin);
			}
		}

		public static void RemoveAddin (string addin)
		{
			lock (LoadedAddins) {
				// Removing an id that was never added does nothing.
				LoadedAddins.Remove (addin);
			}
		}

		/// <summary>
		/// Event names that TelemetryService passes to AppInsightsService. ContextPostProperty is
		/// sent in place of session start and end when the user has not opted in.
		/// </summary>
		public static class Events
		{
			// High-level events
			public const string SessionStarted = "xs/core/sessionstart";
			public const string SessionEnded = "xs/core/sessionend";
			public const string Command = "xs/core/command";
			public const string ProjectUsed = "xs/solution/project/used";
			public const string ContextPostProperty = "context/postproperty";
		}

		/// <summary>
		/// Keys for context properties and metadata. In Project, each Hash key is paired with a
		/// RawString key.
		/// </summary>
		public static class Properties
		{
			// Well-known fields
			public const string SessionId = "Context.Default.XS.Core.Session.Id";
			public const string UserId = "Context.Default.XS.Core.User.Id";
			public const string XamarinEdition = "Context.Default.XS.Core.SkuName";
			public const string ExeName = "Context.Default.XS.Core.ExeName";
			public const string ExeVersion = "Context.Default.XS.Core.ExeVersion";
			public const string OptedIn = "Context.Default.XS.Core.User.IsOptedIn";
			public const string LocaleUser = "XS.Core.Locale.User";
			public const string LocaleUserUI = "XS.Core.Locale.UserUI";
			public const string LocalePreference = "XS.Core.Locale.Preference";
			public const string UpdaterChannel = "XS.Core.Updater.Channel";
			public const string OsName = "Context.Default.XS.Core.OS.ProductName";
			public const string OsVersion = "Context.Default.XS.Core.OS.Version";
			public const string DisplayCount = "XS.Core.OS.Display.Count";
			public const string DisplayResolution = "XS.Core.OS.Display.Resolution";

			public static class Project
			{
				public const string ProjectId = "XS.Solution.Project.ProjectId";
				public const string OutputType = "XS.Solution.Project.OutputType";
				public const string FileExtensionName = "XS.Solution.Project.FileExtension.Name.Hash";
				public const string FileExtensionNameRaw = "XS.Solution.Project.FileExtension.Name.RawString";
				public const string FileExtensionNumberOfFiles = "XS.Solution.Project.FileExtension.NumOfFiles";
				public const string KindGuid = "XS.Solution.Project.KindGuid.Hash";
				public const string KindGuidRaw = "XS.Solution.Project.KindGuid.RawString";
				public const string NumOfFiles = "XS.Solution.Project.NumOfFiles";
				public const string NumOfReferences = "XS.Solution.Project.NumOfReferences";
				public const string ReferenceNameHash = "XS.Solution.Project.Reference.Name.Hash";
				public const string ReferenceNameRaw = "XS.Solution.Project.Reference.Name.RawString";
				public const string ReferenceType = "XS.Solution.Project.Reference.Type";
				public const string TargetFramework = "XS.Solution.Project.TargetFramework.Hash";
				public const string TargetFrameworkRaw = "XS.Solution.Project.TargetFramework.RawString";
				public const string Flavor = "XS.Solution.Project.Flavor.Hash";
				public const string FlavorRaw = "XS.Solution.Project.Flavor.RawString";
			}
		}

		/// <summary>
		/// Returns the stored user id, or creates one on first use. On Windows the id file
		/// InsightsUserId.txt is under LocalApplicationData/Xamarin/Config; on other platforms it
		/// is under the Personal folder's Library/Preferences/Xamarin.
		/// </summary>
		public static string GetUserId (out bool isNewUser)
		{
			var configDir = Environment.GetFolderPath (Environment.SpecialFolder.Personal);
			if (Platform.IsWindows) {
				configDir = Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData);
				configDir = Path.Combine (configDir, "Xamarin", "Config");
			} else {
				configDir = Path.Combine (configDir, "Library", "Preferences", "Xamarin");
			}
			// Makes sure the directory exists before the file is read or written; CreateDirectory
			// does nothing if it already exists. IO errors here are not caught and reach the
			// caller.
			Directory.CreateDirectory (configDir);
			var idFile = Path.Combine (configDir, "InsightsUserId.txt");
			if (File.Exists (idFile)) {
				isNewUser = false;
				var fileId = File.ReadAllText (idFile);
				// If the file exists but is empty, execution falls through: isNewUser becomes true
				// and a fresh id overwrites the file.
				if (!string.IsNullOrEmpty (fileId))
					return fileId;
			}
			isNewUser = true;
			// Format N gives 32 hex digits with no hyphens. The same string is written to the file
			// and returned.
			var id = Guid.NewGuid ().ToString ("N");
			File.WriteAllText (idFile, id);
			return id;
		}

		/// <summary>
		/// Reads the Telemetry.SendRawStrings setting, which defaults to 0; any value above 0
		/// allows raw strings. Any exception while reading the setting yields false.
		/// </summary>
		public static bool CanSendRawStrings ()
		{
			try {
				return PropertyService.Get ("Telemetry.SendRawStrings", 0) > 0;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// Builds string metadata for one command activation. The command id and activation source
		/// are always included. The chosen option's text is added only for commands listed in
		/// CommandsWithOptionInfo.
		/// </summary>
		public static Dictionary<string, string> GetCommandActivatedMetadata (CommandActivationEventArgs args)
		{
			var metadata = new Dictionary<string, string> {
				{ "XS.Core.Command.ID", args.CommandId.ToString () },
				{ "XS.Core.Command.Source", args.Source.ToString () },
			};

			// The option is looked up in the command's ArrayInfo using the activated DataItem, so
			// the lookup is skipped if either is null. If no entry matches, no Option key is
			// added.
			if (CommandsWithOptionInfo.Contains (args.CommandId.ToString ()) && args.CommandInfo.ArrayInfo != null && args.DataItem != null) {
				var ci = args.CommandInfo.ArrayInfo.FindCommandInfo (args.DataItem);
				if (ci != null)
					metadata ["XS.Core.Command.Option"] = ci.Text;
			}

			return metadata;
		}

		/// <summary>
		/// The only metric is the command's execution time in milliseconds; for example, 1.5 s
		/// becomes 1500.
		/// </summary>
		public static Dictionary<string, double> GetCommandActivatedMetrics (CommandActivationEventArgs args)
		{
			return new Dictionary<string, double> {
				{ "XS.Core.Command.Duration", args.ExecutionTime.TotalMilliseconds },
			};
		}

		/// <summary>
		/// Returns the counter value's own metadata, or a new empty dictionary when it has none, so
		/// the result is never null.
		/// </summary>
		public static IDictionary<string, string> GetCounterMetadata (Counter counter, CounterValue value)
		{
			return value.Metadata ?? new Dictionary<string, string> ();
		}

		/// <summary>
		/// Converts the timer's measured duration to milliseconds and passes it to
		/// GetTimedEventMetrics, which stores it under the Duration key.
		/// </summary>
		public static IDictionary<string, double> GetCounterMetrics (TimerCounter counter, CounterValue value)
		{
			return GetTimedEventMetrics (counter.Id, value.Duration.TotalMilliseconds);
		}

		/// <summary>
		/// Returns a one-entry dictionary keyed Duration; eventId does not appear in the result.
		/// </summary>
		public static IDictionary<string, double> GetTimedEventMetrics (string eventId, double duration)
		{
			return new Dictionary<string, double> {
				["Duration"] = duration
			};
		}

		/// <summary>
		/// The count includes null tags, but the joined text drops them. For example, tags a, null,
		/// b give Count 3 and Tag a|b. A null tags sequence throws here, and ReportCrashImmediate
		/// catches the exception.
		/// </summary>
		public static Dictionary<string, string> GetCrashMetadata (Exception ex, bool willShutDown, IEnumerable<string> tags)
		{
			return new Dictionary<string, string> {
				["XS.Core.Exception.Tag.Count"] = tags.Count ().ToString (),
				["XS.Core.Exception.Tag"] = string.Join ("|", tags.Where (t => t != null))
			};
		}

		/// <summary>
		/// Puts | between values with none at either end. For example, x, y, z gives x|y|z; a
		/// single value gives just that value; an empty array gives an empty string.
		/// </summary>
		public static string GetSeparatedValues (string[] values)
		{
			var sb = new StringBuilder ();
			for (int i = 0; i < values.Length; i++) {
				sb.Append (values [i]);
				if (values.Length > 1 && i < values.Length - 1)
					sb.Append ("|");
			}
			return sb.ToString ();
		}

		/// <summary>
		/// Turns key:value lines from InternalGetBuildInfo into context properties. Release ID maps
		/// to BuildNumber and Git revision maps to BranchName, each with its value trimmed. Lines
		/// with any other key, including the Xamarin addins line, are dropped.
		/// </summary>
		public static KeyValuePair<string, string> [] GetBuildInfo ()
		{
			var result = new List<KeyValuePair<string, string>> ();
			foreach (var line in InternalGetBuildInfo ()) {
				var parts = line.Split (new char [] { ':' });
				// Only lines with exactly one colon split into 2 parts. For example, Release ID:
				// 1234 gives BuildNumber 1234, but a line whose value contains a colon is skipped.
				if (parts.Length == 2) {
					if (parts [0] == "Release ID")
						result.Add (new KeyValuePair<string, string> ("Context.Default.XS.Core.BuildNumber", parts [1].Trim ()));
					if (parts [0] == "Git revision")
						result.Add (new KeyValuePair<string, string> ("Context.Default.XS.Core.BranchName", parts [1].Trim ()));
				}
			}
			return result.ToArray ();
		}
			
		/// <summary>
		/// Reads the buildinfo and buildinfo_xamarin files next to the entry assembly, trimming
		/// lines and dropping blank ones. A missing file contributes nothing, so the result is
		/// empty when neither file exists.
		/// </summary>
		static string[] InternalGetBuildInfo ()
		{
			var result = new List<string> ();
			var assemblyDir = ((FilePath)Assembly.GetEntryAssembly ().Location).ParentDirectory;
			var buildInfoPath = assemblyDir.Combine ("buildinfo");
			if (File.Exists (buildInfoPath)) {
				var lines = File.ReadAllLines (buildInfoPath).Select (l => l.Trim ()).Where (l => !string.IsNullOrEmpty (l)).ToArray ();
				// during development build info doesn't contain line in key:value format
				// just that contains the git revision it seems
				// As such we add it manually if there is no ":"
				if (lines.Length > 0) {
					// For example, a buildinfo file holding only abc123 becomes Git
					// revision:abc123, which GetBuildInfo then maps to BranchName.
					if (lines.Length == 1 && !lines [0].Contains (":")) {
						result.Add ("Git revision:" + lines [0]);
					} else {
						foreach (var line in lines)
							result.Add (line);
					}
				}
			}

			buildInfoPath = assemblyDir.Combine ("buildinfo_xamarin");
			if (File.Exists (buildInfoPath)) {
				var lines = File.ReadAllLines (buildInfoPath).Select (l => l.Trim ()).Where (l => !string.IsNullOrEmpty (l)).ToArray ();
				if (lines.Length > 0) {
					foreach (var line in lines) {
						// The Xamarin addins prefix creates a key that GetBuildInfo does not map,
						// so this line appears only in the raw list.
						result.Add ("Xamarin addins: " + line);
						// As there is only single line in this file it's safe to break here
						break;
					}
				}
			}

			return result.ToArray ();
		}

		/// <summary>
		/// Returns an empty string for null or empty input without hashing; any other input is
		/// hashed by PiiHasher.HashPii.
		/// </summary>
		public static string HashUserData (string data)
		{
			if (string.IsNullOrEmpty (data))
				return string.Empty;
			
			return PiiHasher.HashPii (data);
		}
	}
}
