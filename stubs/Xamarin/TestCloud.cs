// Stand-in for the Test Cloud add-in's UI (Xamarin.TestCloud.Gui), an outside service: its
// final-page control is a check box that writes UseTestCloud.
using MonoDevelop.Ide.Templates;

namespace Xamarin.TestCloud.Gui
{
	public class TestCloudProjectConfigurationControl : ProjectConfigurationControl
	{
		readonly TemplateParameters parameters;

		public TestCloudProjectConfigurationControl (TemplateParameters parameters)
		{
			this.parameters = parameters;
			parameters ["UseTestCloud"] = false.ToString ();
		}

		protected override object CreateNativeWidget ()
		{
			var check = new Gtk.CheckButton ("Add an automated UI test project");
			check.Toggled += (sender, e) => parameters ["UseTestCloud"] = check.Active.ToString ();
			return check;
		}
	}
}
