/*
 * Drives the Forms new-project wizard page of both add-in builds, through its Gtk widgets and
 * through its properties, and checks the template parameters it writes. Some state is
 * process-wide: a lazily started Gtk application, the host's list of creatable project types, and
 * the VALVAVIK_PROPERTIES environment variable. For that reason parallel runs are turned off for
 * the whole assembly. Each instance points the variable at a new .xml path and resets the project
 * types to Android and iOS before a test changes them.
 */
extern alias V1;
extern alias V2;
using System;
using System.IO;
using System.Linq;
using Gtk;
using MonoDevelop.Core;
using MonoDevelop.Ide.Templates;
using MonoDevelop.Projects;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

public class WizardTests
{
	/// <summary>
	/// Application.Init must run once per process; Lazy runs it on the first Show and never again.
	/// </summary>
	static readonly Lazy<bool> gtk = new Lazy<bool> (() => { Application.Init (); return true; });

	public WizardTests ()
	{
		// The persistence test expects default values at its start, so no earlier test's stored
		// choices may carry over.
		Environment.SetEnvironmentVariable ("VALVAVIK_PROPERTIES", Path.Combine (Path.GetTempPath (), Guid.NewGuid ().ToString ("N") + ".xml"));
		HostCanCreate ("MonoDroid", "MonoTouch");
	}

	static void HostCanCreate (params string[] projectTypes)
	{
		// Clear followed by AddRange replaces the list; ConfigureWizardPicksTheUITestProjects
		// calls this again to narrow it.
		Services.ProjectService.ProjectTypes.Clear ();
		Services.ProjectService.ProjectTypes.AddRange (projectTypes);
	}

	/// <summary>
	/// The default supports every parameter row; the row-removal theory passes a list with one of
	/// them missing.
	/// </summary>
	static TemplateWizard Wizard (int addin, string supported = "CrossPlatIdentifiers;TargetPlatform;SharedCode;Xaml")
	{
		TemplateWizard wizard = addin == 1 ? (TemplateWizard)new V1::ValvaVik.Forms.XamarinFormsProjectTemplateWizard () : new V2::ValvaVik.Forms.XamarinFormsProjectTemplateWizard ();
		wizard.SupportedParameters = supported;
		wizard.Parameters ["TemplateName"] = "Forms App";
		return wizard;
	}

	// The page's widget in a shown window, as the host's dialog holds it.
	static Widget Show (WizardPage page)
	{
		// Reading Value runs Application.Init before any widget is created.
		var unused = gtk.Value;
		var widget = (Widget)page.NativeWidget;
		var window = new Window ("wizard");
		window.Add (widget);
		window.ShowAll ();
		// Pumps pending events so the window is realised and allocations are made before the test
		// reads them.
		while (Application.EventsPending ())
			Application.RunIteration ();
		return widget;
	}

	static T Find<T> (Widget root, string name) where T : Widget
	{
		// A depth-first search by Name. It returns null when no widget has that name or the match
		// is not a T, and it doesn't look inside a widget that matched.
		if (root.Name == name)
			return root as T;
		var container = root as Container;
		return container == null ? null : container.Children.Select (child => Find<T> (child, name)).FirstOrDefault (found => found != null);
	}

	static void Type (Entry entry, string text)
	{
		// An end position of -1 clears to the end. InsertText at 0 then raises the same change
		// events as typing.
		entry.DeleteText (0, -1);
		int position = 0;
		entry.InsertText (text, ref position);
	}

