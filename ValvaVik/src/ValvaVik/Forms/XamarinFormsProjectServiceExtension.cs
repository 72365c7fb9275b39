/*
 * After a solution loads, rewrites the generator of compiled XAML embedded resources in
 * Xamarin.Forms projects to the design-time XAML target, then saves the projects it touched. When
 * a XAML file is also listed in a shared assets project, the shared project's entry is changed
 * instead of the referencing project's entry.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MonoDevelop.Core;
using MonoDevelop.Ide;
using MonoDevelop.Projects;
using MonoDevelop.Projects.SharedAssetsProjects;
using MonoDevelop.Projects.MSBuild;

namespace ValvaVik.Forms
{
	public class XamarinFormsProjectServiceExtension: SolutionExtension
	{
		protected override void OnReadSolution (ProgressMonitor monitor, SlnFile sfile)
		{
			base.OnReadSolution (monitor, sfile);
			// A set, so a project changed through several files is saved only once.
			var dirty = new HashSet<Project> ();
			foreach (var netProject in Solution.GetAllProjects().OfType<DotNetProject>())
			{
				if (netProject.References.Any(r => r.Reference.StartsWith("Xamarin.Forms", StringComparison.Ordinal)))
				{
					if (netProject.Files.Any (f => f.Generator == "MSBuild:Compile" && f.BuildAction == "EmbeddedResource" && f.FilePath.Extension == ".xaml")) {
						var sharedProjects = Solution.GetAllProjects ().OfType<SharedAssetsProject> ().ToArray ();
						foreach (var compileResource in netProject.Files.ToArray().Where (f => f.Generator == "MSBuild:Compile" && f.BuildAction == "EmbeddedResource" && f.FilePath.Extension == ".xaml")) {
							// The first shared project listing the same path takes the change.
							var shared = sharedProjects.FirstOrDefault (p => p.Files.Any (f => f.FilePath == compileResource.FilePath));
							if (shared != null) {
								shared.Files.First (f => f.FilePath == compileResource.FilePath).Generator = "MSBuild:UpdateDesignTimeXaml";
								dirty.Add (shared);
							} else {
								compileResource.Generator = "MSBuild:UpdateDesignTimeXaml";
								dirty.Add (netProject);
							}
						}
					}
				}
			}
			if (dirty.Count > 0) {
				// Saves only when at least one file was changed.
				IdeApp.ProjectOperations.SaveAsync (dirty);
			}
		}
	}
}
