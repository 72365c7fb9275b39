// Stand-in for the IDE host's project model (MonoDevelop.Projects, .Projects.MSBuild,
// .Projects.SharedAssetsProjects): it reads a .sln and its projects, runs the add-ins' extensions
// while it reads, and writes changed items back into the file they came from. Only the members the
// add-ins call. The IDE itself is not available here; see README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MonoDevelop.Core;
using MonoDevelop.Projects.MSBuild;
using MonoDevelop.Projects.SharedAssetsProjects;

namespace MonoDevelop.Projects
{
	public static class Services
	{
		public static ProjectService ProjectService { get; } = new ProjectService ();
	}

	public class ProjectService
	{
		// The chain of project service extensions; its last link reads the file itself.
		ProjectServiceExtension chain;

		public ProjectService ()
		{
			chain = new ProjectServiceExtension { Service = this };
		}

		/// <summary>
		/// The project types this host can create, such as MonoDroid.
		/// </summary>
		public List<string> ProjectTypes { get; } = new List<string> ();

		public bool CanCreateProject (string type)
		{
			return ProjectTypes.Contains (type);
		}

		/// <summary>
		/// Solution extensions the add-ins register; each solution read gets new instances.
		/// </summary>
		public List<Type> SolutionExtensionTypes { get; } = new List<Type> ();

		public void AddExtension (ProjectServiceExtension extension)
		{
			extension.Service = this;
			extension.Next = chain;
			chain = extension;
		}

		/// <summary>
		/// Reads a single project file.
		/// </summary>
		public Project ReadSolutionItem (ProgressMonitor monitor, string fileName)
		{
			return Project.Read (fileName);
		}

		/// <summary>
		/// Reads a solution through the chain of project service extensions.
		/// </summary>
		public WorkspaceItem ReadWorkspaceItem (ProgressMonitor monitor, string fileName)
		{
			return chain.LoadWorkspaceItem (monitor, fileName);
		}
	}

	public class ProjectServiceExtension
	{
		internal ProjectServiceExtension Next;
		internal ProjectService Service;

		public virtual WorkspaceItem LoadWorkspaceItem (IProgressMonitor monitor, string fileName)
		{
			return Next != null ? Next.LoadWorkspaceItem (monitor, fileName) : Solution.Read (monitor as ProgressMonitor ?? new ProgressMonitor (), fileName, Service.SolutionExtensionTypes);
		}
	}

	public class SolutionExtension
	{
		public Solution Solution { get; internal set; }

		internal void RunReadSolution (ProgressMonitor monitor, SlnFile file)
		{
			OnReadSolution (monitor, file);
		}

		protected virtual void OnReadSolution (ProgressMonitor monitor, SlnFile sfile)
		{
		}
	}

	public interface IWorkspaceFileObject
	{
	}

	public class WorkspaceItem : IWorkspaceFileObject
	{
		public FilePath FileName { get; protected set; }
	}

	public class Solution : WorkspaceItem
	{
		readonly List<Project> projects = new List<Project> ();

		internal static Solution Read (ProgressMonitor monitor, string fileName, IEnumerable<Type> extensionTypes)
		{
			var sfile = SlnFile.Read (fileName);
			var solution = new Solution { FileName = Path.GetFullPath (fileName) };
			foreach (var path in sfile.ProjectFiles)
				solution.projects.Add (Project.Read (path));
			foreach (var type in extensionTypes) {
				var extension = (SolutionExtension)Activator.CreateInstance (type);
				extension.Solution = solution;
				extension.RunReadSolution (monitor, sfile);
			}
			return solution;
		}

		public IEnumerable<Project> GetAllProjects ()
		{
			return projects;
		}
	}

	public class Project : WorkspaceItem
	{
		// The file each item document came from: the project file and the .projitems it imports.
		readonly Dictionary<XDocument, string> documents = new Dictionary<XDocument, string> ();

		public string Name {
			get { return Path.GetFileNameWithoutExtension (FileName); }
		}

		public List<ProjectFile> Files { get; } = new List<ProjectFile> ();

		internal static Project Read (string fileName)
		{
			var project = Path.GetExtension (fileName) == ".shproj" ? (Project)new SharedAssetsProject () : new DotNetProject ();
			project.FileName = Path.GetFullPath (fileName);
			project.ReadDocument (project.FileName);
			return project;
		}

		// Reads the items of a project file and of the files it imports (a shared project's .projitems).
		void ReadDocument (string fileName)
		{
			var doc = XDocument.Load (fileName, LoadOptions.PreserveWhitespace);
			documents [doc] = fileName;
			var directory = Path.GetDirectoryName (fileName);
			foreach (var element in doc.Root.Elements ()) {
				if (element.Name.LocalName == "Import") {
					var import = Resolve (directory, Expand ((string)element.Attribute ("Project"), directory));
					if (File.Exists (import) && Path.GetExtension (import) == ".projitems")
						ReadDocument (import);
				}
				if (element.Name.LocalName != "ItemGroup")
					continue;
				foreach (var item in element.Elements ().Where (e => e.Attribute ("Include") != null))
					ReadItem (item, Expand ((string)item.Attribute ("Include"), directory), directory);
			}
		}

