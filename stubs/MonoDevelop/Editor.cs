// Stand-in for the IDE host's editor and type system API (MonoDevelop.Ide.Editor,
// .Ide.Editor.Extension, .Ide.CodeCompletion, .Ide.TypeSystem, .Refactoring, .Ide.Gui's display
// bindings): the editor text and caret, completion data and its insertion, the add-ins' parsers, a
// project compiled with Roslyn, and member insertion into a source file. Only the members the
// add-ins call. The IDE itself is not available here; see README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using MonoDevelop.Core;
using MonoDevelop.Ide.Editor;
using MonoDevelop.Ide.Editor.Extension;
using MonoDevelop.Ide.TypeSystem;
using MonoDevelop.Projects;

namespace MonoDevelop.Core
{
	public struct IconId
	{
		public IconId (string name)
		{
			Name = name;
		}

		public string Name { get; }

		public static implicit operator IconId (string name)
		{
			return new IconId (name);
		}

		public override string ToString ()
		{
			return Name;
		}
	}
}

namespace MonoDevelop.Ide.Editor
{
	public struct DocumentRegion
	{
		public DocumentRegion (int beginLine, int beginColumn, int endLine, int endColumn)
		{
			BeginLine = beginLine;
			BeginColumn = beginColumn;
			EndLine = endLine;
			EndColumn = endColumn;
		}

		public int BeginLine { get; }
		public int BeginColumn { get; }
		public int EndLine { get; }
		public int EndColumn { get; }
	}

	public class TextEditor
	{
		public string FileName { get; set; }
		public string Text { get; set; } = "";
		public int CaretOffset { get; set; }

		/// <summary>
		/// The offset of a 1-based line and column.
		/// </summary>
		public int LocationToOffset (int line, int column)
		{
			int offset = 0;
			for (int l = 1; l < line; l++)
				offset = Text.IndexOf ('\n', offset) + 1;
			return offset + column - 1;
		}

		public void ReplaceText (int offset, int count, string text)
		{
			Text = Text.Substring (0, offset) + text + Text.Substring (offset + count);
			if (CaretOffset >= offset)
				CaretOffset = offset + text.Length;
		}
	}

	/// <summary>
	/// What the editor knows of the document it shows.
	/// </summary>
	public class DocumentContext
	{
		public Project Project { get; set; }
		public ParsedDocument ParsedDocument { get; set; }
	}
}

namespace MonoDevelop.Ide.Editor.Extension
{
	public enum KeyActions
	{
		None,
		Process,
		Ignore,
		Complete,
		CloseWindow,
	}

	public struct KeyDescriptor
	{
		public char KeyChar { get; set; }
	}
}

namespace MonoDevelop.Ide.CodeCompletion
{
	/// <summary>
	/// The completion list shown in an editor; the word being completed starts at StartOffset.
	/// </summary>
	public class CompletionListWindow
	{
		public CompletionListWindow (TextEditor editor, int startOffset)
		{
			Editor = editor;
			StartOffset = startOffset;
		}

		public TextEditor Editor { get; }
		public int StartOffset { get; }
	}

	public class CompletionData
	{
		public CompletionData ()
		{
		}

		public CompletionData (string text) : this (text, default (IconId), null)
		{
		}

		public CompletionData (string text, IconId icon) : this (text, icon, null)
		{
		}

		public CompletionData (string text, IconId icon, string description)
		{
			DisplayText = CompletionText = text;
			Icon = icon;
			Description = description;
		}

		public string DisplayText { get; set; }
		public string CompletionText { get; set; }
		public IconId Icon { get; set; }
		public string Description { get; set; }

		/// <summary>
		/// Puts the completion text in place of the word being completed.
		/// </summary>
		public virtual void InsertCompletionText (CompletionListWindow window, ref KeyActions ka, KeyDescriptor descriptor)
		{
			window.Editor.ReplaceText (window.StartOffset, window.Editor.CaretOffset - window.StartOffset, CompletionText);
		}
	}

	public class CompletionDataList : List<CompletionData>
	{
		public CompletionData Add (string text)
		{
			return Add (text, default (IconId), null);
		}

		public CompletionData Add (string text, IconId icon)
		{
			return Add (text, icon, null);
		}

		public CompletionData Add (string text, IconId icon, string description)
		{
			var data = new CompletionData (text, icon, description);
			Add (data);
			return data;
		}
	}
}

namespace MonoDevelop.Ide.TypeSystem
{
	public class ParsedDocument
	{
		public ParsedDocument (string fileName)
		{
			FileName = fileName;
		}

		public string FileName { get; }

		/// <summary>
		/// The file as the older type system sees it, where the parser gives one.
		/// </summary>
		public virtual ICSharpCode.NRefactory.TypeSystem.IUnresolvedFile ParsedFile {
			get { return null; }
		}
	}

	public class ParseOptions
	{
		public string FileName { get; set; }
		public string Content { get; set; }
		public Project Project { get; set; }
	}