	[Theory]
	[InlineData (1)]
	[InlineData (2)]
	public void UserFillsThePageAndTheFinalPageThroughTheWidgets (int addin)
	{
		var wizard = Wizard (addin);
		var page = wizard.GetPage (0);
		var widget = Show (page);
		// The widget passes its size on to its children, so they are laid out.
		Assert.True (Find<Entry> (widget, "appNameTextBox").Allocation.Width > 100);
		Assert.False (page.CanMoveToNextPage);
		// The Android row, kept for the cross-platform identifiers, shows its icon.
		Assert.Single (Find<Box> (widget, "androidImageVBox").Children);

		Type (Find<Entry> (widget, "appNameTextBox"), "My App!");
		Type (Find<Entry> (widget, "organizationTextBox"), "My Org");
		// Worked example: "My App!" and "My Org" are lower-cased, spaces become underscores for
		// Android and hyphens for iOS, and '!' is dropped. ProjectName drops both the space and
		// the '!'.
		Assert.Equal ("my_org.my_app", wizard.Parameters ["AndroidAppIdentifier"]);
		Assert.Equal ("my-org.my-app", wizard.Parameters ["IOSAppIdentifier"]);
		Assert.Equal ("MyApp", wizard.Parameters ["ProjectName"]);
		Assert.Equal ("my_org.my_app", Find<Label> (widget, "generatedAndroidIdentifierLabel").Text);
		Assert.True (page.CanMoveToNextPage);

		Find<RadioButton> (widget, "sharedProjectRadioButton").Click ();
		Assert.Equal ("True", wizard.Parameters ["CreateSharedAssetsProject"]);
		Assert.Equal ("False", wizard.Parameters ["CreatePortableDotNetProject"]);
		Find<CheckButton> (widget, "androidCheckButton").Click ();
		Assert.Equal ("False", wizard.Parameters ["CreateAndroidProject"]);

		var testCloud = wizard.GetFinalPageControls ().OfType<Xamarin.TestCloud.Gui.TestCloudProjectConfigurationControl> ().Single ();
		((CheckButton)testCloud.NativeWidget).Click ();
		wizard.ConfigureWizard ();
		Assert.Equal ("True", wizard.Parameters ["CreateUITestProject"]);
		page.Dispose ();
	}

	[Fact]
	public void XamlBoxOfWidgetTwoWritesItsParameter ()
	{
		var wizard = Wizard (2);
		var widget = Show (wizard.GetPage (0));
		var xaml = Find<CheckButton> (widget, "xamlCheckButton");
		xaml.Click ();
		Assert.Equal ("True", wizard.Parameters ["UseXaml"]);
		xaml.Click ();
		Assert.Equal ("False", wizard.Parameters ["UseXaml"]);
	}

	[Theory]
	[InlineData (1, "TargetPlatform;SharedCode", "androidHBox")]
	[InlineData (1, "CrossPlatIdentifiers;SharedCode", "targetPlatformsVBox")]
	[InlineData (1, "CrossPlatIdentifiers;TargetPlatform", "sharedCodeVBox")]
	[InlineData (2, "TargetPlatform;SharedCode;Xaml", "androidHBox")]
	[InlineData (2, "CrossPlatIdentifiers;SharedCode;Xaml", "targetPlatformsVBox")]
	[InlineData (2, "CrossPlatIdentifiers;TargetPlatform;Xaml", "sharedCodeVBox")]
	[InlineData (2, "CrossPlatIdentifiers;TargetPlatform;SharedCode", "xamlCheckButton")]
	public void RowsOfAParameterTheTemplateLacksAreRemoved (int addin, string supported, string removed)
	{
		var widget = Show (Wizard (addin, supported).GetPage (0));
		Assert.Null (Find<Widget> (widget, removed));
		// The XAML box exists only in build 2, so build 1 expects only the other three rows to be
		// kept.
		foreach (var kept in new [] { "androidHBox", "targetPlatformsVBox", "sharedCodeVBox", "xamlCheckButton" }.Where (name => name != removed && (addin == 2 || name != "xamlCheckButton")))
			Assert.NotNull (Find<Widget> (widget, kept));
		// Not a Mac: the page hides the iOS rows, but for the bundle identifier of a template
		// without cross-platform identifiers.
		Assert.Equal (removed == "androidHBox", Find<Widget> (widget, "iOSHBox") != null);
		Assert.Null (Find<Widget> (widget, "iOSCheckButton"));
	}

