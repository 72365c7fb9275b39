/*
 * Builds a component package end to end and then tests each rule a package must pass. The first
 * tests write a small sample solution and a library to disk, compile the library with mcs, pack it
 * with PackageCreator and read the result back as a ComponentPackage. Later tests zip a known-good
 * set of entries in memory, break one rule per case and expect a rejection. The last tests cover
 * the dependency parsers and how a solution's cache path is found. Each test instance works in its
 * own temporary folder, which the constructor creates and Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Xamarin.Components;
using Xamarin.Components.Packaging;
using Xamarin.Components.Packaging.Creation;
using Xunit;

public class PackagingTests : IDisposable
{
	/// <summary>
	/// A fresh folder per test instance under the system temp path, named with a GUID in "N" form
	/// (32 hex digits, no dashes). Every path the tests write is built from it.
	/// </summary>
	readonly string dir = Path.Combine (Path.GetTempPath (), "pkgtest-" + Guid.NewGuid ().ToString ("N"));

	public PackagingTests ()
	{
		Directory.CreateDirectory (dir);
	}

	public void Dispose ()
	{
		// Deletes recursively, so everything that Write, MakeSpec and the compiler put under dir
		// goes with it.
		Directory.Delete (dir, true);
	}

	/// <summary>
	/// Takes a path relative to dir and creates any missing parent folders before writing. It
	/// returns the full path so a caller can put it straight into a spec, as MakeSpec does for the
	/// markdown and icon files.
	/// </summary>
	string Write (string relativePath, string text)
	{
		var path = Path.Combine (dir, relativePath);
		Directory.CreateDirectory (Path.GetDirectoryName (path));
		File.WriteAllText (path, text);
		return path;
	}

	// A sample solution whose Android app references a library project; the library's binary is
	// compiled with its XML documentation.
	PackageSpec MakeSpec (bool skipDocs)
	{
		// The solution lists both projects. The first test later expects the packaged copy to keep
		// App.csproj and drop Lib.csproj.
		Write ("s/Sample.sln", "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"App\", \"App\\App.csproj\", \"{1}\"\nEndProject\n" +
			"Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Lib\", \"Lib\\Lib.csproj\", \"{2}\"\nEndProject\nGlobal\nEndGlobal\n");
		// App reaches Lib through a ProjectReference. In the package this must become a plain
		// Reference whose HintPath points into the android lib folder.
		Write ("s/App/App.csproj", "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup>" +
			"<ProjectTypeGuids>{EFBA0AD7-5A72-4C68-AF49-83D382785DCF};{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}</ProjectTypeGuids></PropertyGroup>" +
			"<ItemGroup><Reference Include=\"System\" /></ItemGroup><ItemGroup><ProjectReference Include=\"..\\Lib\\Lib.csproj\"><Name>Lib</Name></ProjectReference></ItemGroup></Project>");
		// AssemblyName and OutputPath point at bin\Debug\Lib.dll, which is the file compiled below
		// and listed as the android library.
		Write ("s/Lib/Lib.csproj", "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup><AssemblyName>Lib</AssemblyName><OutputPath>bin\\Debug</OutputPath></PropertyGroup></Project>");
		var source = Write ("s/Lib/Greeter.cs", "namespace Lib { /// <summary>Says hello.</summary>\npublic class Greeter { } }");
		var dll = Path.Combine (dir, "s/Lib/bin/Debug/Lib.dll");
		Directory.CreateDirectory (Path.GetDirectoryName (dll));
		// Runs mcs from the PATH and writes Lib.xml beside Lib.dll through -doc, for the docs
		// test. WaitForExit ensures the binary exists before the spec refers to it.
		var mcs = Process.Start (new ProcessStartInfo ("mcs", "-target:library -doc:" + Path.ChangeExtension (dll, ".xml") + " -out:" + dll + " " + source) { UseShellExecute = false });
		mcs.WaitForExit ();
		// The first test expects the package to read back with id MyComp and version 1.2.0, which
		// match this file name.
		var spec = new PackageSpec {
			PackagePath = Path.Combine (dir, "MyComp-1.2.0.xam"),
			Name = "My Comp",
			DetailsPath = Write ("details.md", "Details line\nmore"),
			LicensePath = Write ("license.md", "License line"),
			GettingStartedPath = Write ("gs.md", "Start here"),
			SkipDocs = skipDocs,
		};
		// Icon names carry the size as NxN, plus @2x for retina. The first test reads these two
		// back as sizes 128 and 512@2x.
		spec.IconPaths.Add (Write ("anything_128x128.png", "png"));
		spec.IconPaths.Add (Write ("anything_512x512@2x.png", "png"));
		spec.LibrarySpecs.Add (new LibrarySpec { Framework = "android", FilePath = dll });
		spec.SampleSpecs.Add (new SampleSpec { FilePath = Path.Combine (dir, "s/Sample.sln"), Name = "Sample", Summary = "A sample" });
		// The dependency string gives an id and a version, separated by a comma. Its framework,
		// android, is read back as ComponentTarget.Android.
		spec.PackageDependencySpecs.Add (new PackageDependencySpec ("Json, Version=9.0", "android"));
		return spec;
	}

	static string ReadEntry (ZipFile zip, string name)
	{
		// Reads a whole entry as text. Disposing the reader also closes the entry's input stream.
		using (var reader = new StreamReader (zip.GetInputStream (zip.GetEntry (name))))
			return reader.ReadToEnd ();
	}

	[Fact]
	public void CreatedPackageOpensAndItsSampleReferencesTheShippedBinary ()
	{
		// Docs are skipped here, so the package is expected to report IncludesDocs as false.
		var spec = MakeSpec (skipDocs: true);
		// A sample given by a path relative to the working folder, with a file to leave out.
		Write ("s/App/Notes.txt", "not for the package");
		// This relative path only resolves once the working folder is dir, so CreatePackage must
		// run while CurrentDirectory is switched.
		spec.SampleSpecs [0].FilePath = Path.Combine ("s", "Sample.sln");
		// RemoveFiles names paths relative to the solution's folder. The zip is later checked to
		// have no App/Notes.txt.
		spec.SampleSpecs [0].RemoveFiles.Add ("App/Notes.txt");
		var workingDirectory = Environment.CurrentDirectory;
		// The working folder is process-wide, so it is restored in finally even if CreatePackage
		// throws. Otherwise later tests would resolve relative paths inside a folder that has been
		// deleted.
		Environment.CurrentDirectory = dir;
		try {
			new PackageCreator ().CreatePackage (spec);
		} finally {
			Environment.CurrentDirectory = workingDirectory;
		}

		var package = new ComponentPackage (spec.PackagePath);
		Assert.Equal ("MyComp", package.Manifest.Id);
		Assert.Equal ("1.2.0", package.Manifest.Version);
		Assert.Equal (new [] { "android" }, package.AvailableFrameworks);
		Assert.Equal (new [] { "128", "512@2x" }, package.ProvidedIcons.Select (i => i.Size + (i.Retina ? "@2x" : "")));
		Assert.Equal (new [] { "Sample" }, package.ProvidedSamples);
		Assert.Equal (ComponentTarget.Android, package.Manifest.PackageDependencies.Single ().Framework);
		Assert.False (package.IncludesDocs);
		Assert.StartsWith ("License line", package.License);

		// All entries sit under a root named MyComp-1.2.0. A sample keeps its solution's folder
		// layout under samples/<sample name>.
		using (var zip = new ZipFile (spec.PackagePath)) {
			var csproj = ReadEntry (zip, "MyComp-1.2.0/samples/Sample/App/App.csproj");
			Assert.DoesNotContain ("ProjectReference Include", csproj);
			Assert.Contains ("<Reference Include=\"Lib\">", csproj);
			Assert.Contains ("android/Lib.dll</HintPath>", csproj);
			var sln = ReadEntry (zip, "MyComp-1.2.0/samples/Sample/Sample.sln");
			Assert.Contains ("App.csproj", sln);
			Assert.DoesNotContain ("Lib.csproj", sln);
			Assert.Null (zip.GetEntry ("MyComp-1.2.0/samples/Sample/App/Notes.txt"));
		}
	}

	[Fact]
	public void DocsAreBuiltByMdocFromTheLibraryXmlDocumentation ()
	{
		// With SkipDocs false the creator documents Lib.dll, whose XML documentation MakeSpec
		// compiled alongside it.
		var spec = MakeSpec (skipDocs: false);
		new PackageCreator ().CreatePackage (spec);

		var package = new ComponentPackage (spec.PackagePath);
		Assert.True (package.IncludesDocs);
	}

	// A valid package as a set of entries, which each case then breaks in one way.
	static Dictionary<string, string> ValidEntries ()
	{
		// The smallest passing layout: a manifest whose id and version match the MyComp-1.2.0
		// root, the three markdown files, one 128x128 icon prefixed with the id, one binary under
		// lib/ios, and S.sln for the one declared sample, S.
		return new Dictionary<string, string> {
			["MyComp-1.2.0/component/Manifest.xml"] = "<component format=\"1\" id=\"MyComp\"><version>1.2.0</version><samples><sample id=\"S\" /></samples></component>",
			["MyComp-1.2.0/component/License.md"] = "l",
			["MyComp-1.2.0/component/Details.md"] = "d",
			["MyComp-1.2.0/component/GettingStarted.md"] = "g",
			["MyComp-1.2.0/component/icons/MyComp_128x128.png"] = "png",
			["MyComp-1.2.0/lib/ios/A.dll"] = "dll",
			["MyComp-1.2.0/samples/S/S.sln"] = "sln",
		};
	}

	static ComponentPackage Open (Dictionary<string, string> entries)
	{
		var ms = new MemoryStream ();
		// IsStreamOwner false keeps ms open when the zip stream is disposed. Disposing writes the
		// archive's central directory, so ToArray afterwards returns a complete zip.
		using (var zip = new ZipOutputStream (ms) { IsStreamOwner = false }) {
			foreach (var entry in entries) {
				zip.PutNextEntry (new ZipEntry (entry.Key));
				var bytes = Encoding.UTF8.GetBytes (entry.Value);
				zip.Write (bytes, 0, bytes.Length);
			}
		}
		// The manifest's id and version are compared against this name in the first two theory
		// cases.
		return new ComponentPackage ("MyComp-1.2.0.xam", ms.ToArray ());
	}

	[Theory]
	[InlineData ("manifest id", "Manifest does not match package name")]
	[InlineData ("manifest version", "Manifest does not match package name")]
	[InlineData ("license missing", "component license")]
	[InlineData ("icon of another id", "Icon with mismatched ID")]
	[InlineData ("no required icon size", "required icon sizes")]
	[InlineData ("declared sample missing", "sample with ID S")]
	[InlineData ("docs without tree", "missing .tree file")]
	[InlineData ("entry outside the root", "Not all entries")]
	public void PackageBreakingARuleIsRejected (string fault, string message)
	{
		var entries = ValidEntries ();
		const string manifest = "MyComp-1.2.0/component/Manifest.xml";
		// Each case alters one thing in the valid set. An unknown fault string changes nothing,
		// and Assert.Throws then fails.
		switch (fault) {
		case "manifest id": entries [manifest] = entries [manifest].Replace ("id=\"MyComp\"", "id=\"Other\""); break;
		// The string 1.2.0 appears once in the manifest text, so only the version element changes.
		case "manifest version": entries [manifest] = entries [manifest].Replace ("1.2.0", "1.3.0"); break;
		case "license missing": entries.Remove ("MyComp-1.2.0/component/License.md"); break;
		// The valid MyComp icon stays, so the only fault is an icon whose prefix is not the
		// package id.
		case "icon of another id": entries ["MyComp-1.2.0/component/icons/Other_512x512.png"] = "png"; break;
		case "no required icon size":
			entries.Remove ("MyComp-1.2.0/component/icons/MyComp_128x128.png");
			// Icons still exist, but a 64x64 one replaces the 128x128 one, leaving no icon of a
			// required size.
			entries ["MyComp-1.2.0/component/icons/MyComp_64x64.png"] = "png";
			break;
		case "declared sample missing": entries.Remove ("MyComp-1.2.0/samples/S/S.sln"); break;
		case "docs without tree":
			// The docs folder gets a .source file and a .zip file but no .tree file.
			entries ["MyComp-1.2.0/docs/MyComp.source"] = "s";
			entries ["MyComp-1.2.0/docs/MyComp.zip"] = "z";
			break;
		case "entry outside the root": entries ["stray.txt"] = "x"; break;
		}
		// Throws passes only for exactly InvalidPackageException. Contains then checks a fragment
		// of the message, not its whole text.
		var ex = Assert.Throws<InvalidPackageException> (() => Open (entries));
		Assert.Contains (message, ex.Message);
	}

	[Fact]
	public void ManifestWithoutRequiredPartOrBadSampleIdIsRejected ()
	{
		var entries = ValidEntries ();
		// The manifest has no id attribute.
		entries ["MyComp-1.2.0/component/Manifest.xml"] = "<component format=\"1\"><version>1.2.0</version></component>";
		Assert.Throws<Xamarin.Components.Packaging.Model.InvalidManifestException> (() => Open (entries));
		// A sample id that holds a slash and '..' is rejected as well.
		entries ["MyComp-1.2.0/component/Manifest.xml"] = "<component format=\"1\" id=\"MyComp\"><version>1.2.0</version><samples><sample id=\"S/..\" /></samples></component>";
		Assert.Throws<Xamarin.Components.Packaging.Model.InvalidManifestException> (() => Open (entries));
	}

	[Fact]
	public void PackageWithoutBinariesTakesFrameworksFromItsDependencies ()
	{
		var entries = ValidEntries ();
		// With the lib folder empty, the frameworks come only from the manifest's package
		// dependencies; here that is ios-unified.
		entries.Remove ("MyComp-1.2.0/lib/ios/A.dll");
		entries ["MyComp-1.2.0/component/Manifest.xml"] = "<component format=\"1\" id=\"MyComp\"><version>1.2.0</version><packages><package id=\"P\" version=\"1.0\" framework=\"ios-unified\" /></packages><samples><sample id=\"S\" /></samples></component>";
		Assert.Equal (new [] { "ios-unified" }, Open (entries).AvailableFrameworks);

		// The same dependency without a framework attribute leaves the package with no target
		// framework at all, and it is rejected.
		entries ["MyComp-1.2.0/component/Manifest.xml"] = "<component format=\"1\" id=\"MyComp\"><version>1.2.0</version><packages><package id=\"P\" version=\"1.0\" /></packages><samples><sample id=\"S\" /></samples></component>";
		var ex = Assert.Throws<InvalidPackageException> (() => Open (entries));
		Assert.Contains ("must have a target framework", ex.Message);
	}

	[Fact]
	public void PackageDependencyMatchesTargetsByItsFramework ()
	{
		var android = PackageDependency.FromElement (XElement.Parse ("<package id=\"P\" version=\"2.0\" framework=\"android\" />"));
		Assert.Equal ("P", android.Id);
		Assert.Equal ("2.0", android.Version);
		Assert.True (android.HasTarget (ComponentTarget.Android));
		Assert.False (android.HasTarget (ComponentTarget.iOS));

		// With no framework attribute, Framework is null and HasTarget accepts any target.
		var any = PackageDependency.FromElement (XElement.Parse ("<package id=\"P\" version=\"2.0\" />"));
		Assert.Null (any.Framework);
		Assert.True (any.HasTarget (ComponentTarget.iOS));

		// An unknown framework name also leaves Framework null. Unlike a missing attribute,
		// though, it matches no target.
		var unknown = PackageDependency.FromElement (XElement.Parse ("<package id=\"P\" version=\"2.0\" framework=\"tizen\" />"));
		Assert.Null (unknown.Framework);
		Assert.False (unknown.HasTarget (ComponentTarget.Android));

		// The version attribute is required.
		Assert.Throws<Xamarin.Components.Packaging.Model.InvalidManifestException> (() => PackageDependency.FromElement (XElement.Parse ("<package id=\"P\" />")));
	}

	[Fact]
	public void PackageDependencySpecParsesIdAndVersion ()
	{
		// Spaces around the id, the comma, the key and the equals sign are trimmed. The key
		// matches whether written "version" or, as in MakeSpec, "Version". A null framework makes
		// HasFramework false.
		var spec = new PackageDependencySpec ("Foo.Bar , version = 2.1", null);
		Assert.Equal ("Foo.Bar", spec.PackageId);
		Assert.Equal ("2.1", spec.Version);
		Assert.False (spec.HasFramework ());
		// Without a comma the string can't be split into id and version.
		Assert.Throws<ArgumentException> (() => new PackageDependencySpec ("Foo.Bar 2.1", "ios"));
	}

	[Fact]
	public void CachePathComesFromTheNearestComponentsConfig ()
	{
		var solution = Path.Combine (dir, "a", "b", "sln");
		Directory.CreateDirectory (solution);
		var cachePath = new ComponentSolutionCachePath (solution);
		cachePath.FindPath ();
		// With no components.config in the checked folders, the cache defaults to a Components
		// folder inside the solution folder. The first three files checked are
		// .components/components.config and components.config in the solution folder, then
		// components.config one folder up.
		Assert.Equal (Path.Combine (solution, "Components"), cachePath.CachePath);
		Assert.Equal (new [] { Path.Combine (solution, ".components", "components.config"), Path.Combine (solution, "components.config"), Path.Combine (dir, "a", "b", "components.config") },
			cachePath.GetComponentsConfigFilesChecked ().Take (3));

		// The grandparent's file sets a CachePath relative to its own folder. The parent's file
		// has an empty config section.
		Write ("a/components.config", "<configuration><config><add key=\"CachePath\" value=\"..\\cache\" /></config></configuration>");
		Write ("a/b/components.config", "<configuration><config /></configuration>");
		cachePath = new ComponentSolutionCachePath (solution);
		cachePath.FindPath ();
		// The nearest file is taken even without a cachePath; the parent's is never read.
		Assert.Equal (Path.Combine (dir, "a", "b", "components.config"), cachePath.ComponentsConfigFileName);
		Assert.Equal (Path.Combine (solution, "Components"), cachePath.CachePath);

		File.Delete (Path.Combine (dir, "a", "b", "components.config"));
		// With the nearer file deleted, the grandparent's file is used, and its value resolves
		// against that file's folder: dir/a plus ..\cache gives dir/cache.
		Assert.Equal (Path.Combine (dir, "cache"), ComponentSolutionCachePath.GetPath (solution));
	}
}