	/// <summary>
	/// A parser an add-in registers for a kind of file.
	/// </summary>
	public abstract class TypeSystemParser
	{
		public abstract Task<ParsedDocument> Parse (ParseOptions options, CancellationToken cancellationToken);
	}

	public static class TypeSystemService
	{
		/// <summary>
		/// The registered parsers by file extension, such as ".xaml".
		/// </summary>
		public static Dictionary<string, TypeSystemParser> Parsers { get; } = new Dictionary<string, TypeSystemParser> ();

		public static Task<ParsedDocument> ParseFile (Project project, string fileName)
		{
			var parser = Parsers [Path.GetExtension (fileName)];
			return parser.Parse (new ParseOptions { FileName = fileName, Content = File.ReadAllText (fileName), Project = project }, CancellationToken.None);
		}

		/// <summary>
		/// Compiles the project's C# files, each with its path, against the framework and the
		/// project's HintPath references.
		/// </summary>
		public static Task<Microsoft.CodeAnalysis.Compilation> GetCompilationAsync (Project project, CancellationToken cancellationToken = default (CancellationToken))
		{
			var parseOptions = new CSharpParseOptions (LanguageVersion.Latest, DocumentationMode.Parse);
			var trees = project.Files.Where (f => f.BuildAction == "Compile" && f.FilePath.Extension == ".cs")
				.Select (f => CSharpSyntaxTree.ParseText (File.ReadAllText (f.FilePath), parseOptions, f.FilePath, null, cancellationToken));
			var references = new [] { typeof (object), typeof (Uri), typeof (Enumerable) }.Select (t => t.Assembly.Location)
				.Concat ((project as DotNetProject)?.References.Where (r => r.HintPath != null).Select (r => r.HintPath) ?? Enumerable.Empty<string> ())
				.Select (path => (MetadataReference)MetadataReference.CreateFromFile (path));
			Microsoft.CodeAnalysis.Compilation compilation = CSharpCompilation.Create (project.Name, trees, references, new CSharpCompilationOptions (OutputKind.DynamicallyLinkedLibrary));
			return Task.FromResult (compilation);
		}
	}

	public static class Ambience
	{
		/// <summary>
		/// The summary of the symbol's XML documentation, or null.
		/// </summary>
		public static string GetSummaryMarkup (ISymbol symbol)
		{
			var xml = symbol.GetDocumentationCommentXml ();
			if (string.IsNullOrEmpty (xml))
				return null;
			var summary = XElement.Parse (xml).Element ("summary");
			return summary == null ? null : Regex.Replace (summary.Value.Trim (), "\\s+", " ");
		}
	}

	public static class StockIcons
	{
		public static IconId GetStockIcon (this ISymbol symbol)
		{
			switch (symbol.Kind) {
			case SymbolKind.Property:
				return "md-property";
			case SymbolKind.Field:
				return "md-field";
			case SymbolKind.Event:
				return "md-event";
			case SymbolKind.Method:
				return "md-method";
			default:
				return "md-class";
			}
		}
	}
}

namespace MonoDevelop.Refactoring
{
	public static class CodeGenerationService
	{
		/// <summary>
		/// Inserts the member at the end of the type's declaration in the file of the given location
		/// and saves that file.
		/// </summary>
		public static void InsertMemberWithCursor (string operation, Project project, ITypeSymbol type, Location part, SyntaxNode newMember)
		{
			var fileName = part.SourceTree.FilePath;
			var text = File.ReadAllText (fileName);
			var declaration = CSharpSyntaxTree.ParseText (text).GetRoot ().DescendantNodes ().OfType<TypeDeclarationSyntax> ()
				.First (t => t.Identifier.Span == part.SourceSpan);
			var lineStart = text.LastIndexOf ('\n', Math.Max (0, declaration.SpanStart - 1)) + 1;
			var indent = text.Substring (lineStart, declaration.SpanStart - lineStart);
			var member = newMember.NormalizeWhitespace ("\t", "\n").ToFullString ();
			var indented = string.Join ("\n", member.Split ('\n').Select (l => indent + "\t" + l));
			var insertAt = declaration.CloseBraceToken.SpanStart;
			var closingLineStart = text.LastIndexOf ('\n', insertAt - 1) + 1;
			text = text.Substring (0, closingLineStart) + "\n" + indented + "\n" + text.Substring (closingLineStart);
			File.WriteAllText (fileName, text);
		}
	}
}

namespace MonoDevelop.Ide.Gui
{
	public class ViewContent
	{
	}

	/// <summary>
	/// A binding that opens a view for a kind of file.
	/// </summary>
	public interface IViewDisplayBinding
	{
		bool CanUseAsDefault { get; }
		string Name { get; }
		ViewContent CreateContent (FilePath fileName, string mimeType, Project ownerProject);
		bool CanHandle (FilePath fileName, string mimeType, Project ownerProject);
	}
}
