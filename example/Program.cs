using System;
using System.Collections.Generic;

// The start: does the host's part and no more. It creates the parts' real classes, hands them what
// the IDE would and prints what comes back.
static partial class Program
{
	static readonly Dictionary<string, Func<string[], int>> commands = new Dictionary<string, Func<string[], int>> ();

	static int Main (string[] args)
	{
		RegisterCommands ();
		Func<string[], int> command;
		if (args.Length == 0 || !commands.TryGetValue (args [0], out command)) {
			Console.Error.WriteLine ("usage: Example.exe COMMAND ...; commands: " + string.Join (", ", commands.Keys));
			return 2;
		}
		var rest = new string[args.Length - 1];
		Array.Copy (args, 1, rest, 0, rest.Length);
		return command (rest);
	}

	static partial void RegisterCommands ();
}
