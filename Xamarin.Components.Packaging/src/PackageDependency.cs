/*
 * Represents a package dependency read from manifest XML. Id and version are required; the
 * framework is optional and is mapped to a ComponentTarget. HasTarget matches no target when
 * framework text was given but could not be mapped, matches every target when it was absent, and
 * otherwise matches only that target.
 */
using System;
using System.Xml.Linq;

namespace Xamarin.Components.Packaging
{
	public class PackageDependency
	{
		public static PackageDependency FromElement (XElement el)
		{
			return new PackageDependency ((string)ComponentManifest.GetRequiredAttribute (el, "id"),
			                              (string)ComponentManifest.GetRequiredAttribute (el, "version"),
			                              GetOptionalAttributeValue (el, "framework"));
		}

		public PackageDependency (
			string id,
			string version,
			string framework)
		{
			Id = id;
			Version = version;
			Framework = GetFramework (framework);
			// Must run after Framework is set, because IsValidFramework reads it; the flag is
			// computed once, so assigning Framework later does not change it.
			validFramework = IsValidFramework (framework);
		}

		bool validFramework;

		public string Id { get; set; }
		public string Version { get; set; }

		public ComponentTarget? Framework { get; set; }

		static string GetOptionalAttributeValue (XElement parent, string name)
		{
			var attribute = parent.Attribute (name);
			if (attribute != null)
				return attribute.Value;
			// A missing attribute becomes an empty string, which later counts the same as "no
			// framework".
			return string.Empty;
		}

		ComponentTarget? GetFramework (string framework)
		{
			if (String.IsNullOrEmpty (framework))
				return null;
			
			return ComponentTargetUtility.FromDirectoryName (framework);
		}
		
		bool IsValidFramework (string framework)
		{
			return Framework.HasValue || String.IsNullOrEmpty (framework);
		}
		
		public bool HasTarget (ComponentTarget target)
		{
			if (!validFramework)
				return false;
			
			if (Framework == null)
				return true;
			
			return Framework == target;
		}
	}
}