		protected virtual void ReadItem (XElement item, string include, string directory)
		{
			if (item.Name.LocalName.EndsWith ("Reference", StringComparison.Ordinal))
				return;
			Files.Add (new ProjectFile (item, Resolve (directory, include)));
		}

		static string Expand (string value, string directory)
		{
			return value.Replace ("$(MSBuildThisFileDirectory)", directory + Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// The full path of a path that a project file gives relative to its folder, with either separator.
		/// </summary>
		internal static string Resolve (string directory, string relativePath)
		{
			return Path.GetFullPath (Path.Combine (directory, relativePath.Replace ('\\', Path.DirectorySeparatorChar)));
		}

		/// <summary>
		/// Writes the changed items back into the file each came from; other files stay untouched.
		/// </summary>
		public void Save (IProgressMonitor monitor)
		{
			// Every changed item is put into its document before any document is written.
			var changedDocuments = Files.Where (f => f.WriteBack ()).Select (f => f.Element.Document).Distinct ().ToList ();
			foreach (var changed in changedDocuments) {
				using (var writer = new StreamWriter (documents [changed], false, new System.Text.UTF8Encoding (false))) {
					if (changed.Declaration != null)
						writer.Write (changed.Declaration);
					writer.Write (changed.ToString (SaveOptions.DisableFormatting));
				}
			}
		}
	}

	public class DotNetProject : Project
	{
		public List<ProjectReference> References { get; } = new List<ProjectReference> ();

		protected override void ReadItem (XElement item, string include, string directory)
		{
			if (item.Name.LocalName == "Reference") {
				var hintPath = (string)item.Elements ().FirstOrDefault (e => e.Name.LocalName == "HintPath");
				References.Add (new ProjectReference {
					Reference = include,
					HintPath = hintPath == null ? null : Resolve (directory, hintPath),
				});
			}
			base.ReadItem (item, include, directory);
		}
	}

	public class ProjectReference
	{
		/// <summary>
		/// The assembly name the reference gives, such as "Xamarin.Forms.Core, Version=2.0.0.0".
		/// </summary>
		public string Reference { get; set; }

		/// <summary>
		/// The referenced assembly's full path, where the reference gives one.
		/// </summary>
		public string HintPath { get; set; }
	}

	public class ProjectFile
	{
		internal readonly XElement Element;
		string savedGenerator;

		internal ProjectFile (XElement element, string filePath)
		{
			Element = element;
			FilePath = filePath;
			Generator = savedGenerator = (string)element.Elements ().FirstOrDefault (e => e.Name.LocalName == "Generator") ?? (string)element.Attribute ("Generator") ?? "";
		}

		public FilePath FilePath { get; }

		public string BuildAction {
			get { return Element.Name.LocalName; }
		}

		public string Generator { get; set; }

		// Puts a changed generator into the item's element; true when it did.
		internal bool WriteBack ()
		{
			if (Generator == savedGenerator)
				return false;
			var element = Element.Elements ().FirstOrDefault (e => e.Name.LocalName == "Generator");
			if (element != null)
				element.Value = Generator;
			else if (Element.Attribute ("Generator") != null)
				Element.SetAttributeValue ("Generator", Generator);
			else
				Element.Add (new XElement (Element.Name.Namespace + "Generator", Generator));
			savedGenerator = Generator;
			return true;
		}
	}
}

namespace MonoDevelop.Projects.SharedAssetsProjects
{
	/// <summary>
	/// A .shproj; its files are the items of the .projitems it imports.
	/// </summary>
	public class SharedAssetsProject : Project
	{
	}
}

namespace MonoDevelop.Projects.MSBuild
{
	public class SlnFile
	{
		static readonly Regex projectLine = new Regex ("^Project\\(\"[^\"]*\"\\)\\s*=\\s*\"[^\"]*\"\\s*,\\s*\"([^\"]*)\"");

		public FilePath FileName { get; private set; }

		public List<string> ProjectFiles { get; } = new List<string> ();

		public static SlnFile Read (string fileName)
		{
			var sfile = new SlnFile { FileName = Path.GetFullPath (fileName) };
			var directory = Path.GetDirectoryName (sfile.FileName);
			foreach (var line in File.ReadAllLines (fileName)) {
				var match = projectLine.Match (line);
				if (match.Success)
					sfile.ProjectFiles.Add (Project.Resolve (directory, match.Groups [1].Value));
			}
			return sfile;
		}
	}
}
