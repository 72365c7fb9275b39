/*
 * Parses a dependency written as "PackageId, Version=x" into its id and version, and keeps an
 * optional framework string alongside.
 */
using System;
using System.Text.RegularExpressions;

namespace Xamarin.Components.Packaging.Creation
{
	public class PackageDependencySpec
	{
		/// <summary>
		/// The lazy first group stops at the first comma followed by "version =", in any case. So
		/// "Foo.Bar, Version = 1.2 " yields "Foo.Bar" and "1.2" after trimming, while "Foo,
		/// version=" still matches with an empty version.
		/// </summary>
		static Regex regex = new Regex (@"(.*?),[\s]*version[\s]*=(.*?)$", RegexOptions.IgnoreCase);

		public PackageDependencySpec (string packageDependency, string framework)
		{
			Framework = framework;
			ParsePackageDependency (packageDependency);
		}

		public string PackageId {
			get;
			private set;
		}

		public string Version {
			get;
			private set;
		}

		public string Framework {
			get;
			private set;
		}

		void ParsePackageDependency (string packageDependency)
		{
			Match match = regex.Match (packageDependency);
			if (!match.Success) {
				throw new ArgumentException (string.Format (
					"Invalid package dependency '{0}'. Expected format 'PackageId, Version=1.0'.",
					packageDependency));
			}

			PackageId = match.Groups [1].Value.Trim ();
			Version = match.Groups [2].Value.Trim ();
		}

		public bool HasFramework ()
		{
			return !String.IsNullOrEmpty (Framework);
		}
	}
}
