/*
 * Opens a component package ZIP, either from a file path or from in-memory data, checks its layout
 * and contents, and then exposes what it found. Each constructor opens the ZipFile, takes a
 * snapshot of all entry names and parses the package name, then runs Init. Init applies a fixed
 * sequence of checks: version format, rooting, manifest identity, frameworks, icons, text
 * documents, source, samples and docs. Each failed check shown here throws
 * InvalidPackageException. HasPopover, GetIcon and GetPopoverImage read from the still-open
 * archive later, so they must not be called after Dispose closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;

namespace Xamarin.Components.Packaging
{
	[Serializable]
	public class ComponentPackage : IDisposable
	{
		const string MissingRootDirectory = "Package format is incorrect; root directory must be {0}.";

		// Always have 128 and 512 to be backwards compatible.
		static readonly int[] requiredIconSizes = new [] {128, 512};

		/// <summary>
		/// Filled once by PopulateAvailableFrameworks during Init; callers only see it through a
		/// read-only wrapper.
		/// </summary>
		List<string> frameworks = new List<string> ();
		/// <summary>
		/// Filled by ValidateIcons with one entry per icon file found; GetIcon searches this list
		/// by width and retina flag.
		/// </summary>
		List<ComponentIcon> icons = new List<ComponentIcon> ();

		/// <summary>
		/// Both popover paths are assigned at the very end of Init, after every check has passed.
		/// </summary>
		string popoverImage;
		string popoverImageRetina;
		ZipFile zipFile;
		/// <summary>
		/// Entry names captured at construction; most checks scan this array with prefix or
		/// equality tests instead of querying the archive.
		/// </summary>
		string[] zipEntries;

		ComponentPackageFileName name;

		public ComponentManifest Manifest { get; private set; }
		public string PackagePath { get; private set; }
		public string License { get; private set; }
		public string Details { get; private set; }
		public string NuGetDescription { get; private set; }
		public string GettingStarted { get; private set; }
		public bool IncludesDocs { get; private set; }
		public bool HasSamples { get; private set; }
		public bool HasSource { get; private set; }

		public bool HasPopover {
			get {
				return this.zipFile.GetEntry (this.popoverImage) != null && this.zipFile.GetEntry (this.popoverImageRetina) != null;
			}
		}

		public IEnumerable<string> AvailableFrameworks {
			get {
				return this.frameworks.AsReadOnly ();
			}
		}

		/// <summary>
		/// Sample ids come straight from the manifest; CheckIfHasSamples has already confirmed each
		/// id has a matching solution in the archive.
		/// </summary>
		public IEnumerable<string> ProvidedSamples {
			get {
				return this.Manifest.Samples.Select (s => s.Id);
			}
		}

		public IEnumerable<ComponentIcon> ProvidedIcons {
			get {
				return this.icons.AsReadOnly ();
			}
		}

		/// <summary>
		/// The id, version and root folder that the contents are checked against come from the name
		/// argument, not from the archive. PackagePath stays null on this path.
		/// </summary>
		public ComponentPackage (string name, Stream data)
		{
			if (data == null)
				throw new ArgumentNullException ("data");
			if (name == null)
				throw new ArgumentNullException ("name");

			this.zipFile = new ZipFile (data);

			this.zipEntries = this.zipFile.Cast<ZipEntry> ().Select (x => x.Name).ToArray ();

			this.name = new ComponentPackageFileName (name);

			Init ();
		}

		/// <summary>
		/// Wraps the bytes in a MemoryStream and defers to the stream constructor.
		/// </summary>
		public ComponentPackage (string name, byte[] data)
			: this (name, new MemoryStream (data))
		{}

		/// <summary>
		/// The id, version and root folder are parsed from the file path itself. If any check in
		/// Init throws, the archive is closed before the original exception is rethrown.
		/// </summary>
		public ComponentPackage (string file)
		{
			if (file == null)
				throw new ArgumentNullException ("file");

			this.PackagePath = file;

			if (!System.IO.File.Exists (file)) {
				throw new FileNotFoundException ("Component package file could not be found.", file);
			}

			this.zipFile = new ZipFile (file);
			this.zipEntries = this.zipFile.Cast<ZipEntry> ().Select (x => x.Name).ToArray ();
			this.name = new ComponentPackageFileName (file);
			try {
				Init ();
			} catch {
				this.zipFile.Close ();
				throw;
			}
		}

		public void Dispose ()
		{
			this.zipFile.Close ();
		}

		/// <summary>
		/// Drops the last path segment and keeps a trailing slash. For example, "Root/src/A.sln"
		/// gives "Root/src/", and a name with no slash gives "/".
		/// </summary>
		static string GetZipDirectoryName (string filePath)
		{
			var zipSplit = filePath.Split ('/');
			return String.Join ("/", zipSplit.Take (zipSplit.Length - 1)) + "/";
		}

		/// <summary>
		/// License.md is required; without it the package is rejected. Details.md and
		/// GettingStarted.md follow the same rule.
		/// </summary>
		void ExtractLicense ()
		{
			var entry = this.zipFile.GetEntry (String.Join ("/", name.RootDirectoryName, "component", "License.md"));

			if (entry != null) {
				using (var stream = new StreamReader (this.zipFile.GetInputStream (entry)))
					License = stream.ReadToEnd ();
			} else {
				throw new InvalidPackageException ("Could not look up component license from package.");
			}
		}

		void ExtractDetails ()
		{
			var entry = this.zipFile.GetEntry (String.Join ("/", name.RootDirectoryName, "component", "Details.md"));

			if (entry != null) {
				using (var stream = new StreamReader (this.zipFile.GetInputStream (entry)))
					Details = stream.ReadToEnd ();
			} else {
				throw new InvalidPackageException ("Could not look up component details information from package.");
			}
		}

		/// <summary>
		/// Optional: when NuGetDescription.txt is absent, NuGetDescription stays null and nothing
		/// is thrown.
		/// </summary>
		void ExtractNuGetDescription ()
		{
			var entry = this.zipFile.GetEntry (String.Join ("/", name.RootDirectoryName, "component", "NuGetDescription.txt"));
			if (entry != null) {
				using (var stream = new StreamReader (this.zipFile.GetInputStream (entry)))
					NuGetDescription = stream.ReadToEnd ();
			}
		}

		void ExtractGettingStarted ()
		{
			var entry = this.zipFile.GetEntry (String.Join ("/", name.RootDirectoryName, "component", "GettingStarted.md"));
		
			if (entry != null) {
				using (var stream = new StreamReader (this.zipFile.GetInputStream (entry)))
					GettingStarted = stream.ReadToEnd ();
			} else {
				throw new InvalidPackageException ("Could not look up getting started information from package.");
			}
		}

		/// <summary>
		/// Manifest is assigned before its Id and Version are compared with the values from the
		/// package name, so it is already set even when this method throws.
		/// </summary>
		void LoadAndCheckManifest (string expectedId, string expectedVersion, string expectedDirectoryName)
		{
			var filePath = String.Join ("/", expectedDirectoryName, "component", "Manifest.xml");
			var file = this.zipFile.GetEntry (filePath);

			if (file == null) {
				throw new InvalidPackageException ("Could not find manifest, component package is not valid. Expected '" + filePath + "'");
			}
			
			Manifest = ComponentManifest.FromStream (this.zipFile.GetInputStream (file));

			if (Manifest.Id != expectedId || Manifest.Version != expectedVersion) {
				var exceptionMessage = String.Format ("Manifest does not match package name! Expected ID {0}, version {1}, got ID {2}, version {3}.", 
					                       expectedId, expectedVersion, Manifest.Id, Manifest.Version);
				
				throw new InvalidPackageException (exceptionMessage);
			}
		}

		void CheckAllEntriesAreRooted ()
		{
			// Every entry must lie inside the root folder; a sibling folder whose name merely
			// starts with the root name does not pass.
			var allRooted = this.zipEntries.All (x => x.StartsWith (name.RootDirectoryName + "/"));
			
			if (!allRooted)
				throw new InvalidPackageException ("Not all entries in file are rooted in " + name.RootDirectoryName + ". Check for cruft in your package."); 
		}

		/// <summary>
		/// An iterator, so files are copied only as the caller enumerates. Each .dll or .exe under
		/// lib/&lt;framework&gt;/ is written into the temp directory under its bare file name.
		/// Same-named files from different subfolders therefore target the same destination path.
		/// </summary>
		IEnumerable<string> GetLibrariesFromFramework (string framework)
		{
			var libPath = String.Join ("/", name.RootDirectoryName, "lib", framework + "/");
			string[] entries = this.zipEntries
				.Where (x => x.StartsWith (libPath, StringComparison.Ordinal) && new [] { ".dll", ".exe" }.Contains (Path.GetExtension (x)))
				.ToArray ();

			if (!entries.Any ())
				yield break;

			foreach (var entryFile in entries) {
				var destinationFile = Path.Combine (Path.GetTempPath (), Path.GetFileName (entryFile));
				using (var zipStream = this.zipFile.GetInputStream (this.zipFile.GetEntry (entryFile)))
					using (var output = File.OpenWrite (destinationFile)) {
						zipStream.CopyTo (output);
					}

				yield return destinationFile;
			}
		}

		/// <summary>
		/// Version.TryParse needs two to four numeric components: "1.2" passes, while "1" or "1.x"
		/// throws.
		/// </summary>
		static void CheckVersionIsValidVersionNumber (string expectedVersion)
		{
			Version result;
			if (!Version.TryParse (expectedVersion, out result)) {
				throw new InvalidPackageException ("Package version is not a valid version number.");
			}
		}

		/// <summary>
		/// Must run after LoadAndCheckManifest because every icon id is compared with Manifest.Id.
		/// For "Root/component/icons/Component_512x512.png", fileName is "Component_512x512", id is
		/// "Component", dimensions are "512x512" and width is 512. At least one icon must have
		/// width 128 or 512, or the package is rejected.
		/// </summary>
		void ValidateIcons ()
		{
			var iconFolderPath = String.Join ("/", name.RootDirectoryName, "component", "icons/");
			var iconFiles = this.zipEntries.Where (x => x.StartsWith (iconFolderPath));
			var hasOneRequiredSize = false;
			foreach (var file in iconFiles) {
				// The folder entry "…/icons/" itself is skipped rather than parsed as an icon.
				if (file == iconFolderPath)
					continue;

				var lastSlash = file.LastIndexOf ('/');
				// An entry ending in a slash, such as a subfolder under icons/, has its last slash
				// at the final character and is rejected here.
				if (lastSlash <= 0 || lastSlash >= file.Length - 1) /* Check for dodge zip files where they're broken */
					throw new InvalidPackageException ("ZIP file is bad, broken entries detected.");

				var fileName = Path.GetFileNameWithoutExtension (file.Substring (lastSlash + 1));
				var lastIndex = fileName.LastIndexOf("_");

				if (lastIndex < 0)
					throw new InvalidPackageException ("Icon names must contain an underscore '_' followed by the dimensions of the icon. E.g., Component_512x512.png");

				var id = fileName.Substring (0, lastIndex);
				// The "@" is searched for only after the last underscore, so an "@" inside the id
				// part does not split the dimensions.
				var atIndex = fileName.IndexOf ("@", lastIndex);
				string dimensions;
				if (atIndex == -1)
					dimensions = fileName.Substring (lastIndex + 1);
				else
					dimensions = fileName.Substring (lastIndex + 1, atIndex - lastIndex - 1);

				// Only the width is kept; "Component_128x128@2x" gives id "Component", width 128,
				// retina true. A non-numeric width is rejected as an invalid package.
				int width;
				if (!Int32.TryParse (dimensions.Split ('x').First (), out width))
					throw new InvalidPackageException ("Icon names must end in the dimensions of the icon. E.g., Component_512x512.png");
				// Retina requires the suffix to be exactly "2x"; "Component_128x128@3x" counts as
				// a non-retina 128 icon.
				var retina = (atIndex != -1 && fileName.Substring (atIndex + 1).Equals ("2x"));

				if (id != Manifest.Id)
					throw new InvalidPackageException (String.Format ("Icon with mismatched ID found. Expected {0}, got {1}", Manifest.Id, id));

				if (requiredIconSizes.Contains (width))
					hasOneRequiredSize = true;

				icons.Add (new ComponentIcon {
					Retina = retina,
					Size = width,
					ZipFilePath = file,
				});
			}

			if (!hasOneRequiredSize)
				throw new InvalidPackageException ("The package does not provide any of the required icon sizes.");
		}

		/// <summary>
		/// Any entry under src/ marks the package as having source. A .sln must then sit directly
		/// in src/; one in a subfolder does not satisfy GetZipDirectoryName's comparison.
		/// </summary>
		void CheckIfHasSource ()
		{
			var sourcePath = String.Join ("/", name.RootDirectoryName, "src/");
			var included = this.zipEntries.Where (x => x.StartsWith (sourcePath));
			
			if (included.Any ()) {
				HasSource = true;
				
				if (!included.Any (x => GetZipDirectoryName (x) == sourcePath && x.EndsWith (".sln"))) {
					throw new InvalidPackageException ("Package appears to include source, but does not include a solution file. Please add one, or remove the src folder if this is an accident.");
				}
			}
		}

		/// <summary>
		/// Each manifest sample needs the exact entry samples/&lt;Id&gt;/&lt;Id&gt;.sln. An empty
		/// or missing sample list leaves HasSamples false, which is rejected below.
		/// </summary>
		void CheckIfHasSamples ()
		{
			var samplesPath = String.Join ("/", name.RootDirectoryName, "samples");

			if (Manifest == null || Manifest.Samples == null) {
				HasSamples = false;
			} else {
				foreach (var sample in Manifest.Samples) {
					var any = this.zipEntries.Any (x => x.Equals (String.Join ("/", samplesPath, sample.Id, String.Format ("{0}.sln", sample.Id))));
					if (!any) {
						throw new InvalidPackageException (
							String.Format ("Package claims to include sample with ID {0}, but no such sample was found.", sample.Id));
					}
				}


				HasSamples = Manifest.Samples.Any ();
			}

			if (!HasSamples) {
				throw new InvalidPackageException ("Package is required to have at least one sample.");
			}
		}

		/// <summary>
		/// When anything under docs is present, all three of &lt;Id&gt;.source, &lt;Id&gt;.tree and
		/// &lt;Id&gt;.zip must exist, named after the id from the package name.
		/// </summary>
		void CheckIfHasDocs ()
		{
			var docsPath = String.Join ("/", name.RootDirectoryName, "docs");

			var included = this.zipEntries.Where (x => x.StartsWith (docsPath));

			if (included.Any ()) {
				var sourceFile = this.zipFile.GetEntry (String.Join ("/", docsPath, String.Format ("{0}.source", name.Id)));
				var treeFile = this.zipFile.GetEntry (String.Join ("/", docsPath, String.Format ("{0}.tree", name.Id)));
				var zipFile = this.zipFile.GetEntry (String.Join ("/", docsPath, String.Format ("{0}.zip", name.Id)));

				if (sourceFile == null) {
					throw new InvalidPackageException ("Docs directory is present, but missing .source file.");
				}

				if (treeFile == null) {
					throw new InvalidPackageException ("Docs directory is present, but missing .tree file.");
				}

				if (zipFile == null) {
					throw new InvalidPackageException ("Docs directory is present, but missing .zip file.");
				}

				IncludesDocs = true;
			}
		}


		/// <summary>
		/// Frameworks come from folder names under lib/ when that folder has entries. Otherwise
		/// they come from the manifest's NuGet dependencies, mapped to directory names.
		/// </summary>
		void PopulateAvailableFrameworks ()
		{
			var libPath = String.Join ("/", name.RootDirectoryName, "lib/");
			var included = this.zipEntries.Where (x => x.StartsWith (libPath));

			// No dlls or NuGets? Throw!
			if (!included.Any () && !Manifest.HasPackageDependencies ())
				throw new InvalidPackageException ("Could not find any packages nor a lib directory, no binaries included in component package.");

			// No dlls, but have only have NuGets, those NuGets must have target frameworks
			if (!included.Any () && !AllPackageDependenciesHaveTargetFramework ())
				throw new InvalidPackageException ("All NuGet packages must have a target framework if there are no library binaries included in the component.");

			if (included.Any ()) {
				this.frameworks.AddRange (
					included
						.Where (x => x != libPath)
						.Select (x => {
							// For "Root/lib/ios/Foo.dll" this yields "ios". An entry directly in
							// lib/, outside any framework folder, is rejected.
							var str = x.Replace (libPath, String.Empty);
							if (str.IndexOf ('/') < 0)
								throw new InvalidPackageException ("Library files must be in a framework folder under lib: " + x);
							return str.Substring (0, str.IndexOf ('/'));
						})
						.Distinct());
			} else if (Manifest.HasPackageDependencies ()) {
				// Reached only with no lib entries, where the earlier check has ensured every
				// dependency has a Framework, so reading Framework.Value here cannot find it
				// empty.
				this.frameworks.AddRange (Manifest
					.PackageDependencies
					.Select (dependency => ComponentTargetUtility.ToDirectoryName (dependency.Framework.Value))
					.Distinct());
			}
		}

		/// <summary>
		/// Returns false when there are no package dependencies at all, not only when one of them
		/// lacks a framework.
		/// </summary>
		bool AllPackageDependenciesHaveTargetFramework ()
		{
			return Manifest.HasPackageDependencies () && Manifest.PackageDependencies.All (dependency => dependency.Framework.HasValue);
		}

		/// <summary>
		/// Order matters. Rooting is checked before anything reads paths under the root, and the
		/// manifest is loaded before the framework, icon and sample checks, which all read
		/// Manifest.
		/// </summary>
		void Init()
		{
			CheckVersionIsValidVersionNumber (name.Version);
			CheckAllEntriesAreRooted ();
			LoadAndCheckManifest (name.Id, name.Version, name.RootDirectoryName);
			PopulateAvailableFrameworks ();
			ValidateIcons ();
			ExtractLicense ();
			ExtractDetails ();
			ExtractNuGetDescription ();
			ExtractGettingStarted ();
			CheckIfHasSource ();
			CheckIfHasSamples ();
			CheckIfHasDocs ();

			this.popoverImage = String.Join ("/", name.RootDirectoryName, "component", "popover.png");
			this.popoverImageRetina = String.Join ("/", name.RootDirectoryName, "component", "popover@2x.png");
		}

		/// <summary>
		/// Returns the first icon whose width and retina flag both match exactly, or null. The
		/// bytes are read fresh from the open archive on every call.
		/// </summary>
		public byte[] GetIcon(int size, bool retina = false)
		{
			var icon = ProvidedIcons.FirstOrDefault(ico => ico.Size == size && ico.Retina == retina);
			if (icon == null)
				return null;

			var iconFile = icon.ZipFilePath;
			var entry = this.zipFile.GetEntry (iconFile);

			using (var stream = this.zipFile.GetInputStream (entry)) {
				var memoryStream = new MemoryStream ();
				stream.CopyTo (memoryStream);
				return memoryStream.ToArray ();
			}
		}

		/// <summary>
		/// The retina flag picks between the two paths fixed in Init; the bytes are copied into a
		/// new array on each call.
		/// </summary>
		public byte[] GetPopoverImage(bool retina = false)
		{
			if (!HasPopover)
				return null;

			var imageName = retina ? this.popoverImageRetina : this.popoverImage;
			var entry = this.zipFile.GetEntry (imageName);
			
			using (var stream = this.zipFile.GetInputStream (entry)) {
				var memoryStream = new MemoryStream ();
				stream.CopyTo (memoryStream);
				return memoryStream.ToArray ();
			}
		}
	}
}
