/*
 * Runs an external command with quoted arguments and echoes the command line. It can stream
 * standard output to the console. On a nonzero exit code it prints the error output and ends the
 * current process with that code.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace Xamarin.Components.Packaging
{
	public static class Utility
	{
	    public static void Exe (string command, params string[] args)
		{
		    Exe(command, false, args);
		}

        public static void Exe(string command, bool verbose, params string[] args)
        {
            // Blank arguments are dropped. Backslashes before a quote are doubled and the quote is
            // escaped, trailing backslashes are doubled, and the result is wrapped in quotes: a\"b
            // becomes "a\\\"b", and C:\dir\ becomes "C:\dir\\".
            var psi = new ProcessStartInfo
            {
                FileName = command,
                Arguments = String.Join(" ",
                                        args.Where(x => !String.IsNullOrWhiteSpace(x))
                                            .Select(x => "\"" + Regex.Replace(Regex.Replace(x, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\"")),
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };

            Console.WriteLine("Running{0} {1} {2}...", verbose ? " (VERBOSE)" : "", psi.FileName, psi.Arguments);
            using var proc = Process.Start(psi);
            if (verbose)
                proc.OutputDataReceived +=
                    (s, e) => Console.WriteLine(e.Data);
            // Output is read asynchronously while error output is read synchronously below, so
            // neither pipe fills and blocks the child; without verbose mode the output is read and
            // discarded.
            proc.BeginOutputReadLine();
            var err = proc.StandardError.ReadToEnd();
            proc.WaitForExit(20 * 1000);
            if (proc.ExitCode != 0)
            {
                Console.WriteLine("Command failed! Error output follows...");
                Console.WriteLine(err);

                // This ends the calling process itself, so callers never get control back after a
                // failed command.
                Environment.Exit(proc.ExitCode);
            }
        }
    }
}
