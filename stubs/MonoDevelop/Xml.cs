// Stand-in for the IDE host's XML editing support (MonoDevelop.Xml.Dom, .Xml.Parser,
// .Xml.Completion, .Xml.Editor): the XML DOM, a tolerant parser that builds it from text that may be
// unfinished, and the XML editor extension that asks for completions by where the caret is. Only
// the members the add-ins call. The IDE itself is not available here; see README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MonoDevelop.Ide.CodeCompletion;
using MonoDevelop.Ide.Editor;
using MonoDevelop.Ide.TypeSystem;
using MonoDevelop.Xml.Completion;
using MonoDevelop.Xml.Dom;
using MonoDevelop.Xml.Parser;

namespace MonoDevelop.Xml.Dom
{
	/// <summary>
	/// An element or attribute name, "prefix:name" or "name".
	/// </summary>
	public struct XName
	{
		public XName (string fullName)
		{
			var colon = fullName.IndexOf (':');
			Prefix = colon < 0 ? null : fullName.Substring (0, colon);
			Name = colon < 0 ? fullName : fullName.Substring (colon + 1);
		}

		public string Prefix { get; }
		public string Name { get; }

		public string FullName {
			get { return HasPrefix ? Prefix + ":" + Name : Name; }
		}

		public bool HasPrefix {
			get { return !string.IsNullOrEmpty (Prefix); }
		}

		public bool IsValid {
			get { return !string.IsNullOrEmpty (Name); }
		}

		public override string ToString ()
		{
			return FullName;
		}
	}

	public abstract class XObject
	{
		public XObject Parent { get; internal set; }
		public DocumentRegion Region { get; internal set; }
	}

	public interface IAttributedXObject
	{
		XName Name { get; }
		List<XAttribute> Attributes { get; }
	}

	public class XAttribute : XObject
	{
		public XName Name { get; internal set; }
		public string Value { get; internal set; }
	}

	public class XElement : XObject, IAttributedXObject
	{
		public XName Name { get; internal set; }
		public List<XAttribute> Attributes { get; } = new List<XAttribute> ();
		public List<XElement> Elements { get; } = new List<XElement> ();
		public bool IsClosed { get; internal set; }
	}

	public class XDocument : XObject
	{
		public XElement RootElement { get; internal set; }
	}
}

namespace MonoDevelop.Xml.Parser
{
	public enum XmlParserState
	{
		Free,
		TagName,
		Tag,
		AttributeName,
		AfterAttributeName,
		BeforeAttributeValue,
		AttributeValue,
		EndTag,
		Skipped,
	}

	public class XmlParseError
	{
		public string Message { get; internal set; }
		public int Line { get; internal set; }
		public int Column { get; internal set; }
	}

	/// <summary>
	/// A tolerant XML parser: it reads text up to an offset, builds the DOM of what it has read and
	/// keeps its state there (the open elements, the tag or attribute being typed), recording errors
	/// instead of stopping at them.
	/// </summary>
	public class XmlParser
	{
		readonly List<XElement> open = new List<XElement> ();
		XElement current;
		XAttribute currentAttribute;
		int line = 1, column = 1;

		public XDocument Document { get; } = new XDocument ();
		public List<XmlParseError> Errors { get; } = new List<XmlParseError> ();
		public XmlParserState State { get; private set; }

		/// <summary>
		/// The element whose start tag is being read; it has an empty name while its name is typed.
		/// </summary>
		public XElement CurrentElement {
			get { return current; }
		}

		public XAttribute CurrentAttribute {
			get { return currentAttribute; }
		}

		/// <summary>
		/// The open nodes, innermost first: the element being typed, the open elements, the document.
		/// </summary>
		public IEnumerable<XObject> Nodes {
			get {
				if (current != null)
					yield return current;
				for (int i = open.Count - 1; i >= 0; i--)
					yield return open [i];
				yield return Document;
			}
		}

		public static XmlParser Parse (string text, int endOffset = -1)
		{
			var parser = new XmlParser ();
			parser.Run (text, endOffset < 0 ? text.Length : endOffset);
			return parser;
		}

		static bool IsNameChar (char c)
		{
			return !char.IsWhiteSpace (c) && c != '<' && c != '>' && c != '/' && c != '=' && c != '"' && c != '\'';
		}

		void Error (string message)
		{
			Errors.Add (new XmlParseError { Message = message, Line = line, Column = column });
		}

