// Stand-in for the Xwt toolkit's drawing types (Xwt.Drawing), which are not served: a small
// replacement on Gdk.Pixbuf with only the members the widgets call.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xwt.Drawing
{
	public class Image : IDisposable
	{
		internal readonly Gdk.Pixbuf Pixbuf;
		internal readonly double Alpha;

		internal Image (Gdk.Pixbuf pixbuf, double alpha = 1)
		{
			Pixbuf = pixbuf;
			Alpha = alpha;
		}

		public double Width {
			get { return Pixbuf.Width; }
		}

		public double Height {
			get { return Pixbuf.Height; }
		}

		/// <summary>
		/// Loads an image embedded in the calling assembly under the given resource name.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public static Image FromResource (string resource)
		{
			var assembly = Assembly.GetCallingAssembly ();
			using (var stream = assembly.GetManifestResourceStream (resource)) {
				if (stream == null)
					throw new InvalidOperationException ("Resource not found: " + resource + " in " + assembly.GetName ().Name);
				return new Image (new Gdk.Pixbuf (stream));
			}
		}

		public Image WithAlpha (double alpha)
		{
			return new Image (Pixbuf, alpha);
		}

		public void Dispose ()
		{
		}
	}

	public struct Color
	{
		public Color (double red, double green, double blue)
		{
			Red = red;
			Green = green;
			Blue = blue;
		}

		public double Red { get; }
		public double Green { get; }
		public double Blue { get; }
	}
}
