/*
 * Two commands over the XAML add-ins. complete registers the newer add-in's parser, reads a
 * project and opens the file in an editor with the caret at LINE:COLUMN. It then asks the Forms
 * editor extension for completions, and either lists them or applies the one named by --pick and
 * prints the resulting line. xaml-type registers the older parser, parses a file, and prints the
 * type and member at a location plus the parse errors.
 */
extern alias V1;
extern alias V2;
using System;
using System.IO;
using System.Linq;
using ICSharpCode.NRefactory;
using MonoDevelop.Core;
using MonoDevelop.Ide.CodeCompletion;
using MonoDevelop.Ide.Editor;
using MonoDevelop.Ide.Editor.Extension;
using MonoDevelop.Ide.TypeSystem;
using MonoDevelop.Projects;

// complete and xaml-type: XAML completion (002) and the XAML type-system adapter (001).
static partial class Program
{
	static partial void RegisterXamlCommands ()
	{
		commands ["complete"] = Complete;
		commands ["xaml-type"] = XamlType;
	}

	static int [] ParseLocation (string location)
	{
		// "12:5" gives [12, 5], line first and then column; a part that is not a number throws
		// FormatException.
		return location.Split (':').Select (int.Parse).ToArray ();
	}

	static int Complete (Options o)
	{
		// Registered before ParseFile runs, so the .xaml file is parsed by this parser.
		TypeSystemService.Parsers [".xaml"] = new V2::ValvaVik.Forms.XamlTypeSystemParser ();
		var project = Services.ProjectService.ReadSolutionItem (new ProgressMonitor (), o.Positional [0]);
		var fileName = Path.GetFullPath (o.Positional [1]);
		var location = ParseLocation (o.Positional [2]);

		// The IDE attaches the extension to the editor of the .xaml file.
		var editor = new TextEditor { FileName = fileName, Text = File.ReadAllText (fileName) };
		editor.CaretOffset = editor.LocationToOffset (location [0], location [1]);
		// Result blocks until the parse is done, so the extension starts with a finished
		// ParsedDocument.
		var context = new DocumentContext { Project = project, ParsedDocument = TypeSystemService.ParseFile (project, fileName).Result };
		var extension = new V2::ValvaVik.Forms.FormsEditorExtension ();
		extension.Initialize (editor, context);

		var list = extension.HandleCodeCompletionAsync ().Result;
		var pick = o.Get ("pick");
		if (pick == null) {
			foreach (var item in list)
				Console.WriteLine (item.DisplayText);
			return 0;
		}
		var picked = list.FirstOrDefault (item => item.DisplayText == pick);
		if (picked == null) {
			Console.Error.WriteLine ("no completion " + pick);
			return 1;
		}
		// The word being completed starts after the last character that cannot be in a name.
		var start = editor.CaretOffset;
		// Walks back over letters, digits and ". : _ -"; with "<Label x:Na" and the caret at the
		// end, start stops just after '<', so the word is "x:Na".
		while (start > 0 && (char.IsLetterOrDigit (editor.Text [start - 1]) || ".:_-".IndexOf (editor.Text [start - 1]) >= 0))
			start--;
		var keyActions = KeyActions.Complete;
		picked.InsertCompletionText (new CompletionListWindow (editor, start), ref keyActions, default (KeyDescriptor));
		// Math.Max keeps the search index valid when start is 0; with no earlier newline
		// LastIndexOf gives -1, so the line starts at 0.
		var lineStart = editor.Text.LastIndexOf ('\n', Math.Max (0, start - 1)) + 1;
		// -1 means the word is on the last line, so the printed line runs to the end of the text.
		var lineEnd = editor.Text.IndexOf ('\n', start);
		Console.WriteLine (editor.Text.Substring (lineStart, (lineEnd < 0 ? editor.Text.Length : lineEnd) - lineStart).Trim ());
		return 0;
	}

	static int XamlType (Options o)
	{
		TypeSystemService.Parsers [".xaml"] = new V1::ValvaVik.Forms.XamlTypeSystemParser ();
		var location = ParseLocation (o.Positional [1]);
		// ParseFile gets no project here; only the file's type-system view is used.
		var file = TypeSystemService.ParseFile (null, Path.GetFullPath (o.Positional [0])).Result.ParsedFile;
		var textLocation = new TextLocation (location [0], location [1]);
		var type = file.GetInnermostTypeDefinition (textLocation);
		var member = file.GetMember (textLocation);
		Console.WriteLine (type == null ? "no type" : "type: " + type.ReflectionName);
		Console.WriteLine (member == null ? "no member" : "member: " + member.Name);
		foreach (var error in file.Errors)
			Console.WriteLine ("error: {0} ({1})", error.Message, error.Region.Begin);
		return 0;
	}
}
