extern alias V1;
extern alias V2;
using System;
using System.Linq;
using MonoDevelop.Core;
using MonoDevelop.Projects;

// open: a solution read through an add-in's solution extension (001 or 002).
static partial class Program
{
	static partial void RegisterSolutionCommands ()
	{
		commands ["open"] = Open;
	}

	static int Open (Options o)
	{
		// The older host runs its project service extensions while it reads; the newer one runs
		// each solution extension's OnReadSolution.
		if (o.Positional [0] == "1")
			Services.ProjectService.AddExtension (new V1::ValvaVik.Forms.XamarinFormsProjectServiceExtension ());
		else
			Services.ProjectService.SolutionExtensionTypes.Add (typeof (V2::ValvaVik.Forms.XamarinFormsProjectServiceExtension));
		var solution = (Solution)Services.ProjectService.ReadWorkspaceItem (new ProgressMonitor (), o.Positional [1]);
		foreach (var project in solution.GetAllProjects ()) {
			Console.WriteLine (project.Name);
			foreach (var file in project.Files.Where (f => f.FilePath.Extension == ".xaml"))
				Console.WriteLine ("  {0} {1}: {2}", file.BuildAction, file.FilePath, file.Generator);
		}
		return 0;
	}
}
