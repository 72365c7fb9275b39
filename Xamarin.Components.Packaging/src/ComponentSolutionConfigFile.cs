/*
 * Reads a components.config XML file and pulls the cachePath value from its config/add entries.
 * Relative values are resolved against the config file's own directory. Load must run before
 * GetComponentsCachePath, which returns null until then.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace Xamarin.Components.Packaging
{
	class ComponentSolutionConfigFile
	{
		public static string ConfigFileName = "components.config";
		
		XDocument config;
		string configFileDirectory;
		
		public void Load(string fileName)
		{
			configFileDirectory = Path.GetDirectoryName(fileName);
			config = XDocument.Load(fileName);
		}
		
		public string GetComponentsCachePath()
		{
			if (config == null)
				return null;
			
			XElement configElement = config.Root.Element("config");
			if (configElement == null)
				return null;
			
			// The first add whose key equals "cachePath", ignoring case, decides the result; if
			// its value is empty, null is returned without checking later entries.
			foreach (XElement addElement in configElement.Elements("add"))
			{
				string key = (string)addElement.Attribute("key");
				string value = (string)addElement.Attribute("value");
				if (IsComponentsCachePath(key))
				{
					return GetFullPath(value);
				}
			}
			return null;
		}
		
		static bool IsComponentsCachePath(string name)
		{
			return String.Equals(name, "cachePath", StringComparison.OrdinalIgnoreCase);
		}
		
		string GetFullPath(string directory)
		{
			if (String.IsNullOrEmpty(directory))
				return null;
			
			directory = NormalizeDirectory(directory);
			if (Path.IsPathRooted(directory))
				return directory;
			
			// For example, a config in "/s/.components" with value "..\cache" becomes "../cache"
			// on Unix and resolves to "/s/cache".
			return Path.GetFullPath(Path.Combine(configFileDirectory, directory));
		}

		static string NormalizeDirectory(string directory)
		{
			if (Path.DirectorySeparatorChar == '/') {
				return directory.Replace('\\', Path.DirectorySeparatorChar);
			}

			return directory;
		}
	}
}
