/*
 * Entry point of the example program. Each Register method adds its handlers to the shared
 * commands table. Main looks up the first argument, parses the remaining arguments into Options,
 * runs the handler and returns its exit code. A missing or unknown command prints usage with the
 * registered names and returns 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// The start: does the host's part and no more. It creates the parts' real classes, hands them what
// the IDE would and prints what comes back.
static partial class Program
{
	static readonly Dictionary<string, Func<Options, int>> commands = new Dictionary<string, Func<Options, int>> ();

	static int Main (string[] args)
	{
		// Every registration runs before the lookup, so the table and the usage list contain all
		// commands.
		RegisterPackagingCommands ();
		RegisterIdeCommands ();
		RegisterWizardCommands ();
		RegisterSolutionCommands ();
		RegisterXamlCommands ();
		Func<Options, int> command;
		if (args.Length == 0 || !commands.TryGetValue (args [0], out command)) {
			Console.Error.WriteLine ("usage: Example.exe COMMAND ...; commands: " + string.Join (", ", commands.Keys));
			return 2;
		}
		return command (new Options (args.Skip (1)));
	}

	static partial void RegisterPackagingCommands ();
	static partial void RegisterIdeCommands ();
	static partial void RegisterWizardCommands ();
	static partial void RegisterSolutionCommands ();
	static partial void RegisterXamlCommands ();

	/// <summary>
	/// "--name value" options (repeatable), "--flag" switches and the positional arguments.
	/// </summary>
	class Options
	{
		readonly Dictionary<string, List<string>> values = new Dictionary<string, List<string>> ();
		/// <summary>
		/// Arguments not taken as option values, in order; "a --x b c" gives positional a and c,
		/// with b as the value of x.
		/// </summary>
		public readonly List<string> Positional = new List<string> ();

		public Options (IEnumerable<string> args)
		{
			var list = args.ToList ();
			for (int i = 0; i < list.Count; i++) {
				// Anything not starting with "--", including "-x", is positional.
				if (!list [i].StartsWith ("--", StringComparison.Ordinal)) {
					Positional.Add (list [i]);
					continue;
				}
				var name = list [i].Substring (2);
				string value = null;
				// The next argument is a value only if it is not another option; in "--skip-docs
				// --icon a.png", skip-docs records a null value and icon records "a.png".
				if (i + 1 < list.Count && !list [i + 1].StartsWith ("--", StringComparison.Ordinal))
					value = list [++i];
				if (!values.ContainsKey (name))
					values [name] = new List<string> ();
				// A null value is still recorded, so a valueless switch makes Has true while Get
				// returns null.
				values [name].Add (value);
			}
		}

		public string Get (string name, string defaultValue = null)
		{
			List<string> list;
			// The last occurrence wins: "--out a --out b" gives "b". A switch given without a
			// value returns null, not defaultValue.
			return values.TryGetValue (name, out list) ? list.Last () : defaultValue;
		}

		public IEnumerable<string> All (string name)
		{
			List<string> list;
			// Occurrences come back in command-line order, including nulls for those without a
			// value.
			return values.TryGetValue (name, out list) ? list : Enumerable.Empty<string> ();
		}

		public bool Has (string name)
		{
			return values.ContainsKey (name);
		}
	}
}
