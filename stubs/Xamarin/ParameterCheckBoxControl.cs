// Shared by the Insights and Test Cloud stand-ins: a final-page check box that writes one template
// parameter, False until it is checked.
using MonoDevelop.Ide.Templates;

namespace Xamarin
{
	public abstract class ParameterCheckBoxControl : ProjectConfigurationControl
	{
		readonly TemplateParameters parameters;
		readonly string parameter;
		readonly string label;

		protected ParameterCheckBoxControl (TemplateParameters parameters, string parameter, string label)
		{
			this.parameters = parameters;
			this.parameter = parameter;
			this.label = label;
			parameters [parameter] = false.ToString ();
		}

		protected override object CreateNativeWidget ()
		{
			var check = new Gtk.CheckButton (label);
			check.Toggled += (sender, e) => parameters [parameter] = check.Active.ToString ();
			return check;
		}
	}
}
