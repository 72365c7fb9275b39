/*
 * Mutable description of a package to build: metadata, paths of content files, and lists of icons,
 * screenshots, libraries, samples and dependencies. The lists are getter-only and created up
 * front, so callers add to them rather than replace them. PackageFileName, ScreenshotSpec.FileName
 * and SampleSpec.SampleId are computed from paths on every read.
 */
using System.Collections.Generic;

namespace Xamarin.Components.Packaging.Creation
{
	/// <summary>
	/// What PackageCreator puts into a package. PackagePath names the .xam file, &lt;id&gt;-&lt;version&gt;.xam.
	/// </summary>
	public class PackageSpec
	{
		public string PackagePath { get; set; }

		public ComponentPackageFileName PackageFileName {
			// PackagePath is parsed on every read, so a path of the wrong form throws
			// InvalidPackageException here, not when it is set.
			get { return new ComponentPackageFileName (PackagePath); }
		}

		public string Name { get; set; }
		public string Summary { get; set; }
		public string Publisher { get; set; }
		public string PublisherUrl { get; set; }
		public string DocsUrl { get; set; }
		public string SrcUrl { get; set; }
		public bool IsShell { get; set; }

		public string DetailsPath { get; set; }
		public string LicensePath { get; set; }
		public string GettingStartedPath { get; set; }
		public string NuGetDescriptionPath { get; set; }
		public string PopoverPath { get; set; }
		public string SourcePath { get; set; }
		public string MonodocsPath { get; set; }
		public bool SkipDocs { get; set; }

		public List<string> IconPaths { get; } = new List<string> ();
		public List<ScreenshotSpec> ScreenshotSpecs { get; } = new List<ScreenshotSpec> ();
		public List<LibrarySpec> LibrarySpecs { get; } = new List<LibrarySpec> ();
		public List<SampleSpec> SampleSpecs { get; } = new List<SampleSpec> ();
		public List<PackageDependencySpec> PackageDependencySpecs { get; } = new List<PackageDependencySpec> ();
	}

	public class LibrarySpec
	{
		/// <summary>
		/// The lib/ folder name, such as android or ios-unified.
		/// </summary>
		public string Framework { get; set; }
		public string FilePath { get; set; }
	}

	public class ScreenshotSpec
	{
		public string FilePath { get; set; }
		/// <summary>
		/// "shots/main.png" gives "main.png".
		/// </summary>
		public string FileName { get { return System.IO.Path.GetFileName (FilePath); } }
		public string Title { get; set; }
	}

	public class SampleSpec
	{
		/// <summary>
		/// The sample's .sln; its file name is the sample id.
		/// </summary>
		public string FilePath { get; set; }
		/// <summary>
		/// "samples/Demo.sln" gives "Demo".
		/// </summary>
		public string SampleId { get { return System.IO.Path.GetFileNameWithoutExtension (FilePath); } }
		public string Name { get; set; }
		public string Summary { get; set; }
		/// <summary>
		/// Starts true for every new SampleSpec.
		/// </summary>
		public bool WriteIntoManifest { get; set; } = true;
		public List<string> RemoveFiles { get; } = new List<string> ();
		public List<string> RemoveProjects { get; } = new List<string> ();
	}
}
