// The designer's support code that the generated Build methods call.
namespace Stetic
{
	internal class Gui
	{
		static bool initialized;

		/// <summary>
		/// Runs once a process; the widgets use no icons of their own, so there is nothing else to
		/// register.
		/// </summary>
		internal static void Initialize (Gtk.Widget iconRenderer)
		{
			if (!initialized)
				initialized = true;
		}
	}

	/// <summary>
	/// Gtk.Bin neither requests nor allocates a size for its child; this passes both on.
	/// </summary>
	internal class BinContainer
	{
		Gtk.Widget child;

		public static BinContainer Attach (Gtk.Bin bin)
		{
			var container = new BinContainer ();
			bin.SizeRequested += container.OnSizeRequested;
			bin.SizeAllocated += container.OnSizeAllocated;
			bin.Added += container.OnAdded;
			return container;
		}

		void OnSizeRequested (object sender, Gtk.SizeRequestedArgs args)
		{
			if (child != null)
				args.Requisition = child.SizeRequest ();
		}

		void OnSizeAllocated (object sender, Gtk.SizeAllocatedArgs args)
		{
			if (child != null)
				child.SizeAllocate (args.Allocation);
		}

		void OnAdded (object sender, Gtk.AddedArgs args)
		{
			child = args.Widget;
		}
	}
}
