/*
 * Runs when a workspace item is loaded and rewrites the XAML settings of Xamarin.Forms projects in
 * a solution. It picks each .NET project that references something starting with "Xamarin.Forms"
 * and has .xaml files built as EmbeddedResource with the MSBuild:Compile generator. For each such
 * file it sets the generator to MSBuild:UpdateDesignTimeXaml. If a shared assets project lists the
 * same path, the change goes to that shared project instead. Every project changed is then saved.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MonoDevelop.Projects;
using MonoDevelop.Core;
using MonoDevelop.Core.ProgressMonitoring;
using MonoDevelop.Projects.SharedAssetsProjects;

namespace ValvaVik.Forms
{
  public class XamarinFormsProjectServiceExtension : ProjectServiceExtension
  {
    public override WorkspaceItem LoadWorkspaceItem (IProgressMonitor monitor, string fileName)
    {
      var item = base.LoadWorkspaceItem (monitor, fileName);

      var solution = item as Solution;
      if (solution != null)
      {
        foreach (var p in solution.GetAllProjects ().OfType<DotNetProject>().Where(p => p.References.Any(r => r.Reference.StartsWith("Xamarin.Forms", StringComparison.Ordinal)) && p.Files.Any(f => (f.Generator == "MSBuild:Compile" && f.BuildAction == "EmbeddedResource" && f.FilePath.Extension == ".xaml"))))
        {
          var assetProjects = solution.GetAllProjects().OfType<SharedAssetsProject>().ToArray();
          var toSave = new HashSet<Project>();
          foreach (var file in p.Files.ToArray().Where(f => (f.Generator == "MSBuild:Compile" && f.BuildAction == "EmbeddedResource" && f.FilePath.Extension == ".xaml")))
          {
            // Files are matched by full path, and only the first shared assets project holding
            // that path is edited.
            var assetProject = assetProjects.FirstOrDefault (ap => ap.Files.Any (f => f.FilePath == file.FilePath));
            if (assetProject != null) {
              var assetProjectFile = assetProject.Files.First (f => f.FilePath == file.FilePath);
              assetProjectFile.Generator = "MSBuild:UpdateDesignTimeXaml";
              toSave.Add (assetProject);
            } else {
              file.Generator = "MSBuild:UpdateDesignTimeXaml";
              toSave.Add (p);
            }
          }
          foreach (var sp in toSave)
          {
            // Saves run once per touched project, because the HashSet drops duplicates when many
            // files share one project.
            sp.Save(new NullProgressMonitor());
          }
        }
      }
      return item;
    }
  }
}
