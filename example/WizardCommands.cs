extern alias V1;
extern alias V2;
using System;
using System.Linq;
using Gtk;
using MonoDevelop.Ide.Templates;
using MonoDevelop.Projects;

// new-app: the Forms app wizard of add-in 1 or 2 in a real window.
static partial class Program
{
	static partial void RegisterWizardCommands ()
	{
		commands ["new-app"] = NewApp;
	}

	static int NewApp (Options o)
	{
		Application.Init ();
		var addin = o.Positional [0];
		Services.ProjectService.ProjectTypes.AddRange (o.Get ("project-types", "MonoDroid;MonoTouch").Split (new [] { ';' }, StringSplitOptions.RemoveEmptyEntries));
		TemplateWizard wizard = addin == "1" ? (TemplateWizard)new V1::ValvaVik.Forms.XamarinFormsProjectTemplateWizard () : new V2::ValvaVik.Forms.XamarinFormsProjectTemplateWizard ();
		wizard.SupportedParameters = o.Get ("supported", "CrossPlatIdentifiers;TargetPlatform;SharedCode" + (addin == "1" ? "" : ";Xaml"));
		wizard.Parameters ["TemplateName"] = o.Get ("template-name", "Forms App");

		// The host puts page 0's widget into its dialog.
		var page = wizard.GetPage (0);
		var widget = (Widget)page.NativeWidget;
		var window = new Window (page.Title);
		window.Add (widget);
		window.ShowAll ();
		Pump ();

		// The user fills the form.
		if (o.Has ("name"))
			TypeInto (FindWidget<Entry> (widget, "appNameTextBox"), o.Get ("name") ?? "");
		if (o.Has ("organization"))
			TypeInto (FindWidget<Entry> (widget, "organizationTextBox"), o.Get ("organization") ?? "");
		SetCheck (FindWidget<CheckButton> (widget, "androidCheckButton"), o.Get ("android"));
		SetCheck (FindWidget<CheckButton> (widget, "iOSCheckButton"), o.Get ("ios"));
		SetCheck (FindWidget<CheckButton> (widget, "xamlCheckButton"), o.Get ("xaml"));
		if (o.Get ("shared") == "shared")
			SetCheck (FindWidget<CheckButton> (widget, "sharedProjectRadioButton"), "on");
		if (o.Get ("shared") == "pcl")
			SetCheck (FindWidget<CheckButton> (widget, "portableClassLibraryRadioButton"), "on");
		Pump ();

		PrintParameters (wizard);
		Console.WriteLine ("Title: " + page.Title);
		Console.WriteLine ("CanMoveToNextPage: " + page.CanMoveToNextPage);
		if (o.Has ("screenshot")) {
			window.GdkWindow.ProcessUpdates (true);
			Pump ();
			int width, height;
			window.GdkWindow.GetSize (out width, out height);
			Gdk.Pixbuf.FromDrawable (window.GdkWindow, window.GdkWindow.Colormap, 0, 0, 0, 0, width, height).Save (o.Get ("screenshot"), "png");
		}

		// The last page shows the wizard's final page controls.
		window.Remove (widget);
		var finalPage = new VBox ();
		window.Add (finalPage);
		foreach (var control in wizard.GetFinalPageControls ()) {
			var check = (CheckButton)control.NativeWidget;
			finalPage.PackStart (check, false, false, 0);
			if (control is Xamarin.Ide.Insights.Templating.InsightsProjectConfigurationControl)
				SetCheck (check, o.Get ("insights"));
			else
				SetCheck (check, o.Get ("test-cloud"));
		}
		window.ShowAll ();
		Pump ();
		wizard.ConfigureWizard ();
		wizard.ItemsCreated (new IWorkspaceFileObject[0]);
		Console.WriteLine ("-- after ConfigureWizard and ItemsCreated");
		PrintParameters (wizard);

		page.Dispose ();
		window.Destroy ();
		return 0;
	}

	static void PrintParameters (TemplateWizard wizard)
	{
		foreach (var parameter in wizard.Parameters)
			Console.WriteLine ("{0}={1}", parameter.Key, parameter.Value);
	}

	static void Pump ()
	{
		while (Application.EventsPending ())
			Application.RunIteration ();
	}

	static T FindWidget<T> (Widget root, string name) where T : Widget
	{
		if (root.Name == name)
			return root as T;
		var container = root as Container;
		return container == null ? null : container.Children.Select (child => FindWidget<T> (child, name)).FirstOrDefault (found => found != null);
	}

	// Replaces the entry's text as typing does, so that its TextInserted and Changed handlers run.
	static void TypeInto (Entry entry, string text)
	{
		entry.GrabFocus ();
		entry.DeleteText (0, -1);
		int position = 0;
		entry.InsertText (text, ref position);
	}

	// Clicks a check or radio button when its state differs from "on" or "off"; a missing button
	// (a row the page removed) or no choice leaves it alone.
	static void SetCheck (CheckButton button, string state)
	{
		if (button != null && state != null && button.Active != (state == "on"))
			button.Click ();
	}
}
