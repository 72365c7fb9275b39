/*
 * Builds a component package as a zip archive from a PackageSpec, and can validate an existing
 * package by loading it. CreatePackage opens the output stream and calls the writer methods in a
 * fixed order: the manifest, the component documents and icons, screenshots, libraries, samples,
 * source, and then docs. Every writer ends up in WriteEntry, which adds one zip entry from a
 * stream. Samples are filtered and rewritten along the way: their csproj files have project and
 * binary references swapped for the packaged libraries, and their solutions lose the projects that
 * were replaced. Path comparisons share one StringComparison, which is chosen per platform when
 * the object is built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using ICSharpCode.SharpZipLib.Zip;
using System.Runtime.InteropServices;

namespace Xamarin.Components.Packaging.Creation {
  public class PackageCreator {
    /// <summary>
    /// Used wherever two file paths or file names are compared, so every such check follows the
    /// same case rule for the host platform.
    /// </summary>
    private readonly StringComparison comparison;

    public PackageCreator() {
      // Mac and Windows file systems are case-insensitive by default, so paths are compared
      // ignoring case there and exactly everywhere else.
      if (Platform.IsMac || Platform.IsWindows) this.comparison = StringComparison.OrdinalIgnoreCase;
      else this.comparison = StringComparison.Ordinal;
    }

    /// <summary>
    ///   Validates the package file.
    /// </summary>
    public void ValidatePackage(string packagePath) {
      // Just create an instance and ComponentPackage will validate in its constructor
      new ComponentPackage(packagePath);
    }

    /// <summary>
    ///   Creates the package file.
    /// </summary>
    public void CreatePackage(PackageSpec spec) {
      // File.OpenWrite does not truncate an existing file, so the old package is deleted first;
      // otherwise a shorter new archive could keep stale trailing bytes. An IOException from the
      // delete is ignored and the write goes ahead.
      try {
        if (File.Exists(spec.PackagePath)) {
          File.Delete(spec.PackagePath);
        }
      }
      catch (IOException) {
      }

      // Entries are written in the order of the calls below. Any ApplicationException from a
      // writer leaves a partly written archive at PackagePath.
      using (var fileStream = File.OpenWrite(spec.PackagePath))
      using (var zipStream = new ZipOutputStream(fileStream)) {
        // Write file
        this.WriteManifest(zipStream, spec);
        // Details, License and GettingStarted are required: WriteFile throws when their paths are
        // empty. NuGetDescription and popover are written only when a path is given.
        this.WriteFile(zipStream, spec.PackageFileName.RootDirectoryName + "/component/Details.md", spec.DetailsPath);
        if (!String.IsNullOrEmpty(spec.NuGetDescriptionPath))
          this.WriteFile(zipStream, spec.PackageFileName.RootDirectoryName + "/component/NuGetDescription.txt", spec.NuGetDescriptionPath);
        this.WriteFile(zipStream, spec.PackageFileName.RootDirectoryName + "/component/License.md", spec.LicensePath);
        this.WriteFile(zipStream, spec.PackageFileName.RootDirectoryName + "/component/GettingStarted.md", spec.GettingStartedPath);
        if (!String.IsNullOrEmpty(spec.PopoverPath))
          this.WriteFile(zipStream, spec.PackageFileName.RootDirectoryName + "/component/popover.png", spec.PopoverPath);
        foreach (var iconPath in spec.IconPaths) {
          var iconFileName = Path.GetFileName(iconPath);
          // The prefix before the first underscore is replaced with the component id. For example,
          // icon "myicon_128x128.png" with id "foo" is stored as "foo_128x128.png". A name with no
          // underscore is stored unchanged.
          var underscore = iconFileName.IndexOf("_", StringComparison.Ordinal);

          // If underscore is found, replace whatever is before is with the component identifier
          if (underscore >= 0) {
            iconFileName = spec.PackageFileName.Id + iconFileName.Substring(underscore);
          }

          this.WriteFile(zipStream, spec.PackageFileName.RootDirectoryName + "/component/icons/" + iconFileName, iconPath);
        }
        foreach (var screenshot in spec.ScreenshotSpecs) {
          this.WriteScreenshot(zipStream, spec, screenshot);
        }
        foreach (var library in spec.LibrarySpecs) {
          this.WriteLibrary(zipStream, spec, library);
        }
        foreach (var sampleSpec in spec.SampleSpecs) {
          this.WriteSample(zipStream, spec, sampleSpec);
        }
        this.WriteSource(zipStream, spec);
        // A given MonodocsPath means prebuilt Monodoc docs are packed. Otherwise docs are
        // generated from the libraries' XML doc files, if any are found.
        if (!String.IsNullOrEmpty(spec.MonodocsPath)) {
          this.WriteMonodocs(zipStream, spec);
        }
        else {
          this.WriteMonodocsUsingXmldocs(zipStream, spec);
        }
      }
    }

    /// <summary>
    /// The XML is built in a MemoryStream and then handed to WriteEntry, which rewinds the stream
    /// before copying it into the zip.
    /// </summary>
    private void WriteManifest(ZipOutputStream zipStream, PackageSpec spec) {
      var ms = new MemoryStream();
      var xmlSettings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
      var xmlWriter = XmlWriter.Create(ms, xmlSettings);

      xmlWriter.WriteStartElement("component");
      // The format attribute always carries the highest format number that ComponentManifest
      // knows.
      xmlWriter.WriteAttributeString("format", ComponentManifest.KnownFormats.Max().ToString(CultureInfo.InvariantCulture));
      xmlWriter.WriteAttributeString("id", spec.PackageFileName.Id);
      if (spec.IsShell) {
        xmlWriter.WriteAttributeString("is-shell", "true");
      }

      // Name may be not specified if this is a minor version bump
      var name = spec.Name;
      if (String.IsNullOrWhiteSpace(name)) {
        name = spec.PackageFileName.Id;
      }

      xmlWriter.WriteElementString("name", name);
      // A null publisher, publisher URL or summary is written as an empty element, so these
      // elements are always present in the manifest. Docs and source URLs are left out when they
      // are blank.
      xmlWriter.WriteElementString("publisher", spec.Publisher ?? "");
      xmlWriter.WriteElementString("publisher-url", spec.PublisherUrl ?? "");

      if (!String.IsNullOrWhiteSpace(spec.DocsUrl))
        xmlWriter.WriteElementString("docs-url", spec.DocsUrl);
      if (!String.IsNullOrWhiteSpace(spec.SrcUrl))
        xmlWriter.WriteElementString("src-url", spec.SrcUrl);
      
      xmlWriter.WriteElementString("version", spec.PackageFileName.Version);
      xmlWriter.WriteElementString("summary", spec.Summary ?? "");

      if (spec.PackageDependencySpecs.Any()) {
        xmlWriter.WriteStartElement("packages");
        foreach (var pkgdep in spec.PackageDependencySpecs) {
          xmlWriter.WriteStartElement("package");
          xmlWriter.WriteAttributeString("id", pkgdep.PackageId);
          xmlWriter.WriteAttributeString("version", pkgdep.Version);
          // The framework attribute is written only when the dependency reports one.
          if(pkgdep.HasFramework ())
            xmlWriter.WriteAttributeString("framework", pkgdep.Framework);
          xmlWriter.WriteEndElement();
        }
        xmlWriter.WriteEndElement();
      }

      if (spec.ScreenshotSpecs.Any()) {
        xmlWriter.WriteStartElement("screenshots");
        foreach (var screenshot in spec.ScreenshotSpecs) {
          xmlWriter.WriteStartElement("img");
          // The manifest refers to screenshots relative to the component folder, which matches
          // where WriteScreenshot stores them.
          xmlWriter.WriteAttributeString("src", "screenshots/" + screenshot.FileName);
          xmlWriter.WriteAttributeString("title", screenshot.Title);
          xmlWriter.WriteEndElement();
        }
        xmlWriter.WriteEndElement();
      }

      // The samples element is written whenever any sample spec exists, even if none of them is
      // marked WriteIntoManifest, in which case it stays empty.
      if (spec.SampleSpecs.Any()) {
        xmlWriter.WriteStartElement("samples");
        foreach (var sample in spec.SampleSpecs.Where(ss => ss.WriteIntoManifest)) {
          try {
            // An invalid sample id is turned into an ApplicationException that tells the user
            // which characters are allowed.
            ComponentManifest.CheckSampleId(sample.SampleId);
          }
          catch (Xamarin.Components.Packaging.Model.InvalidManifestException) {
            throw new ApplicationException("Sample solution names may contain only letters, digits, dashes, spaces, and full stops.");
          }
          xmlWriter.WriteStartElement("sample");
          xmlWriter.WriteAttributeString("id", sample.SampleId);
          xmlWriter.WriteElementString("name", sample.Name);
          xmlWriter.WriteElementString("summary", sample.Summary);
          xmlWriter.WriteEndElement();
        }
        xmlWriter.WriteEndElement();
      }

      xmlWriter.WriteEndElement();
      // The writer is never disposed, so this flush is what pushes the buffered XML into the
      // MemoryStream before it is copied.
      xmlWriter.Flush();

      this.WriteEntry(zipStream, spec.PackageFileName.RootDirectoryName + "/component/Manifest.xml", ms);
    }

    /// <summary>
    /// Copies the library and its companion files, found by base name in the same folder, to
    /// lib/&lt;framework&gt;/ in the package. Framework and path must be set and the file must
    /// exist, or an ApplicationException is thrown.
    /// </summary>
    private void WriteLibrary(ZipOutputStream zipStream, PackageSpec spec, LibrarySpec library) {
      if (String.IsNullOrEmpty(library.Framework)) {
        throw new ApplicationException("Library framework must be specified.");
      }
      if (String.IsNullOrEmpty(library.FilePath)) {
        throw new ApplicationException("Library path must be specified.");
      }
      if (!File.Exists(library.FilePath)) {
        throw new ApplicationException("Library file does not exist: " + library.FilePath);
      }

      var libDir = Path.GetDirectoryName(library.FilePath);
      // A bare file name has no directory part, so the current directory is searched for its
      // companion files.
      if (string.IsNullOrWhiteSpace(libDir))
        libDir = Environment.CurrentDirectory;
      var libName = Path.GetFileNameWithoutExtension(library.FilePath);
			// For example, "bin/Foo.dll" leads to Foo.dll, Foo.mdb, Foo.pdb, Foo.xml and
			// Foo.config being checked in bin. Only the ones that exist are added, in that
			// extension order.
			foreach (var ext in LibraryExtensionsToInclude)
			{
				var fileName = libName + ext;
				var filePath = Path.GetFullPath(Path.Combine(libDir, fileName));
				if (!File.Exists(filePath))
					continue;
				this.WriteFile(zipStream, spec.PackageFileName.RootDirectoryName + "/lib/" + library.Framework + "/" + fileName, filePath);
			}
    }

    private void WriteScreenshot(ZipOutputStream zipStream, PackageSpec spec, ScreenshotSpec screenshot) {
      this.WriteFile(zipStream, spec.PackageFileName.RootDirectoryName + "/component/screenshots/" + screenshot.FileName, screenshot.FilePath);
    }

    /// <summary>
    /// Packs one sample solution under samples/&lt;solution name&gt;. Only files inside the
    /// directories of projects the solution lists are included. Csproj files are rewritten,
    /// packages.config files are deferred, and a filtered copy of the .sln is written last.
    /// </summary>
    private void WriteSample(ZipOutputStream zipStream, PackageSpec spec, SampleSpec sampleSpec) {
      // Only include solution for now
      var solutionPath = sampleSpec.FilePath;
      if (String.IsNullOrEmpty(solutionPath)) {
        throw new ApplicationException("Sample solution path must be specified.");
      }
      // The extension check ignores case, so ".SLN" is also accepted.
      if (Path.GetExtension(solutionPath).ToLowerInvariant() != ".sln") {
        throw new ApplicationException("Sample paths must point to solution files.");
      }
      if (!File.Exists(solutionPath)) {
        throw new ApplicationException("Sample solution does not exist: " + solutionPath);
      }

      var entryDir = spec.PackageFileName.RootDirectoryName + "/samples/" + Path.GetFileNameWithoutExtension(solutionPath);
      var solutionRootDirectory = Path.GetDirectoryName(Path.GetFullPath(solutionPath));

      // Find project directories included in the solution
      var directoriesToInclude =
        File.ReadAllLines(solutionPath).AsParallel()
        .Where(l => l.StartsWith("Project", StringComparison.Ordinal))
        .Select((line, lineNumber) => {
          // A solution project line such as Project("{guid}") = "App", "App\App.csproj", "{guid}"
          // splits into three parts. Its middle part, with spaces and quotes trimmed, gives
          // App\App.csproj, and the directory kept is <solution dir>/App. A line with any other
          // number of commas is rejected.
          var parts = line.Split(',');
          if (parts.Length != 3)
            throw new ApplicationException("Sample solution has invalid project reference on line " + lineNumber + ".");
          var relPath = Platform.AsNativePath(parts[1].Trim().Trim('\"'));
          var fullPath = Path.Combine(solutionRootDirectory, relPath);
          // The parallel query does not keep line order. That is harmless because the list is only
          // used for prefix checks with Any.
          return Path.GetDirectoryName(fullPath);
        }).ToList();
      
      // Find files to exclude based on sample spec removal rules
      var filesToExclude = sampleSpec.RemoveFiles.Select(file => Path.GetFullPath(Path.Combine(solutionRootDirectory, Platform.AsNativePath(file)))).ToList();

      // Create projects to exclude, they come from csproj files included in csproj projects
      var projectsToExclude = new List<string>();

      // Create a list of entries that should not be included in the zip
      var entriesToExclude = new List<string>();

      // Store packages.config files for copying after everything else is copied
      var packageConfigs = new List<Tuple<string, string>>();
		
      // WriteDirectory walks the whole solution folder and calls this callback for each file. The
      // callback decides whether a file is skipped, rewritten, deferred or copied as is.
      this.WriteDirectory(zipStream, entryDir, solutionRootDirectory, (zs, en, p) => {
        // Directories are matched by string prefix, using the platform comparison chosen in the
        // constructor.
        if (!directoriesToInclude.Any(dir => p.StartsWith(dir, comparison))) {
          // File not part of directories that should be included
          return;
        }

        // Exclude the component package solution and packages, writing must be done in
        // WriteSampleSolution and WriteSampleCsproj respectively
        var fileName = Path.GetFileName(p);
        var packageFileName = spec.PackageFileName.RootDirectoryName + ".xam";
        var sampleSolutionFileName = Path.GetFileName(solutionPath);
        // The sample's own solution and any package file named after the root directory are
        // skipped here. The solution is rewritten by WriteSampleSolution afterwards.
        if (fileName.Equals(sampleSolutionFileName, comparison) || fileName.Equals(packageFileName)) {
          return;
        }

        // Exclude the solutions if they already exist because they will be written via WriteSampleSolution
        if (Path.GetExtension(p) == ".sln") {
          return;
        }

        // A csproj on the exclusion list falls through to the checks below, where it is also
        // skipped, so excluded projects are never rewritten.
        if (Path.GetExtension(p) == ".csproj" && !filesToExclude.Contains(p)) {
          // The project paths returned here are the project references that the rewrite removed.
          // They are later dropped from the solution.
          var newProjectsToExclude = this.WriteSampleCsproj(spec, sampleSpec, zs, en, p, entryDir, entriesToExclude, filesToExclude);
          projectsToExclude.AddRange(newProjectsToExclude);
        }
        else if (Path.GetFileName(p) == "packages.config"){
          // packages.config is deferred because a csproj rewrite may generate its own
          // packages.config for the same entry and record it in entriesToExclude. Deferring makes
          // that check independent of the order in which files are enumerated.
          packageConfigs.Add(new Tuple<string, string>(en, p));
        }
        else if (!filesToExclude.Contains(p)) {
          this.WriteFile(zs, en, p);
        }
      });

      // Write the packages.config files here so that the csprojs already have been copied and processed
      foreach (var pc in packageConfigs) {
        // Skips any packages.config whose entry name was already written by WriteSampleCsproj, so
        // the zip does not get two entries with the same name.
        if (!entriesToExclude.Contains(pc.Item1))
          WriteFile(zipStream, pc.Item1, pc.Item2);
      }

      // Write new solution
      this.WriteSampleSolution(zipStream, entryDir + "/" + Path.GetFileName(solutionPath), solutionPath, projectsToExclude);
    }

    /// <summary>
    /// Copies the solution line by line, and drops each Project … EndProject block whose csproj
    /// resolves to a path in projectsToExclude. The EndProject line of a dropped block is dropped
    /// too.
    /// </summary>
    private void WriteSampleSolution(ZipOutputStream zipStream, string entryName, string filePath, IEnumerable<string> projectsToExclude) {
      var ms = new MemoryStream();
      var writer = new StreamWriter(ms, Encoding.UTF8);
      var solutionDir = Path.GetDirectoryName(filePath);
      using (var reader = new StreamReader(filePath)) {
        var skipEndOfProject = false;
        for (var line = reader.ReadLine(); line != null; line = reader.ReadLine()) {
          // While inside a dropped block, every line is discarded until a line whose trimmed text
          // is exactly EndProject.
          if (skipEndOfProject) {
            if (line.Trim().Equals("EndProject", StringComparison.Ordinal)) {
              skipEndOfProject = false;
            }
          } else {
            var match = SolutionProjectRegex.Match(line);
            if (match.Success) {
              var localProjectPath = match.Groups[1].Value;
              // The captured relative path is resolved against the solution's own directory, so it
              // can be compared with the absolute paths collected from the csproj rewrites.
              var absoluteProjectPath = Path.GetFullPath(Path.Combine(solutionDir, Platform.AsNativePath(localProjectPath)));
              if (projectsToExclude.Contains(absoluteProjectPath)) {
                skipEndOfProject = true;
              } else {
                writer.WriteLine(line);
              }
            } else {
              writer.WriteLine(line);
            }
          }
        }
      }
      // The StreamWriter is not disposed, so it is flushed here to move its buffered text into the
      // MemoryStream before WriteEntry rewinds and copies it.
      writer.Flush();
      WriteEntry(zipStream, entryName, ms);
    }

    /// <summary>
    /// Loads a sample csproj and replaces references to the packaged libraries with references to
    /// the copies inside the package. It then removes excluded items and writes the result under
    /// the same entry name. The return value is the list of absolute csproj paths that the solution
    /// should drop.
    /// </summary>
    private IEnumerable<string> WriteSampleCsproj(PackageSpec spec, SampleSpec sampleSpec, ZipOutputStream zipStream, string entryName, string filePath, string solutionEntry, List<string> entriesToExclude, List<string> filesToExclude) {
      var xmlSettings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
      var csprojDir = Path.GetDirectoryName(Path.GetFullPath(filePath));
      var removedProjectDirs = new List<string>();
      var xmlDoc = new XmlDocument();
      xmlDoc.Load(filePath);

      var validLibraryPrefixes = new string[0];
      // The project type GUIDs decide which library frameworks this project may reference. With no
      // ProjectTypeGuids element the list stays empty, and no reference is ever substituted.
      var projectTypeGuids = xmlDoc.DocumentElement.GetElementsByTagName("ProjectTypeGuids").OfType<XmlElement>().FirstOrDefault();
      if (projectTypeGuids != null) {
        // Upper-casing matches the casing of the map keys. For example,
        // "{feacfbd2-…};{fae04ec0-…}" loses the C# GUID and yields "ios-unified" and "mobile".
        var typeGuids = projectTypeGuids.InnerText.ToUpperInvariant();
        var guids = typeGuids.Split(';').Except(ExcludedTypeGuids);
        validLibraryPrefixes = (
          from tg in guids
          where GuidToLibraryShortnameMap.ContainsKey(tg)
          from shortName in GuidToLibraryShortnameMap[tg]
          select shortName
        ).ToArray();
      }

      // find an ItemGroup with any References, since that's where we'll dump references to binaries
      XmlElement referenceItemGroup = null;
      foreach (var itemGroup in xmlDoc.DocumentElement.GetElementsByTagName("ItemGroup").OfType<XmlElement>()) {
        if (itemGroup.GetElementsByTagName("Reference").OfType<XmlElement>().Any()) {
          referenceItemGroup = itemGroup;
          break;
        }
      }

      // if no ItemGroup has any Reference elements, make a new one
      if (referenceItemGroup == null) {
        // The element is created in the document element's namespace, so it is serialized without
        // an empty xmlns attribute on the new ItemGroup.
        referenceItemGroup = xmlDoc.CreateElement("ItemGroup", xmlDoc.DocumentElement.NamespaceURI);
        xmlDoc.DocumentElement.AppendChild(referenceItemGroup);
      }

      // Each library is paired with the relative path from this csproj's entry back up to the
      // package root.
      var libAsms = GetAllLibAssemblies(spec, entryName).ToList();
      // The reference group is scanned first on its own. The loop below skips it, so the binary
      // references just appended here are not examined a second time.
      RewriteBinaryReferences(referenceItemGroup, csprojDir, libAsms, referenceItemGroup, xmlDoc, validLibraryPrefixes);

      foreach (var itemGroup in xmlDoc.DocumentElement.GetElementsByTagName("ItemGroup").OfType<XmlElement>()) {
        // handle ProjectReference entries
        var projReferences = itemGroup.GetElementsByTagName("ProjectReference").OfType<XmlElement>().ToList();
        foreach (var projReference in projReferences) {
          // Each ProjectReference is expected to have an Include attribute and a Name child; the
          // code reads both without checking.
          var include = projReference.Attributes["Include"].Value;
          var fullPath = Path.GetFullPath(Path.Combine(csprojDir, Platform.AsNativePath(include)));

          // if the project name was explicitly excluded, remove the <ProjectReference> entirely
          if (sampleSpec.RemoveProjects.Contains(projReference.GetElementsByTagName("Name")[0].InnerText.Trim())) {
            removedProjectDirs.Add(fullPath);
            removedProjectDirs.AddRange(GetCsprojIncludedProjects(fullPath));
            itemGroup.RemoveChild(projReference);
            continue;
          }

          // check if the output path of this project reference matches any of our <Reference> entries
          var outPaths = GetCsprojOutputPaths(fullPath).ToList();
          LibAssemblyRef libAsm = null;
          foreach (var o in outPaths) {
            // Matching needs the same file name, identical file contents and a library framework
            // that the project type allows.
            libAsm = libAsms.FirstOrDefault(x => AssembliesMatch(o, x.Path) && validLibraryPrefixes.Contains(x.Spec.Framework));
            if (libAsm != null) {
              break;
            }
          }
          if (libAsm != null) {
            // if it matches, exclude the project, transform the reference to a binary ref with a known name
            removedProjectDirs.Add(fullPath);
            removedProjectDirs.AddRange(GetCsprojIncludedProjects(fullPath));
            itemGroup.RemoveChild(projReference);
            // The ProjectReference is replaced by a binary reference to the packaged library, and
            // the referenced project is dropped from the solution.
            referenceItemGroup.AppendChild(libAsm.CreateReferenceElement(xmlDoc));
          }

        }
        if (itemGroup == referenceItemGroup) {
          // already scanned above
          continue;
        }

        // handle Reference (binary assembly) entries
        RewriteBinaryReferences(itemGroup, csprojDir, libAsms, referenceItemGroup, xmlDoc, validLibraryPrefixes);
      }

      // remove any included project files that you asked to be ditched
      if (filesToExclude.Count > 0) {
        // Every item other than Reference and ProjectReference is checked, and each is expected to
        // carry an Include attribute. Items that resolve to a file on the exclusion list are
        // removed from the project.
        foreach (var itemGroup in xmlDoc.DocumentElement.GetElementsByTagName("ItemGroup").OfType<XmlElement>()) {
          foreach (var i in itemGroup.ChildNodes.OfType<XmlElement> ().ToList()) {
            if (i.Name != "Reference" && i.Name != "ProjectReference") {
              var include = i.Attributes["Include"].Value;
              var fullPath = Path.GetFullPath(Path.Combine(csprojDir, Platform.AsNativePath(include)));
              if (filesToExclude.Contains(fullPath)) {
                itemGroup.RemoveChild(i);
              }
            }
          }
        }
      }

      // Generate new packages.config file if necessary
      var packagesConfigDoc = this.InstallNuGets(spec, sampleSpec, xmlDoc, filePath, solutionEntry, entryName);

      // Write packages.config
      if (packagesConfigDoc != null) {
        using (var ms = new MemoryStream()) {
          var xmlWriter = XmlWriter.Create(ms, xmlSettings);
          packagesConfigDoc.WriteTo(xmlWriter);
          xmlWriter.Flush();

          // Path.GetDirectoryName may give native separators, so the entry name is converted back
          // to forward slashes. It is then recorded in entriesToExclude so WriteSample skips the
          // original packages.config at that entry.
          var packagesConfigEntryName = Platform.AsUnixPath(Path.GetDirectoryName(entryName) + "/packages.config");
          entriesToExclude.Add(packagesConfigEntryName);

          this.WriteEntry(zipStream, packagesConfigEntryName, ms);
        }
      }

      using (var ms = new MemoryStream()) {
        var xmlWriter = XmlWriter.Create(ms, xmlSettings);
        xmlDoc.WriteTo(xmlWriter);
        xmlWriter.Flush();
        // The rewritten project replaces the original at the same entry name, so the original
        // csproj is never copied.
        this.WriteEntry(zipStream, entryName, ms);
      }

      return removedProjectDirs;
    }

    XmlDocument InstallNuGets(PackageSpec spec, SampleSpec sampleSpec, XmlDocument xmlDoc, string filePath, string solutionEntry, string projectEntryName) {
      return null;
    }

    /// <summary>
    /// Moves every Reference in itemGroup that has a HintPath matching a packaged library into
    /// refsGroup, as a reference to the packaged copy. The HintPath is resolved against projDir,
    /// and only the first HintPath of each reference is used.
    /// </summary>
    void RewriteBinaryReferences(XmlElement itemGroup, string projDir, List<LibAssemblyRef> libAsms, XmlElement refsGroup, XmlDocument xdoc, string[] validLibraryPrefixes) {
      var binaryReferences = itemGroup.GetElementsByTagName("Reference").OfType<XmlElement>().Where(r => r.GetElementsByTagName("HintPath").Count > 0).ToList();
      foreach (var binaryReference in binaryReferences) {
        var path = binaryReference.GetElementsByTagName("HintPath").OfType<XmlElement>(). First ().InnerText.Trim();
        var binaryPath = Path.GetFullPath(Path.Combine(projDir, Platform.AsNativePath(path)));
        // The same match rule as for project references applies: same file name, same contents,
        // and a framework allowed for the project type.
        var libAsm = libAsms.FirstOrDefault(x => AssembliesMatch(x.Path, binaryPath) && validLibraryPrefixes.Contains(x.Spec.Framework));
        if (libAsm != null) {
          // we have a library that matches this reference
          itemGroup.RemoveChild(binaryReference);
          refsGroup.AppendChild(libAsm.CreateReferenceElement(xdoc));
        }
      }
    }

    /// <summary>
    /// Two assemblies match when their file names are equal under the platform comparison and their
    /// contents hash the same. A missing file on either side makes the result false.
    /// </summary>
    bool AssembliesMatch(string asmPath1, string asmPath2) {
      var fileNameEquals = Path.GetFileName(asmPath1).Equals(Path.GetFileName(asmPath2), comparison);
      // File names are checked first, so the file reads and hashing run only for likely
      // candidates.
      if (!fileNameEquals || !File.Exists(asmPath1) || !File.Exists(asmPath2))
        return false;

      byte[] asmHash1;
      using (var md5 = MD5.Create())
      using (var fs1 = File.OpenRead(asmPath1))
        asmHash1 = md5.ComputeHash(fs1);
      byte[] asmHash2;
      using (var md5 = MD5.Create())
      using (var fs2 = File.OpenRead(asmPath2))
        asmHash2 = md5.ComputeHash(fs2);
      // For example, bin/Debug/Foo.dll and lib/Foo.dll built from the same output match, while two
      // different builds of Foo.dll do not.
      return asmHash1.SequenceEqual(asmHash2);
    }

    /// <summary>
    /// Yields one reference per library spec, with the full path of the library and the relative
    /// path from the csproj's entry directory up to the package root.
    /// </summary>
    IEnumerable<LibAssemblyRef> GetAllLibAssemblies(PackageSpec spec, string entryName) {
      entryName = Platform.AsNativePath(entryName);
      // This counts the separators after the first path segment. For
      // "Root/samples/App/App/App.csproj" the remainder "samples/App/App/App.csproj" splits into 4
      // parts, giving 3. So relDir is "../../..", which goes from Root/samples/App/App back up to
      // Root.
      var numSlashes = entryName.Substring(entryName.IndexOf(Path.DirectorySeparatorChar) + 1).Split(Path.DirectorySeparatorChar).Length - 1;
      var relDir = Path.Combine(Enumerable.Repeat("..", numSlashes).ToArray());
      foreach (var library in spec.LibrarySpecs) {
        yield return new LibAssemblyRef {
          Path = Path.GetFullPath(library.FilePath),
          Spec = library,
          RelativePath = relDir
        };
      }
    }

    /// <summary>
    /// Maps an upper-case project type GUID to the library framework names that such a project may
    /// reference. Type GUIDs that are not listed add no frameworks.
    /// </summary>
    private static readonly Dictionary<string, string[]> GuidToLibraryShortnameMap = new Dictionary<string, string[]>() {
      // Android
      { "{EFBA0AD7-5A72-4C68-AF49-83D382785DCF}", new string[] { "android", "mobile", } },
      // iOS
      { "{6BC8ED88-2882-458C-8E55-DFD12B67127B}", new string[] { "ios", "mobile", } },
      { "{FEACFBD2-3405-455C-9665-78FE426C6842}", new string[] { "ios-unified", "mobile", } },
      // Mac
      { "{A3F8F2AB-B479-4A4A-A458-A89E7DC349F1}", new string[] { "mac-unified", } },
      // WinPhone
      { "{C089C8C0-30E0-4E22-80C0-CE093F111A43}", new string[] { "wp7", "wp8", "mobile", } },
      // WinRT
      { "{BC8A1FFA-BEE3-4634-8014-F334798102B3}", new string[] { "winrt", "mobile", } },
      // WinPhone for WinRT
      { "{786C830F-07A1-408B-BD7F-6EE04809D6DB}", new string[] { "winrt", "mobile", "wp7", "wp8", "android", "ios", } },
    };

    /// <summary>
    /// Removed from a project's type GUIDs before the map lookup.
    /// </summary>
    private static readonly string[] ExcludedTypeGuids = new string[] {
      "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" // C# projects
    };

    /// <summary>
    /// Returns the absolute paths of the projects directly referenced by the given csproj. Nested
    /// references are not followed.
    /// </summary>
    static IEnumerable<string> GetCsprojIncludedProjects(string csprojPath) {
      var csprojDir = Path.GetDirectoryName(Path.GetFullPath(csprojPath));
      var retval = new List<string>();
      var xmlDoc = new XmlDocument();
      xmlDoc.Load(csprojPath);
      foreach (var itemGroup in xmlDoc.DocumentElement.GetElementsByTagName("ItemGroup").OfType<XmlElement>()) {
        var projReferences = itemGroup.GetElementsByTagName("ProjectReference").OfType<XmlElement>().ToList();
        foreach (var projReference in projReferences) {
          var include = projReference.Attributes["Include"].Value;
          var fullPath = Path.GetFullPath(Path.Combine(csprojDir, Platform.AsNativePath(include)));
          retval.Add(fullPath);
        }
      }

      return retval;
    }

    /// <summary>
    /// Returns one candidate assembly path per distinct OutputPath in the csproj. Each is built
    /// from the project directory, the OutputPath and the AssemblyName plus ".dll".
    /// </summary>
    static IEnumerable<string> GetCsprojOutputPaths(string csprojPath) {
      var xmlDoc = new XmlDocument();
      xmlDoc.Load(csprojPath);

      var dir = Path.GetDirectoryName(csprojPath);
      var assemblyName = "";
      var outpaths = new Dictionary<string, string>();

      foreach (var propGroup in xmlDoc.DocumentElement.GetElementsByTagName("PropertyGroup").OfType<XmlElement>()) {
        var assemblyNameElement = propGroup.GetElementsByTagName("AssemblyName").OfType<XmlElement>().FirstOrDefault();
        if (assemblyNameElement != null) {
          // When several property groups set AssemblyName, the last one in the document wins.
          assemblyName = assemblyNameElement.InnerText.Trim();
        }

        var outPath = propGroup.GetElementsByTagName("OutputPath").OfType<XmlElement>().FirstOrDefault();
        if (outPath != null) {
          var outPathValue = outPath.InnerText.Trim();
          outpaths[outPathValue] = outPathValue; // dedupe relative / forward slashes
        }
      }

      if (String.IsNullOrEmpty(assemblyName)) {
        throw new ApplicationException("Could not locate AssemblyName of " + csprojPath);
      }
      if (outpaths.Count == 0) {
        throw new ApplicationException("Could not locate OutputPath of " + csprojPath);
      }

      // For example, a project Foo with OutputPath "bin\Debug\" and "bin\Release\" gives
      // <dir>/bin/Debug/Foo.dll and <dir>/bin/Release/Foo.dll.
      return outpaths.Values.Select(rel => Path.Combine(dir, Platform.AsNativePath(rel), assemblyName + ".dll")).ToList();
    }

    /// <summary>
    /// Copies the whole folder of the source solution, minus ignored names, under src in the
    /// package. Unlike samples, no project filtering or rewriting is done. When no SourcePath is
    /// given, nothing is written.
    /// </summary>
    private void WriteSource(ZipOutputStream zipStream, PackageSpec spec) {
      var srcSolutionPath = spec.SourcePath;
      if (String.IsNullOrEmpty(srcSolutionPath)) {
        return;
      }
      if (Path.GetExtension(srcSolutionPath).ToLowerInvariant() != ".sln") {
        throw new ApplicationException("Source paths must point to solution files.");
      }
      if (!File.Exists(srcSolutionPath)) {
        throw new ApplicationException("Source solution does not exist: " + srcSolutionPath);
      }

      // Write source files
      var srcDir = spec.PackageFileName.RootDirectoryName + "/src";
      var srcSolutionRootDirectory = Path.GetDirectoryName(srcSolutionPath);
      this.WriteDirectory(zipStream, srcDir, srcSolutionRootDirectory);

    }

		/// <summary>
		/// Picks the platform's fixed mdoc location when that file exists. Otherwise it returns the
		/// bare command name "mdoc".
		/// </summary>
		string GetPathToMdocTool ()
		{
			// Try to find mdoc, may break if Xamarin changes the install directory
			var mdocPath = "mdoc";
			if (Platform.IsWindows) {
				// Need x86 folder on 64-bit system
				var pfx86 = Environment.GetFolderPath (Environment.SpecialFolder.ProgramFilesX86);
				mdocPath = Path.Combine (pfx86, "Mono", "bin", "mdoc.bat");
			} else if (Platform.IsMac) {
        mdocPath = Path.Combine ("/", "Library", "Frameworks", "Mono.framework", "Versions", "Current", "bin", "mdoc");
      }

			// Default to hope mdoc is in PATH if not found above
			if (!File.Exists (mdocPath)) {
				mdocPath = "mdoc";
			}

			return mdocPath;
		}

    /// <summary>
    /// Runs mdoc assemble on docPath, with the output prefix set to docPath/&lt;component id&gt;.
    /// </summary>
    void AssembleDocs (string docPath, PackageSpec spec)
    {
			var pathToMdoc = GetPathToMdocTool ();
			Utility.Exe (pathToMdoc, "assemble", "--debug", "-o", Path.Combine(docPath, spec.PackageFileName.Id), docPath);
		}

    /// <summary>
    /// Packs prebuilt Monodoc output: the .tree, .source and .zip files are stored under docs/ with
    /// the component id as their name. An msxdoc export is stored next to each library. If there is
    /// no .tree file, one is assembled first.
    /// </summary>
    private void WriteMonodocs(ZipOutputStream zipStream, PackageSpec spec) {
      //Skip docs for debugging build
      if (spec.SkipDocs) return;

      var docPath = spec.MonodocsPath;
      // If no tree file is present, try to assemble it on the fly
      var originalTreeFilePath = Directory.EnumerateFiles (docPath, "*.tree").FirstOrDefault ();
			if (originalTreeFilePath == null) {
				Console.WriteLine ("No .tree file detected, will attempt to assemble docs from Monodoc-format XML docs.");
        AssembleDocs (docPath, spec);
				originalTreeFilePath = Directory.EnumerateFiles (docPath, "*.tree").FirstOrDefault ();
        // Still null? Throw
        if (originalTreeFilePath == null) { 
          var message = string.Format ("Failed to assemble docs--are you sure there are docs in {0}?", docPath);
          throw new ApplicationException (message);
        }
			}

			var treeFilePath = Path.GetFullPath (originalTreeFilePath);
			// The .source and .zip files are expected beside the .tree file under the same base
			// name. A missing .source is generated in the docs folder itself, while a missing .zip
			// makes WriteFile throw.
			var sourceFilePath = Path.ChangeExtension (treeFilePath, ".source");
      if (!File.Exists (sourceFilePath))
        this.WriteSourceFile (sourceFilePath, spec);
			var zipFilePath = Path.ChangeExtension (treeFilePath, ".zip");

			this.WriteFile (zipStream, spec.PackageFileName.RootDirectoryName + "/docs/" + spec.PackageFileName.Id + ".source", sourceFilePath);
			this.WriteFile (zipStream, spec.PackageFileName.RootDirectoryName + "/docs/" + spec.PackageFileName.Id + ".tree", treeFilePath);
			this.WriteFile (zipStream, spec.PackageFileName.RootDirectoryName + "/docs/" + spec.PackageFileName.Id + ".zip", zipFilePath);

			// Use index root or docs directory, mdoc has issues if we use one directory up when it is needed
			var subdirectories = Directory.GetDirectories (docPath);
			// Immediate subdirectories are searched before docPath itself, and the first one that
			// holds index.xml is used.
			var indexRootDir = subdirectories.Concat (new[] { docPath }).FirstOrDefault (d => File.Exists (Path.Combine (d, "index.xml")));
			if (indexRootDir == null) {
				throw new ApplicationException ("Could not find index.xml");
			}

			var mdocAssemblyTmpFile = Path.GetTempFileName ();
			try {
				// Call mdoc here, hopefully this doesn't change the users PATH so they can't find mdoc when developing
				// We could prepend the PATH with the mdocPath, but I don't think that would be wise for a build tool.
				var pathToMdoc = GetPathToMdocTool();
				Utility.Exe (pathToMdoc, "export-msxdoc", "--debug", indexRootDir, "-o", mdocAssemblyTmpFile);


				// The same exported XML file is copied for every library, named after each
				// library's base name.
				foreach (var library in spec.LibrarySpecs) {
					this.WriteFile (zipStream,
						spec.PackageFileName.RootDirectoryName + "/lib/" + library.Framework + "/" + Path.GetFileNameWithoutExtension (library.FilePath) + ".xml",
						mdocAssemblyTmpFile);
				}
			} finally {
				// The temporary export file is deleted even when mdoc or a zip write fails.
				File.Delete (mdocAssemblyTmpFile);
			}
		}

		/// <summary>
		/// Writes a Monodoc .source file. It hangs a "components" node under "libraries", then a
		/// node for this component under it, and points an ecma source at files named after the
		/// component id.
		/// </summary>
		private void WriteSourceFile (string path, PackageSpec spec)
		{
			var xmlSettings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
			using (var fs = File.OpenWrite (path))
			using (var xmlWriter = XmlWriter.Create (fs, xmlSettings)) {
				xmlWriter.WriteStartElement ("monodoc");

				// Create library node
				xmlWriter.WriteStartElement ("node");
				xmlWriter.WriteAttributeString ("label", "Xamarin Components");
				xmlWriter.WriteAttributeString ("name", "components");
				xmlWriter.WriteAttributeString ("parent", "libraries");
				xmlWriter.WriteEndElement ();

				// Create the component node
				xmlWriter.WriteStartElement ("node");
				xmlWriter.WriteAttributeString ("label", spec.Name);
				xmlWriter.WriteAttributeString ("name", spec.PackageFileName.Id);
				xmlWriter.WriteAttributeString ("parent", "components");
				xmlWriter.WriteEndElement ();

				xmlWriter.WriteStartElement ("source");
				xmlWriter.WriteAttributeString ("provider", "ecma");
				xmlWriter.WriteAttributeString ("basefile", spec.PackageFileName.Id);
				xmlWriter.WriteAttributeString ("path", spec.PackageFileName.Id);
				xmlWriter.WriteEndElement ();

				xmlWriter.WriteEndElement ();
			}
		}

    /// <summary>
    /// Generates Monodoc docs from the XML doc file of a library and packs them under docs/. Only
    /// the first library whose assembly and same-named .xml both exist is used. With none, no docs
    /// are written.
    /// </summary>
    private void WriteMonodocsUsingXmldocs(ZipOutputStream zipStream, PackageSpec spec) {
      //Skip docs for debugging build
      if (spec.SkipDocs) return;

      // generate monodocs from XML docs
      var libSlashdocRef =
        from l in spec.LibrarySpecs
          let assemblyPath = Path.GetFullPath(l.FilePath)
          let slashdocPath = Path.ChangeExtension(assemblyPath, ".xml")
          where File.Exists(assemblyPath) && File.Exists(slashdocPath)
          select new { assemblyPath, slashdocPath, l.Framework };
      var libSlashdocRefTuple = libSlashdocRef.FirstOrDefault();
      if (libSlashdocRefTuple == null)
        return;

      // A random suffix keeps separate runs from sharing the temp directory. The directory is
      // removed in the finally block.
      var tempDir = Path.Combine (Path.GetTempPath (), spec.PackageFileName.RootDirectoryName + "-" + new Random ().Next ());
			try {
				Directory.CreateDirectory (tempDir);

				// "." is the default for platforms that are neither Mac nor Windows. An empty
				// string means no -L argument for that library set.
				var monoAndroid = ".";
				var xamarinIOS = ".";
				var monoTouch = ".";

				if (Platform.IsMac) {
					// On Mac the highest-sorting platform directory by name is taken as the
					// Android reference folder.
					monoAndroid = Directory.Exists ("/Developer/MonoAndroid/usr/lib/mandroid/platforms/")
										? Directory.GetDirectories ("/Developer/MonoAndroid/usr/lib/mandroid/platforms/").OrderByDescending (d => d).First ()
										: string.Empty;

					monoTouch = Directory.Exists ("/Developer/MonoTouch/usr/lib/mono/2.1/") 
												? "/Developer/MonoTouch/usr/lib/mono/2.1/" 
												: string.Empty;

					xamarinIOS = Directory.Exists ("/Developer/MonoTouch/usr/lib/mono/Xamarin.iOS/") 
												? "/Developer/MonoTouch/usr/lib/mono/Xamarin.iOS/" 
												: string.Empty;

				} else if (Platform.IsWindows) {

					// Need x86 folder on 64-bit system
					var pfx86 = Environment.GetFolderPath (Environment.SpecialFolder.ProgramFilesX86);
					var monoAndroidPath = Path.Combine (pfx86, "Reference Assemblies", "Microsoft", "Framework", "MonoAndroid");
					var monoTouchPath = Path.Combine (pfx86, "Reference Assemblies", "Microsoft", "Framework", "MonoTouch");
					var xamariniOSPath = Path.Combine (pfx86, "Reference Assemblies", "Microsoft", "Framework", "Xamarin.iOS");

					// Disgusting, but since we can't use Mono.Cecil we must do it the ugly way
					var dirSep = Path.DirectorySeparatorChar.ToString (CultureInfo.InvariantCulture);
					// The version is parsed from the text that starts two characters after the
					// last separator, skipping the separator and the character after it. The
					// folder with the highest version is chosen.
					monoAndroid = Directory.GetDirectories (monoAndroidPath).OrderByDescending (d => Version.Parse (d.Substring (d.LastIndexOf (dirSep, StringComparison.Ordinal) + 2))).First ();
					monoTouch = Directory.GetDirectories (monoTouchPath).OrderByDescending (d => Version.Parse (d.Substring (d.LastIndexOf (dirSep, StringComparison.Ordinal) + 2))).First ();
					xamarinIOS = Directory.GetDirectories (xamariniOSPath).OrderByDescending (d => Version.Parse (d.Substring (d.LastIndexOf (dirSep, StringComparison.Ordinal) + 2))).First ();
				}

				var monodocsDir = Path.Combine (tempDir, "en");

				// Call mdoc here, hopefully this doesn't change the users PATH so they can't find mdoc when developing
				// We could prepend the PATH with the mdocPath, but I don't think that would be wise for a build tool.
				var pathToMdoc = GetPathToMdocTool ();

				// mdoc update reads the assembly, imports its XML doc comments and writes ecma XML
				// into tempDir/en. The -L arguments let it resolve platform assemblies.
				Utility.Exe (pathToMdoc, "update", "--debug",
					monoAndroid.Length > 0 ? "-L" + monoAndroid : string.Empty,
					monoTouch.Length > 0 ? "-L" + monoTouch : string.Empty,
					xamarinIOS.Length > 0 ? "-L" + xamarinIOS : string.Empty,
					"--import=" + Path.GetFullPath (libSlashdocRefTuple.slashdocPath),
					"-o", monodocsDir, Path.GetFullPath (libSlashdocRefTuple.assemblyPath));


				// Assembling with prefix tempDir/<id> produces the .tree and .zip files beside the
				// .source file written next.
				Utility.Exe (pathToMdoc, "assemble", "--debug", "-f=ecma", "-o", Path.Combine (tempDir, spec.PackageFileName.Id), monodocsDir);

				var monodocsSource = Path.Combine (tempDir, spec.PackageFileName.Id + ".source");
        WriteSourceFile(monodocsSource, spec);

				WriteFile (zipStream, spec.PackageFileName.RootDirectoryName + "/docs/" + spec.PackageFileName.Id + ".source", monodocsSource);
				WriteFile (zipStream, spec.PackageFileName.RootDirectoryName + "/docs/" + spec.PackageFileName.Id + ".tree", Path.ChangeExtension (monodocsSource, ".tree"));
				WriteFile (zipStream, spec.PackageFileName.RootDirectoryName + "/docs/" + spec.PackageFileName.Id + ".zip", Path.ChangeExtension (monodocsSource, ".zip"));
			} finally {
				if (Directory.Exists (tempDir)) {
					Directory.Delete (tempDir, recursive: true);
				}
			}
		}

    /// <summary>
    /// The signature of the per-file callback WriteDirectory calls. It receives the zip, the entry
    /// name to use and the file's real path.
    /// </summary>
    private delegate void WriteFileFunc(ZipOutputStream zipStream, string entryName, string filePath);

    /// <summary>
    /// The extensions checked, in this order, for a library's companion files in WriteLibrary.
    /// </summary>
    private static readonly string[] LibraryExtensionsToInclude = new [] {
      ".dll",
                    /*Possible debug file*/ ".mdb",
                    ".pdb",
      /*XML documentation*/ ".xml",
                    /*.config/.config.sample*/ ".config"
    };

    /// <summary>
    /// Walks realDir recursively and passes each file to writeFile with an entry name under
    /// entryDir. Entry names always use "/". Names matching an ignore pattern are skipped, and an
    /// ignored directory skips its whole subtree.
    /// </summary>
    private void WriteDirectory(ZipOutputStream zipStream, string entryDir, string realDir, WriteFileFunc writeFile = null) {
      if (writeFile is null) {
        writeFile = this.WriteFile;
      }

      var entries = Directory.GetFileSystemEntries(realDir);
      foreach (string path in entries) {
        var name = Path.GetFileName(path);
        if (IgnorePatterns.Any(x => x.IsMatch(name)))
          continue;
        if (Directory.Exists(path)) {
          this.WriteDirectory(zipStream, entryDir + "/" + name, path, writeFile);
        }
        else {
          writeFile(zipStream, entryDir + "/" + name, path);
        }
      }
    }

    /// <summary>
    /// Adds one file from disk as a zip entry. An empty path throws with the entry's file name,
    /// e.g. "License.md must be specified.", and a missing file throws naming both the file and the
    /// entry.
    /// </summary>
    private void WriteFile(ZipOutputStream zipStream, String entryName, String filePath) {
      if (String.IsNullOrEmpty(filePath)) {
        throw new ApplicationException(Path.GetFileName(entryName) + " must be specified.");
      }
      if (!File.Exists(filePath)) {
        throw new ApplicationException("File does not exist '" + filePath + "' when adding '" + entryName + "'.");
      }

      using (var fs = File.OpenRead(filePath)) {
        this.WriteEntry(zipStream, entryName, fs);
      }
    }

	private void WriteEntry (ZipOutputStream zipStream, string entryName, Stream entryStream)
	{
		// Callers pass MemoryStreams positioned at their end after writing. Flushing and rewinding
		// makes the full content get copied, and makes Length the true entry size.
		entryStream.Flush ();
		entryStream.Position = 0;

		var entry = new ZipEntry (entryName) {
			DateTime = DateTime.UtcNow,
			Size = entryStream.Length
		};

		// The entry is closed after each copy, so the next PutNextEntry starts a fresh entry.
		zipStream.PutNextEntry (entry);
		entryStream.CopyTo (zipStream);
		zipStream.CloseEntry ();
	}

    /// <summary>
    /// Patterns are matched against a single file or folder name, ignoring case. Unanchored ones
    /// match anywhere in the name, so "TestResults" also skips "MyTestResults.txt". "^\." skips
    /// every name that begins with a dot.
    /// </summary>
    static readonly Regex[] IgnorePatterns = new Regex[] {
      new Regex("Thumbs\\.db", RegexOptions.IgnoreCase | RegexOptions.Compiled),
      new Regex("^bin$", RegexOptions.IgnoreCase | RegexOptions.Compiled),
      new Regex("^obj$", RegexOptions.IgnoreCase | RegexOptions.Compiled),
      new Regex("^Debug$", RegexOptions.IgnoreCase | RegexOptions.Compiled),
      new Regex("^Release$", RegexOptions.IgnoreCase | RegexOptions.Compiled),
      new Regex("test\\-results", RegexOptions.IgnoreCase | RegexOptions.Compiled),
      new Regex("TestResults", RegexOptions.IgnoreCase | RegexOptions.Compiled),
      new Regex("\\.userprefs$", RegexOptions.IgnoreCase | RegexOptions.Compiled),
      new Regex("\\.suo$", RegexOptions.IgnoreCase | RegexOptions.Compiled),
      new Regex("\\.user$", RegexOptions.IgnoreCase | RegexOptions.Compiled),
      new Regex("\\.build$", RegexOptions.IgnoreCase | RegexOptions.Compiled),
      new Regex("^\\.", RegexOptions.IgnoreCase | RegexOptions.Compiled),
      new Regex("\\.DS_Store", RegexOptions.IgnoreCase | RegexOptions.Compiled),
      new Regex("\\.DotSettings", RegexOptions.IgnoreCase | RegexOptions.Compiled),
      new Regex("\\.pidb", RegexOptions.IgnoreCase | RegexOptions.Compiled),
      new Regex("^packages$", RegexOptions.IgnoreCase | RegexOptions.Compiled)
    };
    
    /// <summary>
    /// Captures the first quoted path ending in .csproj after a comma. In Project("{g}") = "App",
    /// "App\App.csproj", "{g}" it captures App\App.csproj. Lines without such a path, such as
    /// solution folders, are copied unchanged.
    /// </summary>
    static readonly Regex SolutionProjectRegex = new Regex(",\\s*\"(.*?\\.csproj)\"");

  }
}
