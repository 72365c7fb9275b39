/*
 * Three commands over the packaging library. package turns options into a PackageSpec and hands it
 * to PackageCreator. inspect opens a .xam file and prints its manifest and content facts, or the
 * reason it is invalid. cache-path resolves a solution's component cache path and lists the config
 * files checked on the way. Repeatable options (icon, screenshot, library, sample and dependency)
 * add one entry per occurrence.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Components.Packaging;
using Xamarin.Components.Packaging.Creation;

// package, inspect and cache-path: the component packaging library (003).
static partial class Program
{
	static partial void RegisterPackagingCommands ()
	{
		commands ["package"] = Package;
		commands ["inspect"] = Inspect;
		commands ["cache-path"] = CachePath;
	}

	static int Package (Options o)
	{
		// The name follows the <id>-<version>.xam form that ComponentPackageFileName parses; --id
		// Foo --version 1.0 with no --out gives Foo-1.0.xam in the current directory.
		var spec = new PackageSpec {
			PackagePath = Path.Combine (o.Get ("out", "."), o.Get ("id") + "-" + o.Get ("version") + ".xam"),
			Name = o.Get ("name"),
			Summary = o.Get ("summary"),
			Publisher = o.Get ("publisher"),
			DetailsPath = o.Get ("details"),
			LicensePath = o.Get ("license"),
			GettingStartedPath = o.Get ("getting-started"),
			PopoverPath = o.Get ("popover"),
			SourcePath = o.Get ("source"),
			SkipDocs = o.Has ("skip-docs"),
		};
		spec.IconPaths.AddRange (o.All ("icon"));
		// Each screenshot is titled with its file name without extension, so "shots/main.png" gets
		// the title "main".
		spec.ScreenshotSpecs.AddRange (o.All ("screenshot").Select (path => new ScreenshotSpec { FilePath = path, Title = Path.GetFileNameWithoutExtension (path) }));
		foreach (var library in o.All ("library")) {
			// The value is split at its first '=': "android=lib/Foo.dll" gives Framework "android"
			// and FilePath "lib/Foo.dll", and any later '=' stays in the path.
			var eq = library.IndexOf ('=');
			spec.LibrarySpecs.Add (new LibrarySpec { Framework = library.Substring (0, eq), FilePath = library.Substring (eq + 1) });
		}
		// The sample's name and summary are both its file name without extension.
		spec.SampleSpecs.AddRange (o.All ("sample").Select (path => new SampleSpec { FilePath = path, Name = Path.GetFileNameWithoutExtension (path), Summary = Path.GetFileNameWithoutExtension (path) }));
		// "Id, Version=1.0" with an optional "|FRAMEWORK".
		foreach (var dependency in o.All ("dependency")) {
			var parts = dependency.Split ('|');
			// "Foo, Version=1.0|android" gives ("Foo, Version=1.0", "android"); with no '|' the
			// framework is null, and text after a second '|' is dropped.
			spec.PackageDependencySpecs.Add (new PackageDependencySpec (parts [0], parts.Length > 1 ? parts [1] : null));
		}
		new PackageCreator ().CreatePackage (spec);
		Console.WriteLine ("wrote " + spec.PackagePath);
		return 0;
	}

	static int Inspect (Options o)
	{
		ComponentPackage package;
		try {
			package = new ComponentPackage (o.Positional [0]);
		} catch (InvalidPackageException ex) {
			// Only InvalidPackageException is handled; it becomes exit code 1.
			Console.WriteLine ("invalid package: " + ex.Message);
			return 1;
		}
		Console.WriteLine ("id: " + package.Manifest.Id);
		Console.WriteLine ("version: " + package.Manifest.Version);
		Console.WriteLine ("frameworks: " + string.Join (", ", package.AvailableFrameworks));
		// Each icon prints as its size, with "@2x" added when it is retina, for example "64,
		// 64@2x".
		Console.WriteLine ("icons: " + string.Join (", ", package.ProvidedIcons.Select (i => i.Size + (i.Retina ? "@2x" : ""))));
		Console.WriteLine ("samples: " + string.Join (", ", package.ProvidedSamples));
		Console.WriteLine ("HasSource: " + package.HasSource);
		Console.WriteLine ("IncludesDocs: " + package.IncludesDocs);
		Console.WriteLine ("HasPopover: " + package.HasPopover);
		Console.WriteLine ("License: " + FirstLine (package.License));
		Console.WriteLine ("Details: " + FirstLine (package.Details));
		Console.WriteLine ("GettingStarted: " + FirstLine (package.GettingStarted));
		package.Dispose ();
		return 0;
	}

	static string FirstLine (string text)
	{
		// Null text prints as empty, and a trailing '\r' is removed so CRLF files show a clean
		// first line.
		return (text ?? "").Split ('\n') [0].TrimEnd ('\r');
	}

	static int CachePath (Options o)
	{
		// The argument is made absolute, so a relative path resolves against the current
		// directory.
		var cachePath = new ComponentSolutionCachePath (Path.GetFullPath (o.Positional [0]));
		cachePath.FindPath ();
		Console.WriteLine ("cache path: " + cachePath.CachePath);
		foreach (var file in cachePath.GetComponentsConfigFilesChecked ())
			Console.WriteLine ("checked: " + file);
		return 0;
	}
}
