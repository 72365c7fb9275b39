using System.IO;
using System.Runtime.InteropServices;

namespace Xamarin.Components.Packaging
{
	static class Platform
	{
		public static bool IsMac {
			get { return RuntimeInformation.IsOSPlatform (OSPlatform.OSX); }
		}

		public static bool IsWindows {
			get { return RuntimeInformation.IsOSPlatform (OSPlatform.Windows); }
		}

		/// <summary>
		/// Turns both '/' and '\' into this platform's separator.
		/// </summary>
		public static string AsNativePath (string path)
		{
			return path.Replace ('\\', Path.DirectorySeparatorChar).Replace ('/', Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Turns both separators into '/', as zip entry names use.
		/// </summary>
		public static string AsUnixPath (string path)
		{
			return path.Replace ('\\', '/');
		}
	}
}
