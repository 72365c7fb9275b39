/*
 * Describes a library assembly and builds an MSBuild Reference element pointing at its copy inside
 * a package.
 */
using System.IO;
using System.Xml;
using Xamarin.Components.Packaging.Creation;

namespace Xamarin.Components.Packaging
{
	public class LibAssemblyRef
	{
		public string Path { get; set; }
		public LibrarySpec Spec { get; set; }
		public string RelativePath { get; set; }

		public XmlElement CreateReferenceElement (XmlDocument xdoc)
		{
			// Both elements use the document root's namespace so they sit correctly inside an
			// MSBuild project that declares one.
			var hintPath = xdoc.CreateElement ("HintPath", xdoc.DocumentElement.NamespaceURI);
			// The hint path is RelativePath, then "lib\", then the spec's framework, then the
			// assembly's file name.
			hintPath.AppendChild (xdoc.CreateTextNode (System.IO.Path.Combine (RelativePath, "lib\\", Spec.Framework, System.IO.Path.GetFileName (Path))));

			var reference = xdoc.CreateElement ("Reference", xdoc.DocumentElement.NamespaceURI);
			// Include is the assembly file name without its extension, e.g. "Foo" for
			// "/x/Foo.dll".
			reference.SetAttribute ("Include", System.IO.Path.GetFileNameWithoutExtension (Path));
			reference.AppendChild (hintPath);
			return reference;
		}

		public override string ToString ()
		{
			return Path;
		}
	}
}