		void Run (string text, int end)
		{
			var name = new StringBuilder ();
			var value = new StringBuilder ();
			char quote = '"';
			string skipUntil = null;
			int beginLine = 1, beginColumn = 1;
			for (int i = 0; i < end; i++) {
				char c = text [i];
				bool again = true;
				while (again) {
					again = false;
					switch (State) {
					case XmlParserState.Free:
						if (c != '<')
							break;
						beginLine = line;
						beginColumn = column;
						var rest = text.Substring (i, Math.Min (9, text.Length - i));
						if (rest.StartsWith ("<!--", StringComparison.Ordinal)) {
							skipUntil = "-->";
						} else if (rest.StartsWith ("<![CDATA[", StringComparison.Ordinal)) {
							skipUntil = "]]>";
						} else if (rest.StartsWith ("<?", StringComparison.Ordinal)) {
							skipUntil = "?>";
						} else if (rest.StartsWith ("<!", StringComparison.Ordinal)) {
							skipUntil = ">";
						} else if (rest.StartsWith ("</", StringComparison.Ordinal)) {
							State = XmlParserState.EndTag;
							name.Clear ();
							i++;
							column++;
							break;
						} else {
							current = new XElement { Name = new XName (""), Parent = open.Count > 0 ? (XObject)open [open.Count - 1] : Document };
							State = XmlParserState.TagName;
							name.Clear ();
							break;
						}
						State = XmlParserState.Skipped;
						break;
					case XmlParserState.Skipped:
						if (c == skipUntil [skipUntil.Length - 1] && i + 1 >= skipUntil.Length && text.Substring (i + 1 - skipUntil.Length, skipUntil.Length) == skipUntil)
							State = XmlParserState.Free;
						break;
					case XmlParserState.TagName:
						if (IsNameChar (c)) {
							name.Append (c);
							break;
						}
						if (name.Length == 0)
							Error ("Element name expected.");
						current.Name = new XName (name.ToString ());
						State = XmlParserState.Tag;
						again = true;
						break;
					case XmlParserState.Tag:
						if (char.IsWhiteSpace (c))
							break;
						if (c == '>') {
							OpenCurrent (false, beginLine, beginColumn);
						} else if (c == '/' && i + 1 < end && text [i + 1] == '>') {
							i++;
							column++;
							OpenCurrent (true, beginLine, beginColumn);
						} else if (IsNameChar (c)) {
							name.Clear ().Append (c);
							State = XmlParserState.AttributeName;
						} else {
							Error ("Unexpected '" + c + "' in tag.");
							if (c == '<') {
								OpenCurrent (false, beginLine, beginColumn);
								again = true;
							}
						}
						break;
					case XmlParserState.AttributeName:
						if (IsNameChar (c)) {
							name.Append (c);
							break;
						}
						State = XmlParserState.AfterAttributeName;
						again = true;
						break;
					case XmlParserState.AfterAttributeName:
						if (char.IsWhiteSpace (c))
							break;
						if (c == '=') {
							State = XmlParserState.BeforeAttributeValue;
							break;
						}
						Error ("Attribute '" + name + "' has no value.");
						State = XmlParserState.Tag;
						again = true;
						break;
					case XmlParserState.BeforeAttributeValue:
						if (char.IsWhiteSpace (c))
							break;
						if (c == '"' || c == '\'') {
							quote = c;
							value.Clear ();
							currentAttribute = new XAttribute { Name = new XName (name.ToString ()), Value = "", Parent = current };
							State = XmlParserState.AttributeValue;
							break;
						}
						Error ("Attribute value must be quoted.");
						State = XmlParserState.Tag;
						again = true;
						break;
					case XmlParserState.AttributeValue:
						if (c != quote) {
							value.Append (c);
							break;
						}
						currentAttribute.Value = value.ToString ();
						current.Attributes.Add (currentAttribute);
						currentAttribute = null;
						State = XmlParserState.Tag;
						break;
					case XmlParserState.EndTag:
						if (c != '>') {
							if (!char.IsWhiteSpace (c))
								name.Append (c);
							break;
						}
						CloseElement (name.ToString ());
						State = XmlParserState.Free;
						break;
					}
				}
				if (c == '\n') {
					line++;
					column = 1;
				} else {
					column++;
				}
			}
			if (State == XmlParserState.AttributeValue)
				currentAttribute.Value = value.ToString ();
			if (end < text.Length)
				return;
			if (State != XmlParserState.Free)
				Error ("Unexpected end of file.");
			foreach (var element in open)
				Error ("Element '" + element.Name.FullName + "' is not closed.");
			if (Document.RootElement == null)
				Error ("The document has no root element.");
		}

