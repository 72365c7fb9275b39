/*
 * Tests XAML editing in the Forms add-in. It covers the completion lists that build 2's editor
 * extension offers at a caret marked with '$', the event handler it writes into the code-behind,
 * and the types that build 1's XAML parser reports to the type system. Each instance copies the
 * FormsProject test data into a temporary folder. Editor writes MainPage.xaml from a fixed header
 * plus the test's body, then loads the project and attaches the extension. Complete and Texts run
 * completion and reduce the result to display texts.
 */
extern alias V1;
extern alias V2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.NRefactory;
using MonoDevelop.Core;
using MonoDevelop.Ide.CodeCompletion;
using MonoDevelop.Ide.Editor;
using MonoDevelop.Ide.Editor.Extension;
using MonoDevelop.Ide.TypeSystem;
using MonoDevelop.Projects;
using Xunit;

public class XamlEditingTests : IDisposable
{
	const string Header = "<ContentPage xmlns=\"http://xamarin.com/schemas/2014/forms\" xmlns:x=\"http://schemas.microsoft.com/winfx/2009/xaml\" " +
		"xmlns:local=\"clr-namespace:FormsProject\" xmlns:lib=\"clr-namespace:FormsProject;assembly=FormsProject\" xmlns:f=\"http://xamarin.com/schemas/2014/forms\" " +
		"x:Class=\"FormsProject.MainPage\">\n";

	readonly string dir = Path.Combine (Path.GetTempPath (), "xaml-" + Guid.NewGuid ().ToString ("N"));

