/*
 * Builds the project configuration page of a new-project dialog as a Gtk widget, laying out every
 * row of a 12-row table in code and then trimming it to fit the page object assigned to
 * WizardPage. The constructor runs Build, loads the preview and platform images, adds info icons
 * with tooltips, colours the backgrounds and hooks the change handlers. Assigning WizardPage adds
 * the image views, copies the page's values into the controls, and removes the rows and sections
 * the page's Has* flags turn off. From then on each edit or toggle is written straight back to the
 * page, and the recomputed identifiers are read back into the labels. A nested image view draws
 * the page's app icon label over the preview picture. Because every handler dereferences
 * wizardPage, WizardPage has to be assigned before the user can edit anything.
 */
using System;
using System.ComponentModel;
using Gdk;
using Gtk;
using MonoDevelop.Components;
using MonoDevelop.Core;
using MonoDevelop.Ide;
using MonoDevelop.Ide.Gui.Styles;
using Pango;
using Xwt.Drawing;
using Image = Xwt.Drawing.Image;

namespace ValvaVik.Forms
{
	/// <summary>
	/// Gtk.Bin that implements the configuration view backend, holding one child (mainHBox) built
	/// in Build; it owns the images and tooltips it creates and releases them in Dispose.
	/// </summary>
	[ToolboxItem (true)]
	internal class GtkXamarinFormsProjectConfigurationWidget : Gtk.Bin, IXamarinFormsProjectConfigurationViewBackend
	{
		/// <summary>
		/// Created only when WizardPage is assigned, so it stays null until then;
		/// AppNameTextBoxChanged and LoadWizardPageInfo both use it.
		/// </summary>
		DeviceLargeBackgroundImageView backgroundImageView;

		/// <summary>
		/// The single model every handler reads from and writes to; null until the WizardPage
		/// setter runs.
		/// </summary>
		XamarinFormsProjectTemplateWizardPage wizardPage;

		/// <summary>
		/// One colour shared by the left border, the top, table and bottom event boxes, the preview
		/// box and every info-icon event box, so the whole left pane reads as one surface.
		/// </summary>
		Gdk.Color backgroundColor = NewProjectDialog.ProjectConfigurationLeftHandBackgroundColor.ToGdkColor();

		/// <summary>
		/// Loaded in the constructor, which runs before WizardPage can be set, so
		/// CreateDeviceImageWidgets always finds these images in place; all three are released in
		/// Dispose.
		/// </summary>
		Image backgroundImage;

		Image androidImage;
		Image iOSImage;
		/// <summary>
		/// Only created for the rows that survive trimming: Android when the page has
		/// cross-platform identifiers, iOS when it has iOS.
		/// </summary>
		ImageView androidImageView;
		ImageView iOSImageView;

		/// <summary>
		/// Kept in fields only so Dispose can release them; each one wraps one of the info event
		/// boxes built in Build.
		/// </summary>
		EventBoxTooltip identifierTooltip;
		EventBoxTooltip portableLibraryTooltip;
		EventBoxTooltip sharedLibraryTooltip;

		/// <summary>
		/// The widgets from here down are created and packed by Build and then referenced by the
		/// trimming methods and the handlers.
		/// </summary>
		HBox mainHBox;
		EventBox leftBorderEventBox;
		VBox configurationVBox;
		EventBox configurationTopEventBox;
		EventBox configurationTableEventBox;
		Table configurationTable;
		HBox androidHBox;
		VBox androidImageVBox;
		Label generatedAndroidIdentifierLabel;
		Label appNameLabel;
		Entry appNameTextBox;
		HBox iOSHBox;
		VBox iOSImageVBox;
		Label generatedIOSIdentifierLabel;
		EventBox organizationInfoEventBox;
		Label organizationLabel;
		Entry organizationTextBox;
		Label paddingLabelSharedCode;
		Label paddingLabelTargetPlatforms;
		Label paddingLabelXaml;
		Label sharedCodeLabel;
		DrawingArea sharedCodeSeparator;
		VBox sharedCodeVBox;
		HBox usePortableClassLibraryHBox;
		RadioButton portableClassLibraryRadioButton;
		VBox usePortableLibraryInfoVBox;
		Label usePortableLibraryInfoIconPaddingLabel;
		EventBox usePortableLibraryInfoEventBox;
		HBox useSharedLibraryHBox;
		RadioButton sharedProjectRadioButton;
		VBox useSharedLibraryInfoVBox;
		Label useSharedLibraryInfoIconPaddingLabel;
		EventBox useSharedLibraryInfoEventBox;
		CheckButton xamlCheckButton;
		Label targetPlatformsLabel;
		DrawingArea targetPlatformsSeparator;
		VBox targetPlatformsVBox;
		CheckButton androidCheckButton;
		CheckButton iOSCheckButton;
		EventBox configurationBottomEventBox;
		EventBox deviceLargeImageEventBox;
		VBox deviceLargeImageVBox;