	static V1::ValvaVik.Forms.XamarinFormsProjectTemplateWizardPage Page (TemplateWizard wizard = null)
	{
		return (V1::ValvaVik.Forms.XamarinFormsProjectTemplateWizardPage)(wizard ?? Wizard (1)).GetPage (0);
	}

	[Theory]
	[InlineData ("My Org!", "Cool App", "my-org.cool-app", "my_org.cool_app")]
	[InlineData ("a--b", "x  y", "a-b.x-y", "a--b.x_y")]
	[InlineData ("1st.co", "2nd", "st.co.nd", "st.co.nd")]
	[InlineData ("com..acme.", "App.Name", "com.acme.app-name", "com.acme.app_name")]
	public void IdentifiersAreCanonicalised (string organization, string appName, string ios, string android)
	{
		var page = Page ();
		page.OrganizationIdentifier = organization;
		page.AppName = appName;
		Assert.Equal (ios, page.IOSIdentifier);
		Assert.Equal (android, page.AndroidIdentifier);
	}

	[Fact]
	public void NextNeedsAPlatformANameAndAnOrganization ()
	{
		var page = Page ();
		page.AppName = "App";
		Assert.True (page.CanMoveToNextPage);
		// An organization of whitespace only counts as empty.
		page.OrganizationIdentifier = "   ";
		Assert.False (page.CanMoveToNextPage);
		page.OrganizationIdentifier = "org";
		page.IsAndroidTargetPlatformChecked = false;
		// Unticking Android alone still leaves iOS; with both unticked, Next is refused.
		Assert.True (page.CanMoveToNextPage);
		page.IsIOSTargetPlatformChecked = false;
		Assert.False (page.CanMoveToNextPage);
	}

	[Fact]
	public void SharedCodeChoicesStayExclusiveAndThePclChoiceAndOrganizationPersist ()
	{
		var page = Page ();
		Assert.True (page.IsPortableClassLibrarySelected);
		Assert.Equal ("com.companyname", page.OrganizationIdentifier);
		// Selecting the shared project clears the PCL choice. Clearing PCL afterwards leaves the
		// shared project selected.
		page.IsSharedProjectSelected = true;
		Assert.False (page.IsPortableClassLibrarySelected);
		page.IsPortableClassLibrarySelected = false;
		Assert.True (page.IsSharedProjectSelected);
		page.OrganizationIdentifier = "Acme";

		// A page built from a new wizard reads back the shared choice and the organization stored
		// by the first page.
		var next = Page ();
		Assert.False (next.IsPortableClassLibrarySelected);
		Assert.True (next.IsSharedProjectSelected);
		Assert.Equal ("Acme", next.OrganizationIdentifier);
	}

	[Theory]
	[InlineData (new [] { "MonoDroid" }, "True", "False", "False")]
	[InlineData (new [] { "MonoTouch" }, "False", "True", "False")]
	[InlineData (new [] { "MonoDroid", "MonoTouch" }, "False", "False", "True")]
	public void ConfigureWizardPicksTheUITestProjects (string[] projectTypes, string android, string ios, string crossPlatform)
	{
		// Only Android gives an Android UI test, only iOS gives an iOS one, and both give a single
		// cross-platform UI test.
		HostCanCreate (projectTypes);
		var wizard = Wizard (1);
		// Creates the page first; the result isn't kept.
		Page (wizard);
		wizard.Parameters ["UseTestCloud"] = "True";
		wizard.ConfigureWizard ();
		Assert.Equal ("True", wizard.Parameters ["CreateUITestProject"]);
		Assert.Equal (android, wizard.Parameters ["CreateAndroidUITest"]);
		Assert.Equal (ios, wizard.Parameters ["CreateiOSUITest"]);
		Assert.Equal (crossPlatform, wizard.Parameters ["CreateCrossPlatformUITest"]);
	}
}