		// Ends the start tag being read; the element stays open unless it closed itself.
		void OpenCurrent (bool selfClosing, int beginLine, int beginColumn)
		{
			var element = current;
			current = null;
			State = XmlParserState.Free;
			element.Region = new DocumentRegion (beginLine, beginColumn, line, column + 1);
			if (open.Count > 0)
				open [open.Count - 1].Elements.Add (element);
			else if (Document.RootElement == null)
				Document.RootElement = element;
			else
				Error ("The document has more than one root element.");
			if (selfClosing)
				element.IsClosed = true;
			else
				open.Add (element);
		}

		void CloseElement (string name)
		{
			var index = open.FindLastIndex (e => e.Name.FullName == name);
			if (index < 0) {
				Error ("Unexpected end tag '" + name + "'.");
				return;
			}
			for (int i = open.Count - 1; i >= index; i--) {
				if (i > index)
					Error ("Element '" + open [i].Name.FullName + "' is not closed.");
				var element = open [i];
				element.Region = new DocumentRegion (element.Region.BeginLine, element.Region.BeginColumn, line, column + 1);
				element.IsClosed = true;
				open.RemoveAt (i);
			}
		}
	}
}

namespace MonoDevelop.Xml.Completion
{
	public class XmlCompletionData : CompletionData
	{
		public enum DataType
		{
			XmlElement,
			XmlAttribute,
			XmlAttributeValue,
		}

		public XmlCompletionData (string text) : base (text)
		{
		}

		public XmlCompletionData (string text, string description, DataType dataType) : base (text, "md-literal", description)
		{
			Type = dataType;
		}

		public DataType Type { get; }
	}
}

namespace MonoDevelop.Xml.Editor
{
	/// <summary>
	/// Follows the document's state at the caret.
	/// </summary>
	public class DocumentStateTracker
	{
		internal DocumentStateTracker (XmlParser engine)
		{
			Engine = engine;
		}

		public XmlParser Engine { get; }
	}

	/// <summary>
	/// The IDE attaches it to the editor of an XML file and asks it for the completions at the caret:
	/// element completions after '&lt;', attribute completions inside a start tag, attribute value
	/// completions inside an attribute's quotes.
	/// </summary>
	public class BaseXmlEditorExtension
	{
		public TextEditor Editor { get; private set; }
		public DocumentContext DocumentContext { get; private set; }
		protected DocumentStateTracker Tracker { get; private set; }

		protected ParsedDocument CU {
			get { return DocumentContext.ParsedDocument; }
		}

		public void Initialize (TextEditor editor, DocumentContext context)
		{
			Editor = editor;
			DocumentContext = context;
		}

		public Task<CompletionDataList> HandleCodeCompletionAsync (CancellationToken token = default (CancellationToken))
		{
			var engine = XmlParser.Parse (Editor.Text, Editor.CaretOffset);
			Tracker = new DocumentStateTracker (engine);
			switch (engine.State) {
			case XmlParserState.TagName:
				return GetElementCompletions (token);
			case XmlParserState.Tag:
			case XmlParserState.AttributeName:
			case XmlParserState.AfterAttributeName:
				// The attributes already written include those after the caret: read the start tag to its end.
				var tagEnd = Editor.Text.IndexOfAny (new [] { '>', '<' }, Editor.CaretOffset);
				var tag = XmlParser.Parse (Editor.Text, tagEnd < 0 ? Editor.Text.Length : tagEnd).CurrentElement;
				var existing = new Dictionary<string, string> ();
				foreach (var attribute in tag.Attributes)
					existing [attribute.Name.FullName] = attribute.Value;
				return GetAttributeCompletions (tag, existing, token);
			case XmlParserState.AttributeValue:
				return GetAttributeValueCompletions (engine.CurrentElement, engine.CurrentAttribute, token);
			default:
				return Task.FromResult (new CompletionDataList ());
			}
		}

		protected virtual Task<CompletionDataList> GetElementCompletions (CancellationToken token)
		{
			return Task.FromResult (new CompletionDataList ());
		}

		protected virtual Task<CompletionDataList> GetAttributeCompletions (IAttributedXObject attributedOb, Dictionary<string, string> existingAtts, CancellationToken token)
		{
			return Task.FromResult (new CompletionDataList ());
		}

		protected virtual Task<CompletionDataList> GetAttributeValueCompletions (IAttributedXObject attributedOb, XAttribute att, CancellationToken token)
		{
			return Task.FromResult (new CompletionDataList ());
		}

		public static void AddMiscBeginTags (CompletionDataList list)
		{
			list.Add ("!--");
			list.Add ("![CDATA[");
			list.Add ("?");
		}
	}
}