		/// <summary>
		/// Needs no arguments; the widget is usable as a container immediately, but it is only
		/// populated for a page once WizardPage is assigned.
		/// </summary>
		public GtkXamarinFormsProjectConfigurationWidget ()
		{
			// Must come first, because every statement after it touches widgets that Build
			// creates.
			Build ();

			// On Mac the two section labels move from the Yalign of 1 set in Build to 0.8, and the
			// padding above each info icon grows from 1 to 2 pixels, which shifts the icon down to
			// line up with its radio button.
			if (Platform.IsMac) {
				targetPlatformsLabel.Yalign = .8f;
				sharedCodeLabel.Yalign = .8f;
				usePortableLibraryInfoIconPaddingLabel.HeightRequest = 2;
				useSharedLibraryInfoIconPaddingLabel.HeightRequest = 2;
			}

			// Images are loaded here so they exist before the WizardPage setter packs them; the
			// tooltips need the info event boxes that Build created.
			LoadDeviceImages ();
			AddInfoImagesAndTooltips ();

			// The separators are 1-pixel-high drawing areas, so their background colour is the
			// line the user sees.
			Gdk.Color separatorColor = NewProjectDialog.ProjectConfigurationSeparatorColor.ToGdkColor ();
			targetPlatformsSeparator.ModifyBg (StateType.Normal, separatorColor);
			sharedCodeSeparator.ModifyBg (StateType.Normal, separatorColor);

			// Set background colour.
			leftBorderEventBox.ModifyBg (StateType.Normal, backgroundColor);
			configurationTopEventBox.ModifyBg (StateType.Normal, backgroundColor);
			configurationTableEventBox.ModifyBg (StateType.Normal, backgroundColor);
			configurationBottomEventBox.ModifyBg (StateType.Normal, backgroundColor);
			deviceLargeImageEventBox.ModifyBg (StateType.Normal, backgroundColor);

			// Register event handlers.
			appNameTextBox.TextInserted += AppNameTextInserted;
			// These handlers assume wizardPage is set; they are wired now, but they only do
			// meaningful work once the WizardPage setter has run.
			appNameTextBox.Changed += AppNameTextBoxChanged;
			organizationTextBox.Changed += OrganizationTextBoxChanged;
			androidCheckButton.Toggled += AndroidCheckButtonToggled;
			iOSCheckButton.Toggled += IOSCheckButtonToggled;
			sharedProjectRadioButton.Toggled += SharedProjectRadioButtonToggled;
			xamlCheckButton.Toggled += XamlCheckButtonToggled;
			portableClassLibraryRadioButton.Toggled += PortableClassLibraryRadioButtonToggled;

			// Pressing Enter in either entry activates the dialog's default button instead of
			// being swallowed by the entry.
			appNameTextBox.ActivatesDefault = true;
			organizationTextBox.ActivatesDefault = true;

			// Pasting multi-line text keeps only the first line; AppNameTextInserted additionally
			// strips carriage returns.
			appNameTextBox.TruncateMultiline = true;
			organizationTextBox.TruncateMultiline = true;

			// The identifier labels show values the page computes from the app name and
			// organization, so they are greyed out to mark them as read-only output.
			generatedAndroidIdentifierLabel.Sensitive = false;
			generatedIOSIdentifierLabel.Sensitive = false;
		}

		/// <summary>
		/// WithAlpha(0.5f) makes the two platform icons half transparent next to the identifier
		/// labels; the preview image keeps full opacity.
		/// </summary>
		void LoadDeviceImages ()
		{
			backgroundImage = Image.FromResource ("preview-xamarinforms.png");

			androidImage = Image.FromResource ("platform-android-16.png").WithAlpha (0.5f);
			iOSImage = Image.FromResource ("platform-ios-16.png").WithAlpha (0.5f);
		}

