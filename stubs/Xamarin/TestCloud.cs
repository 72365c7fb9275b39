// Stand-in for the Test Cloud add-in's UI (Xamarin.TestCloud.Gui), an outside service: its
// final-page control is a check box that writes UseTestCloud.
using MonoDevelop.Ide.Templates;

namespace Xamarin.TestCloud.Gui
{
	public class TestCloudProjectConfigurationControl : ParameterCheckBoxControl
	{
		public TestCloudProjectConfigurationControl (TemplateParameters parameters)
			: base (parameters, "UseTestCloud", "Add an automated UI test project")
		{
		}
	}
}
