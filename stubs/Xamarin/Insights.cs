// Stand-in for the Insights add-in's templating (Xamarin.Ide.Insights.Templating), an outside
// service: its final-page control is a check box that writes UseInsights.
using System.Collections.Generic;
using MonoDevelop.Ide.Templates;
using MonoDevelop.Projects;

namespace Xamarin.Ide.Insights.Templating
{
	public class InsightsProjectConfigurationControl : ParameterCheckBoxControl
	{
		public InsightsProjectConfigurationControl (TemplateParameters parameters)
			: base (parameters, "UseInsights", "Add Insights to the app")
		{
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
