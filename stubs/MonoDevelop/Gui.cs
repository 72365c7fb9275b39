// Stand-in for the IDE host's Gtk side (MonoDevelop.Components, .Ide.Gui.Styles, .Ide.Tasks,
// ImageService, Mono.TextEditor's GtkWorkarounds): only the members the add-ins' widgets call.
// The IDE itself is not available here; see README.
using System;
using Gtk;

namespace MonoDevelop.Components
{
	/// <summary>
	/// Paints an image placed in its allocation by Xalign and Yalign.
	/// </summary>
	public class ImageView : Misc
	{
		Xwt.Drawing.Image image;

		public ImageView ()
		{
			WidgetFlags |= WidgetFlags.NoWindow;
		}

		public ImageView (Xwt.Drawing.Image image) : this ()
		{
			Image = image;
		}

		public Xwt.Drawing.Image Image {
			get { return image; }
			set {
				image = value;
				QueueResize ();
			}
		}

		protected override void OnSizeRequested (ref Requisition requisition)
		{
			if (image != null) {
				requisition.Width = (int)image.Width + Xpad * 2;
				requisition.Height = (int)image.Height + Ypad * 2;
			}
		}

		protected override bool OnExposeEvent (Gdk.EventExpose evnt)
		{
			if (image == null)
				return true;
			var x = Allocation.X + Xpad + (int)((Allocation.Width - Xpad * 2 - image.Width) * Xalign);
			var y = Allocation.Y + Ypad + (int)((Allocation.Height - Ypad * 2 - image.Height) * Yalign);
			using (var context = Gdk.CairoHelper.Create (evnt.Window)) {
				Gdk.CairoHelper.SetSourcePixbuf (context, image.Pixbuf, x, y);
				context.PaintWithAlpha (image.Alpha);
			}
			return true;
		}
	}

	/// <summary>
	/// A tooltip shown over an event box.
	/// </summary>
	public class EventBoxTooltip : IDisposable
	{
		readonly EventBox eventBox;

		public EventBoxTooltip (EventBox eventBox)
		{
			this.eventBox = eventBox;
		}

		public string ToolTip {
			get { return eventBox.TooltipText; }
			set { eventBox.TooltipText = value; }
		}

		public MonoDevelop.Ide.Tasks.TaskSeverity Severity { get; set; }

		public void Dispose ()
		{
			eventBox.TooltipText = null;
		}
	}

	public static class GtkUtil
	{
		public static Gdk.Color ToGdkColor (this Xwt.Drawing.Color color)
		{
			return new Gdk.Color ((byte)(color.Red * 255), (byte)(color.Green * 255), (byte)(color.Blue * 255));
		}
	}
}

namespace MonoDevelop.Ide
{
	public static class ImageService
	{
		/// <summary>
		/// The host's stock icons; md-information is the theme's information icon, or a blank
		/// placeholder where the theme has none.
		/// </summary>
		public static Xwt.Drawing.Image GetIcon (string name, IconSize size = IconSize.Menu)
		{
			Gdk.Pixbuf pixbuf = null;
			try {
				pixbuf = IconTheme.Default.LoadIcon (name == "md-information" ? "dialog-information" : name, 16, 0);
			} catch (GLib.GException) {
			}
			if (pixbuf == null) {
				pixbuf = new Gdk.Pixbuf (Gdk.Colorspace.Rgb, true, 8, 16, 16);
				pixbuf.Fill (0);
			}
			return new Xwt.Drawing.Image (pixbuf);
		}
	}
}

namespace MonoDevelop.Ide.Gui.Styles
{
	public static class NewProjectDialog
	{
		public static readonly Xwt.Drawing.Color ProjectConfigurationLeftHandBackgroundColor = new Xwt.Drawing.Color (225 / 255.0, 228 / 255.0, 232 / 255.0);
		public static readonly Xwt.Drawing.Color ProjectConfigurationSeparatorColor = new Xwt.Drawing.Color (176 / 255.0, 178 / 255.0, 181 / 255.0);
	}
}

namespace MonoDevelop.Ide.Tasks
{
	public enum TaskSeverity
	{
		Error,
		Warning,
		Information,
		Comment,
	}
}

namespace Mono.TextEditor
{
	public static class GtkWorkarounds
	{
		/// <summary>
		/// Gtk 2 on X11 draws at one pixel a point.
		/// </summary>
		public static double GetPixelScale ()
		{
			return 1;
		}
	}
}
