// Stand-in for the IDE host's application API (MonoDevelop.Ide, .Ide.Extensions, .Ide.Gui.Dialogs,
// .Components.Commands): only the members the add-ins call. The IDE itself is not available here;
// see README.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using MonoDevelop.Core;
using MonoDevelop.Projects;
using MonoDevelop.Components.Commands;
using MonoDevelop.Ide.Extensions;

namespace MonoDevelop.Ide
{
	public static partial class IdeApp
	{
		static readonly List<IdeCustomizer> customizers = new List<IdeCustomizer> ();

		public static bool IsInitialized { get; private set; }

		public static CommandManager CommandService { get; } = new CommandManager ();

		public static ProjectOperations ProjectOperations { get; } = new ProjectOperations ();

		public static event EventHandler FocusIn;
		public static event EventHandler FocusOut;

		/// <summary>
		/// Starts the IDE as the host does: the customizer's Initialize while the core starts, then
		/// OnIdeInitialized once the IDE is up.
		/// </summary>
		public static void Initialize (IdeCustomizer customizer)
		{
			customizers.Add (customizer);
			customizer.RunInitialize ();
			IsInitialized = true;
			customizer.RunIdeInitialized ();
		}

		/// <summary>
		/// Shuts the IDE down; each customizer's OnCoreShutdown runs last.
		/// </summary>
		public static void Exit ()
		{
			IsInitialized = false;
			foreach (var customizer in customizers)
				customizer.RunCoreShutdown ();
			customizers.Clear ();
		}
	}
}

namespace MonoDevelop.Ide
{
	public class ProjectOperations
	{
		/// <summary>
		/// Saves the projects. The stand-in saves them before it returns.
		/// </summary>
		public Task SaveAsync (IEnumerable<Project> projects)
		{
			foreach (var project in projects)
				project.Save (new ProgressMonitor ());
			return Task.CompletedTask;
		}
	}
}

namespace MonoDevelop.Ide.Extensions
{
	public class IdeCustomizer
	{
		// The host calls the hooks through these.
		internal void RunInitialize () { Initialize (); }
		internal void RunIdeInitialized () { OnIdeInitialized (); }
		internal void RunCoreShutdown () { OnCoreShutdown (); }

		protected virtual void Initialize ()
		{
		}

		protected virtual void OnIdeInitialized ()
		{
		}

		protected virtual void OnCoreShutdown ()
		{
		}
	}
}

namespace MonoDevelop.Ide.Gui.Dialogs
{
	public static class AboutDialogImage
	{
		public static string Name = "AboutImage.png";
	}
}

namespace MonoDevelop.Components.Commands
{
	public enum CommandSource
	{
		Unknown,
		MainMenu,
		ContextMenu,
		MainToolbar,
		Keybinding,
		WelcomePage,
	}

	public class CommandInfo
	{
		public string Text { get; set; }
		public object DataItem { get; set; }
		public CommandArrayInfo ArrayInfo { get; set; }
	}

	public class CommandArrayInfo : List<CommandInfo>
	{
		public CommandInfo FindCommandInfo (object dataItem)
		{
			return this.FirstOrDefault (info => Equals (info.DataItem, dataItem));
		}
	}

	public class CommandActivationEventArgs : EventArgs
	{
		public object CommandId { get; set; }
		public CommandSource Source { get; set; }
		public object DataItem { get; set; }
		public CommandInfo CommandInfo { get; set; }
		public TimeSpan ExecutionTime { get; set; }
	}

	public class CommandManager
	{
		public event EventHandler<CommandActivationEventArgs> CommandActivated;

		/// <summary>
		/// Runs a command as the host does and then raises CommandActivated with its execution
		/// time. The stand-in has no command handlers of its own, so running it is the action
		/// given here, if any.
		/// </summary>
		public bool DispatchCommand (object commandId, object dataItem = null, CommandSource source = CommandSource.Unknown, CommandInfo info = null, Action action = null)
		{
			var watch = Stopwatch.StartNew ();
			action?.Invoke ();
			watch.Stop ();
			CommandActivated?.Invoke (this, new CommandActivationEventArgs {
				CommandId = commandId,
				Source = source,
				DataItem = dataItem,
				CommandInfo = info ?? new CommandInfo (),
				ExecutionTime = watch.Elapsed,
			});
			return true;
		}
	}
}
