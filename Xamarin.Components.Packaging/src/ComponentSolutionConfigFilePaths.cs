/*
 * Lists, lazily and in priority order, the directories searched for components.config. These are
 * the solution's ".components" folder, then each parent of that path up to the root, and finally a
 * per-user settings directory.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace Xamarin.Components.Packaging
{
	static class ComponentSolutionConfigFilePaths
	{
		public static IEnumerable<string> GetDirectories(string solutionDirectory)
		{
			string directory = Path.Combine(solutionDirectory, ".components");
			while (directory != null)
			{
				yield return directory;
				// At the root GetDirectoryName returns null, ending the walk: "/a/.components",
				// "/a", "/", then stop.
				directory = Path.GetDirectoryName(directory);
			}
			
			string appDataDirectory = GetAppDataDirectory();
			if (!String.IsNullOrEmpty(appDataDirectory))
			{
				yield return Path.Combine(appDataDirectory, "Xamarin", "Components");
			}
		}
		
		static string GetAppDataDirectory()
		{
			// On Mac the per-user location is ~/Library/Preferences; elsewhere it is the roaming
			// application data folder.
			if (Platform.IsMac)
			{
				string personalDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				return Path.Combine(personalDirectory, "Library", "Preferences");
			}
			else
			{
				return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			}
		}
	}
	
}
