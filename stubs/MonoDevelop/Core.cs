// Stand-in for the IDE host's core API (MonoDevelop.Core): only the members the add-ins call.
// The IDE itself is not available here; see README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using MonoDevelop.Core.LogReporting;

namespace MonoDevelop.Core
{
	/// <summary>
	/// The host's settings, kept in an XML file (VALVAVIK_PROPERTIES, else in the user's application
	/// data folder), so a value set in one run is there in the next.
	/// </summary>
	public static class PropertyService
	{
		static readonly object fileLock = new object ();

		static string FileName {
			get {
				return Environment.GetEnvironmentVariable ("VALVAVIK_PROPERTIES")
					?? Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData), "ValvaVik", "Properties.xml");
			}
		}

		static XElement Load ()
		{
			return File.Exists (FileName) ? XElement.Load (FileName) : new XElement ("Properties");
		}

		public static T Get<T> (string property, T defaultValue)
		{
			lock (fileLock) {
				var element = Load ().Elements ("Property").FirstOrDefault (e => (string)e.Attribute ("key") == property);
				if (element == null)
					return defaultValue;
				return (T)Convert.ChangeType ((string)element.Attribute ("value"), typeof (T), System.Globalization.CultureInfo.InvariantCulture);
			}
		}

		public static T Get<T> (string property)
		{
			return Get (property, default (T));
		}

		public static void Set (string key, object value)
		{
			lock (fileLock) {
				var root = Load ();
				root.Elements ("Property").Where (e => (string)e.Attribute ("key") == key).Remove ();
				root.Add (new XElement ("Property", new XAttribute ("key", key), new XAttribute ("value", Convert.ToString (value, System.Globalization.CultureInfo.InvariantCulture))));
				Directory.CreateDirectory (Path.GetDirectoryName (FileName));
				root.Save (FileName);
			}
		}
	}

	public static class LoggingService
	{
		static readonly List<CrashReporter> crashReporters = new List<CrashReporter> ();
		static bool? reportUsage, reportCrashes;

		public static event EventHandler ReportUsageChanged;
		public static event EventHandler ReportCrashesChanged;

		/// <summary>
		/// The user's usage-data opt-in; null until the user has chosen.
		/// </summary>
		public static bool? ReportUsage {
			get { return reportUsage; }
			set {
				reportUsage = value;
				ReportUsageChanged?.Invoke (null, EventArgs.Empty);
			}
		}

		public static bool? ReportCrashes {
			get { return reportCrashes; }
			set {
				reportCrashes = value;
				ReportCrashesChanged?.Invoke (null, EventArgs.Empty);
			}
		}

		public static void RegisterCrashReporter (CrashReporter reporter)
		{
			lock (crashReporters)
				crashReporters.Add (reporter);
		}

		/// <summary>
		/// How the host reports an exception: every registered crash reporter gets it.
		/// </summary>
		public static void ReportUnhandledException (Exception ex, bool willShutDown, string tag = null)
		{
			CrashReporter[] reporters;
			lock (crashReporters)
				reporters = crashReporters.ToArray ();
			foreach (var reporter in reporters)
				reporter.ReportCrash (ex, willShutDown, new [] { tag });
		}
	}

	public static class BrandingService
	{
		/// <summary>
		/// A fixed name in this stub, where the host's branding service reads its application names
		/// from the installed branding files.
		/// </summary>
		public static string ApplicationName = "ValvaVik Studio";
		public static string ApplicationLongName = ApplicationName;
	}

	public static class Runtime
	{
		/// <summary>
		/// The stand-in has no main loop of its own: the action runs on the calling thread.
		/// </summary>
		public static Task RunInMainThread (Action action)
		{
			action ();
			return Task.CompletedTask;
		}
	}

	public static class Platform
	{
		public static bool IsWindows {
			get { return RuntimeInformation.IsOSPlatform (OSPlatform.Windows); }
		}

		public static bool IsMac {
			get { return RuntimeInformation.IsOSPlatform (OSPlatform.OSX); }
		}

		public static Version OSVersion {
			get { return Environment.OSVersion.Version; }
		}
	}

	public static class MacSystemInformation
	{
		public static readonly Version Yosemite = new Version (10, 10);
	}

	public static class GettextCatalog
	{
		public static string GetString (string phrase)
		{
			// Returns the phrase unchanged in this stub, where the host's catalog looks up its
			// translation for the user's language.
			return phrase;
		}
	}

	/// <summary>
	/// A file or folder path.
	/// </summary>
	public struct FilePath
	{
		readonly string path;

		public FilePath (string path)
		{
			this.path = path;
		}

		public string Extension {
			get { return Path.GetExtension (path); }
		}

		public FilePath ParentDirectory {
			get { return new FilePath (Path.GetDirectoryName (path)); }
		}

		public FilePath Combine (params string[] paths)
		{
			return new FilePath (Path.Combine (new [] { path }.Concat (paths).ToArray ()));
		}

		public static implicit operator FilePath (string path)
		{
			return new FilePath (path);
		}

		public static implicit operator string (FilePath path)
		{
			return path.path;
		}

		public static bool operator == (FilePath a, FilePath b)
		{
			return a.Equals (b);
		}

		public static bool operator != (FilePath a, FilePath b)
		{
			return !a.Equals (b);
		}

		public override bool Equals (object obj)
		{
			return obj is FilePath other && string.Equals (Normalize (path), Normalize (other.path), StringComparison.Ordinal);
		}

		public override int GetHashCode ()
		{
			return (Normalize (path) ?? "").GetHashCode ();
		}

		static string Normalize (string path)
		{
			return path == null ? null : Path.GetFullPath (path);
		}

		public override string ToString ()
		{
			return path;
		}
	}

	public interface IProgressMonitor
	{
	}

	/// <summary>
	/// Empty in this stub, where the host's progress monitor carries members for tasks, logging and
	/// cancellation that add-ins may call.
	/// </summary>
	public class ProgressMonitor : IProgressMonitor
	{
	}
}

namespace MonoDevelop.Core.ProgressMonitoring
{
	public class NullProgressMonitor : ProgressMonitor
	{
	}
}

namespace MonoDevelop.Core.LogReporting
{
	public abstract class CrashReporter
	{
		public abstract void ReportCrash (Exception ex, bool willShutDown, IEnumerable<string> tags);
	}
}

namespace MonoDevelop.Core.Instrumentation
{
	public class Counter
	{
		public string Id { get; set; }
	}

	public class TimerCounter : Counter
	{
	}

	public class CounterValue
	{
		public IDictionary<string, string> Metadata { get; set; }
		public TimeSpan Duration { get; set; }
	}

	public abstract class InstrumentationConsumer
	{
		public abstract bool SupportsCounter (Counter counter);
		public abstract void ConsumeValue (Counter counter, CounterValue value);
		public abstract IDisposable BeginTimer (TimerCounter counter, CounterValue value);
	}

	public static class InstrumentationService
	{
		static readonly List<InstrumentationConsumer> consumers = new List<InstrumentationConsumer> ();

		public static void RegisterInstrumentationConsumer (InstrumentationConsumer consumer)
		{
			consumers.Add (consumer);
		}

		public static void UnregisterInstrumentationConsumer (InstrumentationConsumer consumer)
		{
			consumers.Remove (consumer);
		}
	}
}
