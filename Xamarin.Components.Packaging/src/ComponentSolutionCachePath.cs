/*
 * Works out which directory holds a solution's component cache. It probes candidate directories in
 * order for a components.config and stops at the first that exists. If that file names a non-empty
 * cachePath, the cache path is that value. Otherwise it is the solution directory's "Components"
 * subfolder. GetPath does all this in one call, while an instance lets callers run FindPath and
 * then see which config file was used, whether it supplied the path, and every candidate file
 * probed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Xamarin.Components.Packaging
{
	public class ComponentSolutionCachePath
	{
		string solutionDirectory;
		/// <summary>
		/// Candidate file paths in probe order, up to and including the first one that exists.
		/// </summary>
		List<string> configFilesChecked = new List<string>();
		
		public ComponentSolutionCachePath(string solutionDirectory)
		{
			this.solutionDirectory = solutionDirectory;
		}
		
		public static string GetPath(string solutionDirectory)
		{
			var solutionPath = new ComponentSolutionCachePath(solutionDirectory);
			solutionPath.FindPath();
			return solutionPath.CachePath;
		}
		
		public string CachePath {
			get; private set;
		}

		public bool IsComponentsConfigFileFound {
			get { return this.ComponentsConfigFileName != null; }
		}

		public string ComponentsConfigFileName {
			get;
			private set;
		}
		
		public bool ComponentsConfigFileHasCachePath {
			get; private set;
		}
		
		public IEnumerable<string> GetComponentsConfigFilesChecked()
		{
			return configFilesChecked;
		}
		
		/// <summary>
		/// Only the first existing config file is read; if it lacks a cachePath, later candidates
		/// are not tried and the default path is used.
		/// </summary>
		public void FindPath()
		{
			string componentsConfigFileName = GetConfigFileName(solutionDirectory);
			if (componentsConfigFileName != null)
			{
				var componentsConfigFile = new ComponentSolutionConfigFile();
				componentsConfigFile.Load(componentsConfigFileName);
				string componentsCachePath = componentsConfigFile.GetComponentsCachePath();
				if (!String.IsNullOrEmpty(componentsCachePath))
				{
					this.ComponentsConfigFileHasCachePath = true;
					this.CachePath = componentsCachePath;
					return;
				}
			}
			// Reached when no config file exists or its cachePath is missing or empty, e.g.
			// "/src/App" gives "/src/App/Components".
			this.CachePath = GetDefaultPath(solutionDirectory);
		}
		
		string GetConfigFileName(string solutionDirectory)
		{
			foreach (string directory in ComponentSolutionConfigFilePaths.GetDirectories(solutionDirectory))
			{
				string fileName = Path.Combine(directory, ComponentSolutionConfigFile.ConfigFileName);
				configFilesChecked.Add(fileName);
				if (File.Exists(fileName))
				{
					this.ComponentsConfigFileName = fileName;
					return fileName;
				}
			}
			return null;
		}
		
		public static string GetDefaultPath(string solutionDirectory)
		{
			return Path.Combine(solutionDirectory, "Components");
		}
	}
}
