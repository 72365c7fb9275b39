/*
 * Runs the same solution-opening checks against two builds of the Forms add-in, loaded side by
 * side through the V1 and V2 extern aliases. Each instance copies the FormsSolution test data into
 * its own temporary folder. It then opens FormsApp.sln through a fresh ProjectService that has one
 * build's extension, and reads the project files back as text to see which Generator values the
 * opening rewrote and saved.
 */
extern alias V1;
extern alias V2;
using System;
using System.IO;
using System.Linq;
using MonoDevelop.Core;
using MonoDevelop.Projects;
using Xunit;

public class SolutionExtensionTests : IDisposable
{
	readonly string dir = Path.Combine (Path.GetTempPath (), "forms-" + Guid.NewGuid ().ToString ("N"));

	public SolutionExtensionTests ()
	{
		var source = Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "data", "FormsSolution");
		foreach (var file in Directory.GetFiles (source, "*", SearchOption.AllDirectories)) {
			// Copies the whole tree while keeping relative paths; Substring drops the source
			// folder and the separator after it.
			var target = Path.Combine (dir, file.Substring (source.Length + 1));
			Directory.CreateDirectory (Path.GetDirectoryName (target));
			File.Copy (file, target);
		}
	}

	public void Dispose ()
	{
		Directory.Delete (dir, true);
	}

	// Reads the solution as the host does with one add-in's extension registered.
	Solution Open (int addin)
	{
		var service = new ProjectService ();
		// Build 1 registers an instance of its extension and build 2 registers its type. Either
		// way, the extension must run while the workspace item is read.
		if (addin == 1)
			service.AddExtension (new V1::ValvaVik.Forms.XamarinFormsProjectServiceExtension ());
		else
			service.SolutionExtensionTypes.Add (typeof (V2::ValvaVik.Forms.XamarinFormsProjectServiceExtension));
		return (Solution)service.ReadWorkspaceItem (new ProgressMonitor (), Path.Combine (dir, "FormsApp.sln"));
	}

	string Generator (string projectFile, string include)
	{
		var text = File.ReadAllText (Path.Combine (dir, projectFile));
		var start = text.IndexOf ("Include=\"" + include + "\"", StringComparison.Ordinal);
		Assert.True (start >= 0, include + " in " + projectFile);
		// Takes the first Generator element after the item's Include attribute and returns its
		// text up to the next '<'. Each item the tests look up therefore needs its own Generator
		// in the data.
		var generator = text.IndexOf ("<Generator>", start, StringComparison.Ordinal) + "<Generator>".Length;
		return text.Substring (generator, text.IndexOf ('<', generator) - generator);
	}

	[Theory]
	[InlineData (1)]
	[InlineData (2)]
	public void OpeningSwitchesFormsXamlPagesAndSavesThemWhereTheyAreDeclared (int addin)
	{
		var lib = File.ReadAllText (Path.Combine (dir, "Lib", "Lib.csproj"));
		Open (addin);

		Assert.Equal ("MSBuild:UpdateDesignTimeXaml", Generator ("App/App.csproj", "MainPage.xaml"));
		Assert.Equal ("MSBuild:UpdateDesignTimeXaml", Generator ("App/App.csproj", "SecondPage.xaml"));
		Assert.Equal ("MSBuild:UpdateDesignTimeXaml", Generator ("Shared/Shared.projitems", "$(MSBuildThisFileDirectory)SharedPage.xaml"));
		Assert.DoesNotContain ("SharedPage", File.ReadAllText (Path.Combine (dir, "App", "App.csproj")));
		// The project without a Forms reference must come back unchanged, byte for byte.
		Assert.Equal (lib, File.ReadAllText (Path.Combine (dir, "Lib", "Lib.csproj")));

		var files = Directory.GetFiles (dir, "*proj*", SearchOption.AllDirectories).ToDictionary (f => f, File.ReadAllText);
		var solution = Open (addin);
		// A second open must find nothing left to switch and so write nothing: every *proj* file
		// keeps the text it had before.
		Assert.All (files, f => Assert.Equal (f.Value, File.ReadAllText (f.Key)));
		var shared = solution.GetAllProjects ().Single (p => p.Name == "Shared");
		// The loaded model also sees the shared page, declared in projitems, as switched.
		Assert.Equal ("MSBuild:UpdateDesignTimeXaml", shared.Files.Single (f => f.FilePath.Extension == ".xaml").Generator);
	}

	[Theory]
	[InlineData (1)]
	[InlineData (2)]
	public void OnlyXamlEmbeddedResourcesStillCompiledAreSwitched (int addin)
	{
		Open (addin);
		// Not .xaml, not an EmbeddedResource, already switched.
		Assert.Equal ("MSBuild:Compile", Generator ("App/App.csproj", "Logo.png"));
		Assert.Equal ("MSBuild:Compile", Generator ("App/App.csproj", "Notes.xaml"));
		Assert.Equal ("MSBuild:UpdateDesignTimeXaml", Generator ("App/App.csproj", "OtherPage.xaml"));
		// No Xamarin.Forms reference.
		Assert.Equal ("MSBuild:Compile", Generator ("Lib/Lib.csproj", "Page.xaml"));
	}
}
