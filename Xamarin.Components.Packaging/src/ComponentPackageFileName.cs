/*
 * Splits a package file name into Id and Version at its last dash, after removing a .xam extension
 * in any letter case, and RootDirectoryName joins them again.
 */
using System;
using System.IO;

namespace Xamarin.Components.Packaging
{
	/// <summary>
	/// A package file name or path of the form &lt;id&gt;-&lt;version&gt;.xam; the version follows the last '-'.
	/// </summary>
	[Serializable]
	public class ComponentPackageFileName
	{
		public ComponentPackageFileName (string fileNameOrPath)
		{
			var name = Path.GetFileName (fileNameOrPath);
			if (name.EndsWith (".xam", StringComparison.OrdinalIgnoreCase))
				name = name.Substring (0, name.Length - 4);
			var dash = name.LastIndexOf ('-');
			// dash 0 would give an empty id, and a final dash an empty version; "My-Comp-2.xam"
			// gives Id "My-Comp" and Version "2", and "Foo.xam" has no dash (-1) and throws.
			if (dash <= 0 || dash == name.Length - 1)
				throw new InvalidPackageException ("Package file name must have the form <id>-<version>.xam: " + fileNameOrPath);
			Id = name.Substring (0, dash);
			Version = name.Substring (dash + 1);
		}

		public string Id { get; private set; }
		public string Version { get; private set; }

		public string RootDirectoryName {
			get { return Id + "-" + Version; }
		}
	}
}