		/// <summary>
		/// Each call puts an info icon into one of the three info event boxes and attaches hover
		/// text to it; the strings are passed through GettextCatalog for translation.
		/// </summary>
		void AddInfoImagesAndTooltips()
		{
			identifierTooltip = CreateTooltip(organizationInfoEventBox, GettextCatalog.GetString(
@"This is the organization identifier that will be used to generate the unique identifier for your app. The identifier is typically of the form 'com.yourcompanyname.productname'.

For Android it will be the package name and will uniquely identify your app in the Google Play Store.

For iOS it will be the bundle identifier and will be used by Apple to identify your app."));

			portableLibraryTooltip = CreateTooltip(usePortableLibraryInfoEventBox, GettextCatalog.GetString(
@"A Portable Class Library targets specific profiles that support a known set of classes and features.

A good solution if you plan to share the resulting assembly with other developers."));

			sharedLibraryTooltip = CreateTooltip(useSharedLibraryInfoEventBox, GettextCatalog.GetString(
@"A Shared Library will use a single set of files and offers a quick and simple way in which to share code within a solution and generally employs conditional compilation directives to specify code paths for various platforms that will use it.

A good solution for app developers writing code that is only intended for sharing in their app (and not distributing to other developers)."));
		}

		/// <summary>
		/// Gives the event box the pane's background, puts a menu-sized information icon inside it,
		/// and wraps the box in an EventBoxTooltip with Information severity that carries the text.
		/// </summary>
		EventBoxTooltip CreateTooltip (EventBox eventBox, string tooltipText)
		{
			Image infoIcon = ImageService.GetIcon ("md-information", IconSize.Menu);

			eventBox.ModifyBg (StateType.Normal, backgroundColor);
			eventBox.Add (new ImageView (infoIcon));
			// Build has already run ShowAll, so a child added afterwards would stay hidden unless
			// it is shown here.
			eventBox.ShowAll ();

			return new EventBoxTooltip(eventBox) {
				ToolTip = GettextCatalog.GetString(tooltipText),
				Severity = MonoDevelop.Ide.Tasks.TaskSeverity.Information,
			};
		}

		/// <summary>
		/// Assigning the page drives the whole per-page setup; reading it just returns the stored
		/// reference.
		/// </summary>
		public XamarinFormsProjectTemplateWizardPage WizardPage
		{
			get
			{
				return wizardPage;
			}

			set
			{
				wizardPage = value;

				// The order matters: the image views must exist before LoadWizardPageInfo hands
				// the page to the preview, and the controls are filled in before the trimming
				// steps dispose the widgets that are not needed.
				CreateDeviceImageWidgets ();
				LoadWizardPageInfo ();
				CrossPlatIdentifiersWidgets ();
				TargetPlatformWidgets ();
				SharedCodeWidgets ();
			}
		}

		/// <summary>
		/// Packs the preview view so it expands to fill the preview box, aligned bottom-right, and
		/// adds a platform icon to each identifier row that CrossPlatIdentifiersWidgets will keep.
		/// </summary>
		void CreateDeviceImageWidgets ()
		{
			backgroundImageView = new DeviceLargeBackgroundImageView ();
			backgroundImageView.Xalign = 1;
			backgroundImageView.Yalign = 1;
			backgroundImageView.Image = backgroundImage;
			deviceLargeImageVBox.PackStart (backgroundImageView, true, true, 0);

			// Without cross-platform identifiers the Android row is removed later, so no Android
			// icon is made for it.
			if (wizardPage.HasCrossPlatIdentifiers) {
				androidImageView = new ImageView ();
				androidImageView.Xalign = 0;
				androidImageView.Image = androidImage;
				androidImageVBox.PackStart (androidImageView, false, false, 0);
			}

			if (wizardPage.HasIOS) {
				iOSImageView = new ImageView ();
				iOSImageView.Xalign = 0;
				iOSImageView.Image = iOSImage;
				iOSImageVBox.PackStart (iOSImageView, false, false, 0);
			}
		}

		/// <summary>
		/// Setting Active or Text here can raise the Toggled and Changed handlers, which write the
		/// same values straight back into the page; this works only because wizardPage was assigned
		/// before this runs.
		/// </summary>
		void LoadWizardPageInfo()
		{
			// Set the widget contents.
			backgroundImageView.WizardPage = wizardPage;
			organizationTextBox.Text = wizardPage.OrganizationIdentifier;
			iOSCheckButton.Active = wizardPage.IsIOSTargetPlatformChecked;
			iOSCheckButton.Sensitive = wizardPage.IsIOSTargetPlatformEnabled;
			androidCheckButton.Active = wizardPage.IsAndroidTargetPlatformChecked;
			androidCheckButton.Sensitive = wizardPage.IsAndroidTargetPlatformEnabled;
			sharedProjectRadioButton.Active = wizardPage.IsSharedProjectSelected;
			portableClassLibraryRadioButton.Active = wizardPage.IsPortableClassLibrarySelected;
			xamlCheckButton.Active = wizardPage.IsXamlSelected;
		}

		/// <summary>
		/// Collapses the two identifier rows into one labelled row when the page does not need
		/// both. Without cross-platform identifiers the Android row (table row 2) goes and the iOS
		/// row gets a "Bundle Identifier:" caption; with them but without iOS, the iOS row (row 3)
		/// goes and the Android row gets "Package Name:".
		/// </summary>
		void CrossPlatIdentifiersWidgets ()
		{
			if (!wizardPage.HasCrossPlatIdentifiers) {
				RemoveWidget (androidHBox);
				// The caption is attached in column 0 of row 3, beside the iOS identifier that
				// stays in column 1 of the same row.
				configurationTable.Attach (CreateLabel ("Bundle Identifier:"), 0, 1, 3, 4, AttachOptions.Fill, AttachOptions.Fill, 5, 0);
				return;
			}
			
			if (!wizardPage.HasIOS) {
				RemoveWidget (iOSHBox);
				// Here the caption is attached in column 0 of row 2, beside the remaining Android
				// identifier.
				configurationTable.Attach (CreateLabel ("Package Name:"), 0, 1, 2, 3, AttachOptions.Fill, AttachOptions.Fill, 5, 0);
			}
		}

		/// <summary>
		/// With no target platforms the whole section is removed: separator (row 4), label and
		/// check boxes (row 5) and padding (row 6). Without iOS only the iOS check box goes, and
		/// the label is reworded to the singular.
		/// </summary>
		void TargetPlatformWidgets ()
		{
			if (!wizardPage.HasTargetPlatform) {
				RemoveWidget (targetPlatformsVBox);
				RemoveWidget (targetPlatformsLabel);
				RemoveWidget (targetPlatformsSeparator);
				RemoveWidget (paddingLabelTargetPlatforms);
				return;
			}

			if (!wizardPage.HasIOS)
			{
				// The iOS check box belongs to targetPlatformsVBox, not to the table, so it cannot
				// go through RemoveWidget, whose table lookup only works for direct table
				// children.
				targetPlatformsVBox.Remove (iOSCheckButton);
				iOSCheckButton.Dispose ();
				targetPlatformsLabel.Text = "Target Platform:";
				targetPlatformsLabel.Ypad = 4;
				// The padding label removed next is what held column 0 at 132 pixels, so its width
				// is copied onto the label first to keep the column from shrinking.
				targetPlatformsLabel.WidthRequest = paddingLabelTargetPlatforms.WidthRequest;
				RemoveWidget (paddingLabelTargetPlatforms);
			}
		}

		/// <summary>
		/// The two checks are independent: a page can drop the shared-code section and still keep
		/// the XAML option, or the reverse.
		/// </summary>
		void SharedCodeWidgets ()
		{
			if (!wizardPage.HasSharedCode) {
				RemoveWidget (sharedCodeVBox);
				RemoveWidget (sharedCodeLabel);
				RemoveWidget (sharedCodeSeparator);
				RemoveWidget (paddingLabelSharedCode);
			}

			if (!wizardPage.HasXaml) {
				RemoveWidget (xamlCheckButton);
				RemoveWidget (paddingLabelXaml);
			}
		}

		/// <summary>
		/// If the inserted text contains a carriage return, every carriage return is stripped from
		/// the entry's text; any other text is left unchanged.
		/// </summary>
		void AppNameTextInserted(object o, TextInsertedArgs args)
		{
			// Prevent users from pasting in app names with returns in them.
			if (args.Text.IndexOf ('\r') >= 0) {
				var entryInstance = o as Entry;
				entryInstance.Text = entryInstance.Text.Replace ("\r", string.Empty);
			}
		}

		/// <summary>
		/// Writes the name into the page, reads back both generated identifiers, and asks the
		/// preview to repaint so its overlaid label follows the name.
		/// </summary>
		void AppNameTextBoxChanged (object sender, EventArgs e)
		{
			// Update generated identifier labels.
			wizardPage.AppName = appNameTextBox.Text;
			generatedAndroidIdentifierLabel.Text = wizardPage.AndroidIdentifier;
			generatedIOSIdentifierLabel.Text = wizardPage.IOSIdentifier;
			
			// QueueDraw is only requested once the widget is realized, so a Changed event raised
			// before the widget is on screen skips the repaint.
			if (IsRealized)
				backgroundImageView.QueueDraw ();
		}

		// Set focus on application name entry.
		protected override void OnFocusGrabbed ()
		{
			appNameTextBox.GrabFocus ();
		}

		/// <summary>
		/// Same round trip as the app name, but the preview does not need to repaint because the
		/// organization is not part of its overlay.
		/// </summary>
		void OrganizationTextBoxChanged (object sender, EventArgs e)
		{
			wizardPage.OrganizationIdentifier = organizationTextBox.Text;

			// Update generated identifier labels.
			generatedAndroidIdentifierLabel.Text = wizardPage.AndroidIdentifier;
			generatedIOSIdentifierLabel.Text = wizardPage.IOSIdentifier;
		}

		/// <summary>
		/// Each toggle handler copies only the Active state of its own control into the matching
		/// page property and does nothing else.
		/// </summary>
		void AndroidCheckButtonToggled (object sender, EventArgs e)
		{
			wizardPage.IsAndroidTargetPlatformChecked = androidCheckButton.Active;
		}

		void IOSCheckButtonToggled (object sender, EventArgs e)
		{
			wizardPage.IsIOSTargetPlatformChecked = iOSCheckButton.Active;
		}

		/// <summary>
		/// The two radio buttons share a group, so switching between them raises Toggled on both,
		/// and both handlers run, one writing true and the other false.
		/// </summary>
		void SharedProjectRadioButtonToggled (object sender, EventArgs e)
		{
			wizardPage.IsSharedProjectSelected = sharedProjectRadioButton.Active;
		}

		void PortableClassLibraryRadioButtonToggled (object sender, EventArgs e)
		{
			wizardPage.IsPortableClassLibrarySelected = portableClassLibraryRadioButton.Active;
		}

		void XamlCheckButtonToggled (object sender, EventArgs e)
		{
			wizardPage.IsXamlSelected = xamlCheckButton.Active;
		}

		#region Overrides.

		/// <summary>
		/// Releases the images and tooltips this widget created, then lets Gtk.Bin dispose itself
		/// and its children.
		/// </summary>
		public override void Dispose ()
		{
			Dispose (backgroundImage);
			
			Dispose (identifierTooltip);
			Dispose (portableLibraryTooltip);
			Dispose (sharedLibraryTooltip);
			Dispose (androidImage);
			Dispose (iOSImage);
			base.Dispose ();
		}

		/// <summary>
		/// Skips null references, so Dispose does not depend on every field having been assigned.
		/// </summary>
		void Dispose (IDisposable disposable)
		{
			if (disposable != null)
				disposable.Dispose ();
		}

		#endregion

		/// <summary>
		/// Compares Platform.OSVersion against MacSystemInformation.Yosemite and returns true when
		/// it is equal or greater.
		/// </summary>
		bool IsYosemiteOrHigher()
		{
			return Platform.OSVersion >= MacSystemInformation.Yosemite;
		}

		/// <summary>
		/// Builds a right-aligned, 27-pixel-high caption for column 0 of an identifier row.
		/// </summary>
		static Widget CreateLabel (string text)
		{
			var label = new Label (text) {
				UseUnderline = true,
				HeightRequest = 27,
			};

			label.Xalign = 1;
			// Build's ShowAll has already run when this label is attached, so it must be shown
			// explicitly or it would never appear.
			label.Show ();
			return label;
		}

		/// <summary>
		/// Removes a direct child of configurationTable and disposes it, first zeroing the spacing
		/// after the row it starts on so the removed row leaves no gap.
		/// </summary>
		void RemoveWidget (Widget widget)
		{
			// The table indexer only yields a TableChild for widgets in this table; passing a
			// widget packed elsewhere, such as the iOS check box, is not supported.
			var widgetTableChild = (Table.TableChild)configurationTable [widget];
			// With RowSpacing 7, an emptied row would still leave 7 pixels; setting that row's
			// spacing to 0 removes them. For example, removing androidHBox (TopAttach 2) zeroes
			// the spacing after row 2.
			configurationTable.SetRowSpacing (widgetTableChild.TopAttach, 0);
			configurationTable.Remove (widget);
			widget.Dispose ();
		}

		/// <summary>
		/// Creates the whole widget tree in code: a 30-pixel left border, a 440-pixel configuration
		/// column holding the table between two event boxes, and the preview box on the right.
		/// </summary>
		protected virtual void Build ()
		{
			// Stetic initialisation has to happen before any child is added to this Bin.
			Stetic.Gui.Initialize (this);
			Stetic.BinContainer.Attach (this);
			Name = "ValvaVik.Forms.GtkXamarinFormsProjectConfigurationWidget";

			mainHBox = new HBox ();
			mainHBox.Name = "mainHBox";

			leftBorderEventBox = new EventBox ();
			leftBorderEventBox.WidthRequest = 30;
			leftBorderEventBox.Name = "leftBorderEventBox";
			mainHBox.Add (leftBorderEventBox);
			var leftBorderChild = (Box.BoxChild)mainHBox [leftBorderEventBox];
			leftBorderChild.Position = 0;
			leftBorderChild.Expand = false;

			configurationVBox = new VBox ();
			configurationVBox.WidthRequest = 440;
			configurationVBox.Name = "configurationVBox";

			configurationTopEventBox = new EventBox ();
			configurationTopEventBox.Name = "configurationTopEventBox";
			configurationVBox.Add (configurationTopEventBox);
			((Box.BoxChild)configurationVBox [configurationTopEventBox]).Position = 0;

			configurationTableEventBox = new EventBox ();
			configurationTableEventBox.Name = "configurationTableEventBox";

			// Row map of the 12 x 3 grid: 0 app name, 1 organization with info icon in column 2, 2
			// Android identifier, 3 iOS identifier, 4 separator, 5–6 target platforms, 7
			// separator, 8–9 shared code, 10 XAML padding, 11 XAML check box.
			configurationTable = new Table (12, 3, false);
			configurationTable.Name = "configurationTable";
			configurationTable.RowSpacing = 7;
			configurationTable.ColumnSpacing = 6;

			// Android identifier row.
			androidHBox = new HBox ();
			androidHBox.Name = "androidHBox";

			androidImageVBox = new VBox ();
			androidImageVBox.Name = "androidImageVBox";
			androidHBox.Add (androidImageVBox);
			var androidImageChild = (Box.BoxChild)androidHBox [androidImageVBox];
			androidImageChild.Position = 0;
			androidImageChild.Expand = false;

			generatedAndroidIdentifierLabel = new Label ();
			generatedAndroidIdentifierLabel.Name = "generatedAndroidIdentifierLabel";
			generatedAndroidIdentifierLabel.Xpad = 5;
			generatedAndroidIdentifierLabel.Xalign = 0;
			// Initial text only; AppNameTextBoxChanged and OrganizationTextBoxChanged overwrite it
			// with the page's computed identifier.
			generatedAndroidIdentifierLabel.LabelProp = Mono.Unix.Catalog.GetString ("com.xamarin.android");
			generatedAndroidIdentifierLabel.Ellipsize = EllipsizeMode.End;
			androidHBox.Add (generatedAndroidIdentifierLabel);
			((Box.BoxChild)androidHBox [generatedAndroidIdentifierLabel]).Position = 1;

			configurationTable.Add (androidHBox);
			var androidHBoxChild = (Table.TableChild)configurationTable [androidHBox];
			androidHBoxChild.TopAttach = 2;
			androidHBoxChild.BottomAttach = 3;
			androidHBoxChild.LeftAttach = 1;
			androidHBoxChild.RightAttach = 2;
			androidHBoxChild.XOptions = AttachOptions.Fill;
			androidHBoxChild.YOptions = AttachOptions.Fill;

			// App name row.
			appNameLabel = new Label ();
			// No attach values are set for this label, so it keeps the cell Table.Add gives by
			// default, column 0 row 0; the entry below takes columns 1–2 of the same row.
			appNameLabel.Name = "appNameLabel";
			appNameLabel.Xpad = 5;
			appNameLabel.Xalign = 1;
			appNameLabel.LabelProp = Mono.Unix.Catalog.GetString ("App Name:");
			appNameLabel.Justify = Justification.Right;
			configurationTable.Add (appNameLabel);
			var appNameLabelChild = (Table.TableChild)configurationTable [appNameLabel];
			appNameLabelChild.XOptions = AttachOptions.Fill;
			appNameLabelChild.YOptions = AttachOptions.Fill;

			appNameTextBox = new Entry ();
			appNameTextBox.CanFocus = true;
			appNameTextBox.Name = "appNameTextBox";
			appNameTextBox.IsEditable = true;
			appNameTextBox.InvisibleChar = '●';
			configurationTable.Add (appNameTextBox);
			var appNameTextBoxChild = (Table.TableChild)configurationTable [appNameTextBox];
			appNameTextBoxChild.LeftAttach = 1;
			appNameTextBoxChild.RightAttach = 2;
			appNameTextBoxChild.YOptions = AttachOptions.Fill;

			// iOS identifier row.
			iOSHBox = new HBox ();
			iOSHBox.Name = "iOSHBox";

			iOSImageVBox = new VBox ();
			iOSImageVBox.Name = "iOSImageVBox";
			iOSHBox.Add (iOSImageVBox);
			var iOSImageChild = (Box.BoxChild)iOSHBox [iOSImageVBox];
			iOSImageChild.Position = 0;
			iOSImageChild.Expand = false;

			generatedIOSIdentifierLabel = new Label ();
			generatedIOSIdentifierLabel.Name = "generatedIOSIdentifierLabel";
			generatedIOSIdentifierLabel.Xpad = 5;
			generatedIOSIdentifierLabel.Xalign = 0;
			generatedIOSIdentifierLabel.LabelProp = Mono.Unix.Catalog.GetString ("com.xamarin.ios");
			generatedIOSIdentifierLabel.Ellipsize = EllipsizeMode.End;
			iOSHBox.Add (generatedIOSIdentifierLabel);
			((Box.BoxChild)iOSHBox [generatedIOSIdentifierLabel]).Position = 1;

			configurationTable.Add (iOSHBox);
			var iOSHBoxChild = (Table.TableChild)configurationTable [iOSHBox];
			iOSHBoxChild.TopAttach = 3;
			iOSHBoxChild.BottomAttach = 4;
			iOSHBoxChild.LeftAttach = 1;
			iOSHBoxChild.RightAttach = 2;
			iOSHBoxChild.XOptions = AttachOptions.Fill;
			iOSHBoxChild.YOptions = AttachOptions.Fill;

			// Organization identifier row.
			organizationInfoEventBox = new EventBox ();
			organizationInfoEventBox.WidthRequest = 16;
			organizationInfoEventBox.HeightRequest = 16;
			organizationInfoEventBox.Name = "organizationInfoEventBox";
			// The event box does not paint a window of its own, so the table background shows
			// through while it still collects the pointer events the tooltip needs.
			organizationInfoEventBox.VisibleWindow = false;
			configurationTable.Add (organizationInfoEventBox);
			var organizationInfoChild = (Table.TableChild)configurationTable [organizationInfoEventBox];
			organizationInfoChild.TopAttach = 1;
			organizationInfoChild.BottomAttach = 2;
			organizationInfoChild.LeftAttach = 2;
			organizationInfoChild.RightAttach = 3;
			// Shrink keeps the info cell at the icon's 16 x 16 size instead of stretching it to
			// fill column 2.
			organizationInfoChild.XOptions = AttachOptions.Shrink;
			organizationInfoChild.YOptions = AttachOptions.Shrink;

			organizationLabel = new Label ();
			organizationLabel.Name = "organizationLabel";
			organizationLabel.Xpad = 5;
			organizationLabel.Xalign = 1;
			organizationLabel.LabelProp = Mono.Unix.Catalog.GetString ("Organization Identifier:");
			organizationLabel.Justify = Justification.Right;
			configurationTable.Add (organizationLabel);
			var organizationLabelChild = (Table.TableChild)configurationTable [organizationLabel];
			organizationLabelChild.TopAttach = 1;
			organizationLabelChild.BottomAttach = 2;
			organizationLabelChild.XOptions = AttachOptions.Fill;
			organizationLabelChild.YOptions = AttachOptions.Fill;

			organizationTextBox = new Entry ();
			organizationTextBox.CanFocus = true;
			organizationTextBox.Name = "organizationTextBox";
			organizationTextBox.IsEditable = true;
			organizationTextBox.InvisibleChar = '●';
			configurationTable.Add (organizationTextBox);
			var organizationTextBoxChild = (Table.TableChild)configurationTable [organizationTextBox];
			organizationTextBoxChild.TopAttach = 1;
			organizationTextBoxChild.BottomAttach = 2;
			organizationTextBoxChild.LeftAttach = 1;
			organizationTextBoxChild.RightAttach = 2;
			organizationTextBoxChild.XOptions = AttachOptions.Fill;
			organizationTextBoxChild.YOptions = AttachOptions.Fill;

			// Padding labels.
			paddingLabelSharedCode = new Label ();
			// The three padding labels carry no text; their width request is what keeps column 0
			// at least 132 pixels wide, so the captions stay aligned whichever sections survive.
			paddingLabelSharedCode.WidthRequest = 132;
			paddingLabelSharedCode.Name = "paddingLabelSharedCode";
			paddingLabelSharedCode.Justify = Justification.Right;
			configurationTable.Add (paddingLabelSharedCode);
			var paddingSharedCodeChild = (Table.TableChild)configurationTable [paddingLabelSharedCode];
			paddingSharedCodeChild.TopAttach = 9;
			paddingSharedCodeChild.BottomAttach = 10;
			paddingSharedCodeChild.XOptions = AttachOptions.Fill;
			paddingSharedCodeChild.YOptions = AttachOptions.Fill;

			paddingLabelTargetPlatforms = new Label ();
			paddingLabelTargetPlatforms.WidthRequest = 132;
			paddingLabelTargetPlatforms.Name = "paddingLabelTargetPlatforms";
			paddingLabelTargetPlatforms.Justify = Justification.Right;
			configurationTable.Add (paddingLabelTargetPlatforms);
			var paddingTargetPlatformsChild = (Table.TableChild)configurationTable [paddingLabelTargetPlatforms];
			paddingTargetPlatformsChild.TopAttach = 6;
			paddingTargetPlatformsChild.BottomAttach = 7;
			paddingTargetPlatformsChild.XOptions = AttachOptions.Fill;
			paddingTargetPlatformsChild.YOptions = AttachOptions.Fill;

			paddingLabelXaml = new Label ();
			paddingLabelXaml.WidthRequest = 132;
			// Adds a 5-pixel gap in row 10 between the shared-code options and the XAML check box.
			paddingLabelXaml.HeightRequest = 5;
			paddingLabelXaml.Name = "paddingLabelXaml";
			paddingLabelXaml.Justify = Justification.Right;
			configurationTable.Add (paddingLabelXaml);
			var paddingXamlChild = (Table.TableChild)configurationTable [paddingLabelXaml];
			paddingXamlChild.TopAttach = 10;
			paddingXamlChild.BottomAttach = 11;
			paddingXamlChild.XOptions = AttachOptions.Fill;
			paddingXamlChild.YOptions = AttachOptions.Fill;

			// Shared code section.
			sharedCodeLabel = new Label ();
			sharedCodeLabel.Name = "sharedCodeLabel";
			sharedCodeLabel.Xpad = 5;
			sharedCodeLabel.Xalign = 1;
			sharedCodeLabel.Yalign = 1;
			sharedCodeLabel.LabelProp = Mono.Unix.Catalog.GetString ("Shared Code:");
			sharedCodeLabel.Justify = Justification.Right;
			configurationTable.Add (sharedCodeLabel);
			var sharedCodeLabelChild = (Table.TableChild)configurationTable [sharedCodeLabel];
			sharedCodeLabelChild.TopAttach = 8;
			sharedCodeLabelChild.BottomAttach = 9;
			sharedCodeLabelChild.XOptions = AttachOptions.Fill;
			sharedCodeLabelChild.YOptions = AttachOptions.Fill;

			sharedCodeSeparator = new DrawingArea ();
			sharedCodeSeparator.HeightRequest = 1;
			sharedCodeSeparator.Name = "sharedCodeSeparator";
			configurationTable.Add (sharedCodeSeparator);
			var sharedCodeSeparatorChild = (Table.TableChild)configurationTable [sharedCodeSeparator];
			sharedCodeSeparatorChild.TopAttach = 7;
			sharedCodeSeparatorChild.BottomAttach = 8;
			sharedCodeSeparatorChild.RightAttach = 3;
			// YOptions 0 stops the row from stretching the separator, so it stays 1 pixel high,
			// with 10 pixels of padding above and below.
			sharedCodeSeparatorChild.YPadding = 10;
			sharedCodeSeparatorChild.XOptions = AttachOptions.Fill;
			sharedCodeSeparatorChild.YOptions = 0;

			sharedCodeVBox = new VBox ();
			sharedCodeVBox.Name = "sharedCodeVBox";

			usePortableClassLibraryHBox = new HBox ();
			usePortableClassLibraryHBox.Name = "usePortableClassLibraryHBox";

			portableClassLibraryRadioButton = new RadioButton (Mono.Unix.Catalog.GetString ("Use Portable Class Library"));
			portableClassLibraryRadioButton.CanFocus = true;
			portableClassLibraryRadioButton.Name = "portableClassLibraryRadioButton";
			portableClassLibraryRadioButton.DrawIndicator = true;
			portableClassLibraryRadioButton.UseUnderline = true;
			// Starts a new radio group; the shared-library button joins it below, so exactly one
			// of the two can be active.
			portableClassLibraryRadioButton.Group = new GLib.SList (IntPtr.Zero);
			usePortableClassLibraryHBox.Add (portableClassLibraryRadioButton);
			((Box.BoxChild)usePortableClassLibraryHBox [portableClassLibraryRadioButton]).Position = 0;

			usePortableLibraryInfoVBox = new VBox ();
			usePortableLibraryInfoVBox.Name = "usePortableLibraryInfoVBox";

			// This 1-pixel label sits above the info icon in its VBox and nudges it down beside
			// the radio button; the constructor raises it to 2 pixels on Mac.
			usePortableLibraryInfoIconPaddingLabel = new Label ();
			usePortableLibraryInfoIconPaddingLabel.HeightRequest = 1;
			usePortableLibraryInfoIconPaddingLabel.Name = "usePortableLibraryInfoIconPaddingLabel";
			usePortableLibraryInfoVBox.Add (usePortableLibraryInfoIconPaddingLabel);
			var portableInfoPaddingChild = (Box.BoxChild)usePortableLibraryInfoVBox [usePortableLibraryInfoIconPaddingLabel];
			portableInfoPaddingChild.Position = 0;
			portableInfoPaddingChild.Expand = false;
			portableInfoPaddingChild.Fill = false;

			usePortableLibraryInfoEventBox = new EventBox ();
			usePortableLibraryInfoEventBox.WidthRequest = 16;
			usePortableLibraryInfoEventBox.HeightRequest = 16;
			usePortableLibraryInfoEventBox.Name = "usePortableLibraryInfoEventBox";
			usePortableLibraryInfoEventBox.VisibleWindow = false;
			usePortableLibraryInfoVBox.Add (usePortableLibraryInfoEventBox);
			((Box.BoxChild)usePortableLibraryInfoVBox [usePortableLibraryInfoEventBox]).Position = 1;

			usePortableClassLibraryHBox.Add (usePortableLibraryInfoVBox);
			var portableInfoVBoxChild = (Box.BoxChild)usePortableClassLibraryHBox [usePortableLibraryInfoVBox];
			portableInfoVBoxChild.Position = 1;
			portableInfoVBoxChild.Expand = false;

			sharedCodeVBox.Add (usePortableClassLibraryHBox);
			var portableHBoxChild = (Box.BoxChild)sharedCodeVBox [usePortableClassLibraryHBox];
			portableHBoxChild.Position = 0;
			portableHBoxChild.Expand = false;
			portableHBoxChild.Fill = false;
			portableHBoxChild.Padding = 1;

			useSharedLibraryHBox = new HBox ();
			useSharedLibraryHBox.Name = "useSharedLibraryHBox";

			sharedProjectRadioButton = new RadioButton (Mono.Unix.Catalog.GetString ("Use Shared Library"));
			sharedProjectRadioButton.CanFocus = true;
			sharedProjectRadioButton.Name = "sharedProjectRadioButton";
			sharedProjectRadioButton.DrawIndicator = true;
			sharedProjectRadioButton.UseUnderline = true;
			// Joining the first button's group is what makes the two buttons mutually exclusive.
			sharedProjectRadioButton.Group = portableClassLibraryRadioButton.Group;
			useSharedLibraryHBox.Add (sharedProjectRadioButton);
			((Box.BoxChild)useSharedLibraryHBox [sharedProjectRadioButton]).Position = 0;

			useSharedLibraryInfoVBox = new VBox ();
			useSharedLibraryInfoVBox.Name = "useSharedLibraryInfoVBox";

			useSharedLibraryInfoIconPaddingLabel = new Label ();
			useSharedLibraryInfoIconPaddingLabel.HeightRequest = 1;
			useSharedLibraryInfoIconPaddingLabel.Name = "useSharedLibraryInfoIconPaddingLabel";
			useSharedLibraryInfoVBox.Add (useSharedLibraryInfoIconPaddingLabel);
			var sharedInfoPaddingChild = (Box.BoxChild)useSharedLibraryInfoVBox [useSharedLibraryInfoIconPaddingLabel];
			sharedInfoPaddingChild.Position = 0;
			sharedInfoPaddingChild.Expand = false;
			sharedInfoPaddingChild.Fill = false;

			useSharedLibraryInfoEventBox = new EventBox ();
			useSharedLibraryInfoEventBox.WidthRequest = 16;
			useSharedLibraryInfoEventBox.HeightRequest = 16;
			useSharedLibraryInfoEventBox.Name = "useSharedLibraryInfoEventBox";
			useSharedLibraryInfoEventBox.VisibleWindow = false;
			useSharedLibraryInfoVBox.Add (useSharedLibraryInfoEventBox);
			((Box.BoxChild)useSharedLibraryInfoVBox [useSharedLibraryInfoEventBox]).Position = 1;

			useSharedLibraryHBox.Add (useSharedLibraryInfoVBox);
			var sharedInfoVBoxChild = (Box.BoxChild)useSharedLibraryHBox [useSharedLibraryInfoVBox];
			sharedInfoVBoxChild.Position = 1;
			sharedInfoVBoxChild.Expand = false;

			sharedCodeVBox.Add (useSharedLibraryHBox);
			var sharedHBoxChild = (Box.BoxChild)sharedCodeVBox [useSharedLibraryHBox];
			sharedHBoxChild.Position = 1;
			sharedHBoxChild.Expand = false;
			sharedHBoxChild.Fill = false;
			sharedHBoxChild.Padding = 1;

			configurationTable.Add (sharedCodeVBox);
			var sharedCodeVBoxChild = (Table.TableChild)configurationTable [sharedCodeVBox];
			// The VBox spans rows 8–9 and columns 1–2, leaving column 0 of row 8 for the "Shared
			// Code:" caption.
			sharedCodeVBoxChild.TopAttach = 8;
			sharedCodeVBoxChild.BottomAttach = 10;
			sharedCodeVBoxChild.LeftAttach = 1;
			sharedCodeVBoxChild.RightAttach = 3;
			sharedCodeVBoxChild.XOptions = AttachOptions.Fill;
			sharedCodeVBoxChild.YOptions = 0;

			// Target platforms section.
			targetPlatformsLabel = new Label ();
			targetPlatformsLabel.Name = "targetPlatformsLabel";
			targetPlatformsLabel.Xpad = 5;
			targetPlatformsLabel.Xalign = 1;
			targetPlatformsLabel.Yalign = 1;
			targetPlatformsLabel.LabelProp = Mono.Unix.Catalog.GetString ("Target Platforms:");
			targetPlatformsLabel.Justify = Justification.Right;
			configurationTable.Add (targetPlatformsLabel);
			var targetPlatformsLabelChild = (Table.TableChild)configurationTable [targetPlatformsLabel];
			targetPlatformsLabelChild.TopAttach = 5;
			targetPlatformsLabelChild.BottomAttach = 6;
			targetPlatformsLabelChild.XOptions = AttachOptions.Fill;
			targetPlatformsLabelChild.YOptions = AttachOptions.Fill;

			targetPlatformsSeparator = new DrawingArea ();
			targetPlatformsSeparator.HeightRequest = 1;
			targetPlatformsSeparator.Name = "targetPlatformsSeparator";
			configurationTable.Add (targetPlatformsSeparator);
			var targetPlatformsSeparatorChild = (Table.TableChild)configurationTable [targetPlatformsSeparator];
			targetPlatformsSeparatorChild.TopAttach = 4;
			targetPlatformsSeparatorChild.BottomAttach = 5;
			// LeftAttach keeps its default of 0, so the separator spans all three columns.
			targetPlatformsSeparatorChild.RightAttach = 3;
			targetPlatformsSeparatorChild.YPadding = 10;
			targetPlatformsSeparatorChild.XOptions = AttachOptions.Fill;
			targetPlatformsSeparatorChild.YOptions = 0;

			targetPlatformsVBox = new VBox ();
			targetPlatformsVBox.Name = "targetPlatformsVBox";

			androidCheckButton = new CheckButton ();
			androidCheckButton.CanFocus = true;
			androidCheckButton.Name = "androidCheckButton";
			androidCheckButton.Label = Mono.Unix.Catalog.GetString ("Android");
			androidCheckButton.Active = true;
			androidCheckButton.DrawIndicator = true;
			androidCheckButton.UseUnderline = true;
			targetPlatformsVBox.Add (androidCheckButton);
			var androidCheckButtonChild = (Box.BoxChild)targetPlatformsVBox [androidCheckButton];
			androidCheckButtonChild.Position = 0;
			androidCheckButtonChild.Expand = false;
			androidCheckButtonChild.Fill = false;
			androidCheckButtonChild.Padding = 1;

			iOSCheckButton = new CheckButton ();
			iOSCheckButton.CanFocus = true;
			iOSCheckButton.Name = "iOSCheckButton";
			iOSCheckButton.Label = Mono.Unix.Catalog.GetString ("iOS");
			// Both check boxes start active, but LoadWizardPageInfo replaces these defaults with
			// the page's values and sensitivity.
			iOSCheckButton.Active = true;
			iOSCheckButton.DrawIndicator = true;
			iOSCheckButton.UseUnderline = true;
			targetPlatformsVBox.Add (iOSCheckButton);
			var iOSCheckButtonChild = (Box.BoxChild)targetPlatformsVBox [iOSCheckButton];
			iOSCheckButtonChild.Position = 1;
			iOSCheckButtonChild.Expand = false;
			iOSCheckButtonChild.Fill = false;
			iOSCheckButtonChild.Padding = 1;

			configurationTable.Add (targetPlatformsVBox);
			var targetPlatformsVBoxChild = (Table.TableChild)configurationTable [targetPlatformsVBox];
			targetPlatformsVBoxChild.TopAttach = 5;
			// The VBox spans rows 5 and 6, so when the iOS check box is removed the row holding
			// the padding label goes too.
			targetPlatformsVBoxChild.BottomAttach = 7;
			targetPlatformsVBoxChild.LeftAttach = 1;
			targetPlatformsVBoxChild.RightAttach = 2;
			targetPlatformsVBoxChild.XOptions = AttachOptions.Fill;
			targetPlatformsVBoxChild.YOptions = AttachOptions.Fill;

			// XAML option.
			xamlCheckButton = new CheckButton ();
			xamlCheckButton.CanFocus = true;
			xamlCheckButton.Name = "xamlCheckButton";
			xamlCheckButton.Label = Mono.Unix.Catalog.GetString ("Use XAML for user interface files");
			// This default is replaced by the page's value in LoadWizardPageInfo; the check box is
			// removed entirely when the page has no XAML option.
			xamlCheckButton.Active = true;
			xamlCheckButton.DrawIndicator = true;
			xamlCheckButton.UseUnderline = true;
			configurationTable.Add (xamlCheckButton);
			var xamlCheckButtonChild = (Table.TableChild)configurationTable [xamlCheckButton];
			xamlCheckButtonChild.TopAttach = 11;
			xamlCheckButtonChild.BottomAttach = 12;
			xamlCheckButtonChild.LeftAttach = 1;
			xamlCheckButtonChild.RightAttach = 2;
			xamlCheckButtonChild.XOptions = AttachOptions.Fill;
			xamlCheckButtonChild.YOptions = 0;

			configurationTableEventBox.Add (configurationTable);
			configurationVBox.Add (configurationTableEventBox);
			var configurationTableEventBoxChild = (Box.BoxChild)configurationVBox [configurationTableEventBox];
			configurationTableEventBoxChild.Position = 1;
			// Neither expanding nor filling, the table keeps its natural height, and the top and
			// bottom event boxes take up any extra vertical space.
			configurationTableEventBoxChild.Expand = false;
			configurationTableEventBoxChild.Fill = false;

			configurationBottomEventBox = new EventBox ();
			configurationBottomEventBox.Name = "configurationBottomEventBox";
			configurationVBox.Add (configurationBottomEventBox);
			((Box.BoxChild)configurationVBox [configurationBottomEventBox]).Position = 2;

			mainHBox.Add (configurationVBox);
			var configurationVBoxChild = (Box.BoxChild)mainHBox [configurationVBox];
			configurationVBoxChild.Position = 1;
			configurationVBoxChild.Expand = false;
			configurationVBoxChild.Fill = false;

			// Device preview image.
			deviceLargeImageEventBox = new EventBox ();
			deviceLargeImageEventBox.Name = "deviceLargeImageEventBox";

			deviceLargeImageVBox = new VBox ();
			deviceLargeImageVBox.Name = "deviceLargeImageVBox";
			deviceLargeImageEventBox.Add (deviceLargeImageVBox);

			mainHBox.Add (deviceLargeImageEventBox);
			((Box.BoxChild)mainHBox [deviceLargeImageEventBox]).Position = 2;

			// ShowAll makes every child visible, while Hide leaves this Bin itself hidden until
			// its owner shows it; widgets added later need their own Show call.
			Add (mainHBox);
			if (Child != null)
				Child.ShowAll ();
			Hide ();
		}

		/// <summary>
		/// Image view for the device preview that, after drawing the image, paints the page's app
		/// icon label on top of it.
		/// </summary>
		class DeviceLargeBackgroundImageView : ImageView
		{
			public XamarinFormsProjectTemplateWizardPage WizardPage { get; set; }

			protected override bool OnExposeEvent (Gdk.EventExpose evnt)
			{
				// The base class draws the image first, so the text is painted over it rather than
				// under it.
				var result = base.OnExposeEvent (evnt);

				// The text needs both the image, for its height, and the page, for the label;
				// without either, only the base drawing happens.
				if (Image != null && WizardPage != null)
					DrawText ();

				return result;
			}

			void DrawText ()
			{
				using (var layout = new Pango.Layout (PangoContext)) {
					// Centres vertically on the image height; for example, an allocation 500
					// pixels high with a 400-pixel image gives yOffset 50, so the text starts 239
					// + 50 = 289 pixels below the allocation's top.
					var yOffset = (Allocation.Height - (int)Image.Height) / 2;
					var xOffset = 0;

					layout.Alignment = Pango.Alignment.Center;
					layout.Ellipsize = EllipsizeMode.End;
					// Pango widths are in Pango units, so multiplying by PangoScale gives a
					// 90-pixel line; longer labels are centred and cut off with an ellipsis at the
					// end.
					layout.Width = (int)(90 * Pango.Scale.PangoScale);
					layout.SetMarkup ("<span foreground='#FFFFFF' size='larger'>" + WizardPage.GetAppIconLabel () + "</span>");

					// The text is placed at fixed pixel offsets from the allocation's origin, 145
					// across and 239 down plus the vertical offset.
					int x = Allocation.X + 145 + xOffset;
					int y = Allocation.Y + 239 + yOffset;

					// Uses the style's normal-state text graphics context, while the markup span
					// sets the colour to white and the size to larger.
					GdkWindow.DrawLayout (Style.TextGC (StateType.Normal), x, y, layout);
				}
			}
		}
	}
}