	public XamlEditingTests ()
	{
		var source = Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "data", "FormsProject");
		Directory.CreateDirectory (dir);
		foreach (var file in Directory.GetFiles (source))
			File.Copy (file, Path.Combine (dir, Path.GetFileName (file)));
	}

	public void Dispose ()
	{
		Directory.Delete (dir, true);
	}

	string Xaml {
		get { return Path.Combine (dir, "MainPage.xaml"); }
	}

	// The editor of MainPage.xaml holding the body (with '$' at the caret) with the extension
	// attached, as the IDE does it.
	TextEditor Editor (string body, out V2::ValvaVik.Forms.FormsEditorExtension extension)
	{
		var text = Header + body + "\n</ContentPage>\n";
		// The file on disk and the editor both hold the text without the marker. CaretOffset is
		// the marker's index in the marked text, which is the caret position in the stripped text
		// as long as a body has only one '$'.
		File.WriteAllText (Xaml, text.Replace ("$", ""));
		// The parser is registered before the project is read, so ParseFile below uses build 2's
		// parser.
		TypeSystemService.Parsers [".xaml"] = new V2::ValvaVik.Forms.XamlTypeSystemParser ();
		var project = Services.ProjectService.ReadSolutionItem (new ProgressMonitor (), Path.Combine (dir, "FormsProject.csproj"));
		var editor = new TextEditor { FileName = Xaml, Text = text.Replace ("$", ""), CaretOffset = text.IndexOf ('$') };
		extension = new V2::ValvaVik.Forms.FormsEditorExtension ();
		extension.Initialize (editor, new DocumentContext { Project = project, ParsedDocument = TypeSystemService.ParseFile (project, Xaml).Result });
		return editor;
	}

	List<CompletionData> Complete (string body)
	{
		V2::ValvaVik.Forms.FormsEditorExtension extension;
		Editor (body, out extension);
		// Result blocks until the asynchronous completion list is ready.
		return extension.HandleCodeCompletionAsync ().Result;
	}

	List<string> Texts (string body)
	{
		return Complete (body).Select (c => c.DisplayText).ToList ();
	}

	[Fact]
	public void ElementCompletionsInsideALayoutOfferItsChildTypesAndPropertyElements ()
	{
		// Inside StackLayout, child element types and StackLayout's own property elements are
		// offered, but not Layout and not StackLayout.Children.
		var texts = Texts ("<StackLayout>\n<$\n</StackLayout>");
		Assert.Subset (new HashSet<string> (texts), new HashSet<string> { "Label", "Button", "Grid", "StackLayout", "local:MyView", "StackLayout.Spacing", "StackLayout.BackgroundColor", "!--" });
		Assert.DoesNotContain ("Layout", texts);
		Assert.DoesNotContain ("StackLayout.Children", texts);

		// Inside the Children property element only types are offered, with no property elements.
		texts = Texts ("<StackLayout>\n<StackLayout.Children>\n<$\n</StackLayout.Children>\n</StackLayout>");
		Assert.Contains ("Button", texts);
		Assert.Contains ("local:MyView", texts);
		Assert.DoesNotContain ("StackLayout.Spacing", texts);
	}

	[Fact]
	public void PropertyElementOfAnotherOwnerOffersNoTypes ()
	{
		var texts = Texts ("<Grid>\n<Label.Text>\n<$\n</Label.Text>\n</Grid>");
		Assert.DoesNotContain ("Label", texts);
		Assert.DoesNotContain ("Button", texts);
		// Nor does a property whose type is an array.
		texts = Texts ("<local:MyView>\n<MyView.Items>\n<$\n</MyView.Items>\n</local:MyView>");
		Assert.DoesNotContain ("Label", texts);
	}

	[Fact]
	public void AttributeCompletionsOfferUnwrittenPropertiesEventsAndAttachedOnes ()
	{
		// The caret sits between two attributes: both written ones are left out, as are Grid's
		// attached properties outside a Grid.
		var inStack = Texts ("<StackLayout>\n<Label Text=\"a\" $ TextColor=\"Red\" />\n</StackLayout>");
		Assert.Subset (new HashSet<string> (inStack), new HashSet<string> { "x:Name", "HorizontalTextAlignment", "BackgroundColor", "IsVisible" });
		Assert.DoesNotContain ("Text", inStack);
		Assert.DoesNotContain ("TextColor", inStack);
		Assert.DoesNotContain ("Grid.Row", inStack);
		// A property the derived type hides is listed once; a private one not at all.
		Assert.Single (inStack, "BackgroundColor");
		Assert.DoesNotContain ("Hidden", inStack);

		Assert.Equal ("The text the label shows.", Complete ("<Label $/>").Single (c => c.DisplayText == "Text").Description);

		var inGrid = Texts ("<Grid>\n<Button x:Name=\"b\" $/>\n</Grid>");
		Assert.Subset (new HashSet<string> (inGrid), new HashSet<string> { "Clicked", "Text", "Grid.Row", "Grid.Column" });
		// The x:Name already written on the Button is not offered again.
		Assert.DoesNotContain ("x:Name", inGrid);
	}

	[Fact]
	public void NonPublicMembersAreOfferedWhereTheCodeBehindReachesThem ()
	{
		V2::ValvaVik.Forms.FormsEditorExtension extension;
		var editor = Editor ("<Label />", out extension);
		// Inside the root's start tag: Page's protected StyleId is reachable from MainPage.
		editor.CaretOffset = Header.IndexOf ("x:Class", StringComparison.Ordinal);
		var texts = extension.HandleCodeCompletionAsync ().Result.Select (c => c.DisplayText).ToList ();
		Assert.Contains ("StyleId", texts);
		Assert.Contains ("Title", texts);
	}

	[Theory]
	[InlineData ("<Label $/>", "Text")]
	[InlineData ("<f:Label $/>", "Text")]
	[InlineData ("<zz:Label $/>", "Text")]
	[InlineData ("<local:MyView $/>", "Content")]
	[InlineData ("<lib:MyView $/>", "Content")]
	public void ElementNamesResolveThroughTheirXmlNamespace (string body, string property)
	{
		Assert.Contains (property, Texts (body));
	}

	[Theory]
	[InlineData ("<Label IsVisible=\"$\" />", "true,false")]
	[InlineData ("<Label HorizontalTextAlignment=\"$\" />", "Start,Center,End")]
	[InlineData ("<Label HorizontalOptions=\"$\" />", "Start,Center,End,Fill,StartAndExpand,CenterAndExpand,EndAndExpand,FillAndExpand")]
	[InlineData ("<Entry Keyboard=\"$\" />", "Chat,Telephone,Numeric,Url,Text,Email,Default")]
	[InlineData ("<Label Text=\"$\" />", "")]
	public void AttributeValueCompletionsFollowThePropertyType (string body, string values)
	{
		Assert.Equal (values, string.Join (",", Texts (body)));
	}

	[Fact]
	public void ColourValuesAreTheNamedColours ()
	{
		var texts = Texts ("<Label TextColor=\"$\" />");
		// Exactly 17 named colours are expected.
		Assert.Equal (17, texts.Count);
		Assert.Contains ("Transparent", texts);
		Assert.Contains ("Yellow", texts);
	}

	[Fact]
	public void PickingTheEventHandlerWritesItIntoTheCodeBehind ()
	{
		V2::ValvaVik.Forms.FormsEditorExtension extension;
		var editor = Editor ("<Button Clicked=\"$\" />", out extension);
		var generated = File.ReadAllText (Path.Combine (dir, "MainPage.xaml.g.cs"));
		// For an empty Clicked value the only suggestion is a new handler, named Handle_ plus the
		// event name.
		var handler = Assert.Single (extension.HandleCodeCompletionAsync ().Result);
		Assert.Equal ("Handle_Clicked", handler.DisplayText);

		var keyActions = KeyActions.Complete;
		// Inserting the suggestion writes the name into the attribute and adds a method that
		// throws NotImplementedException to MainPage.xaml.cs. The generated .g.cs file stays as it
		// was.
		handler.InsertCompletionText (new CompletionListWindow (editor, editor.CaretOffset), ref keyActions, default (KeyDescriptor));
		Assert.Contains ("<Button Clicked=\"Handle_Clicked\" />", editor.Text);
		var codeBehind = File.ReadAllText (Path.Combine (dir, "MainPage.xaml.cs"));
		Assert.Contains ("void Handle_Clicked(System.Object sender, System.EventArgs e)", codeBehind);
		Assert.Contains ("throw new NotImplementedException();", codeBehind);
		Assert.Equal (generated, File.ReadAllText (Path.Combine (dir, "MainPage.xaml.g.cs")));
		// The code-behind still compiles with the handler in it.
		var compilation = TypeSystemService.GetCompilationAsync (Services.ProjectService.ReadSolutionItem (new ProgressMonitor (), Path.Combine (dir, "FormsProject.csproj"))).Result;
		Assert.Empty (compilation.GetDiagnostics ().Where (d => d.Severity == Microsoft.CodeAnalysis.DiagnosticSeverity.Error));
	}

	[Fact]
	public void TypeSystemSeesTheXClassTypeWithAFieldForEachName ()
	{
		// Uses build 1's parser, unlike Editor, which registers build 2's.
		TypeSystemService.Parsers [".xaml"] = new V1::ValvaVik.Forms.XamlTypeSystemParser ();
		File.WriteAllText (Xaml, Header + "<StackLayout x:Name=\"stack\">\n  <Label x:Name=\"title\" />\n  <Label />\n</StackLayout>\n</ContentPage>\n");
		var file = TypeSystemService.ParseFile (null, Xaml).Result.ParsedFile;

		var type = Assert.Single (file.TopLevelTypeDefinitions);
		Assert.Equal ("FormsProject.MainPage", type.ReflectionName);
		// One field per x:Name, with the inner element's field before the outer one's; the unnamed
		// Label adds nothing.
		Assert.Equal (new [] { "title", "stack" }, type.Members.Select (m => m.Name));
		Assert.Equal ("title", file.GetMember (new TextLocation (3, 5)).Name);
		Assert.Equal ("stack", file.GetMember (new TextLocation (4, 5)).Name);
		Assert.Null (file.GetMember (new TextLocation (1, 5)));
		Assert.Empty (file.Errors);

		File.WriteAllText (Xaml, "\n" + Header + "<Label>\n</ContentPage>\n");
		file = TypeSystemService.ParseFile (null, Xaml).Result.ParsedFile;
		Assert.Null (file.GetInnermostTypeDefinition (new TextLocation (1, 1)));
		Assert.NotEmpty (file.Errors);
	}
}
