// Stand-in for the Insights add-in's templating (Xamarin.Ide.Insights.Templating), an outside
// service: its final-page control is a check box that writes UseInsights.
using System.Collections.Generic;
using MonoDevelop.Ide.Templates;
using MonoDevelop.Projects;

namespace Xamarin.Ide.Insights.Templating
{
	public class InsightsProjectConfigurationControl : ProjectConfigurationControl
	{
		readonly TemplateParameters parameters;

		public InsightsProjectConfigurationControl (TemplateParameters parameters)
		{
			this.parameters = parameters;
			parameters ["UseInsights"] = false.ToString ();
		}

		protected override object CreateNativeWidget ()
		{
			var check = new Gtk.CheckButton ("Add Insights to the app");
			check.Toggled += (sender, e) => parameters ["UseInsights"] = check.Active.ToString ();
			return check;
		}
	}

	public static class TemplateHelper
	{
		/// <summary>
		/// The outside service would set up the created projects; the stand-in leaves them as they are.
		/// </summary>
		public static void HandleItemsCreated (IEnumerable<IWorkspaceFileObject> items)
		{
		}
	}
}
