/*
 * Sets up and drives the page that Build lays out. The constructor applies platform tweaks, loads
 * images, adds info icons with tooltips, paints the background, wires event handlers and scales
 * sizes on hi-dpi Windows. Assigning WizardPage adds the preview and platform icons, copies the
 * page's values into the controls and removes the rows the page does not use. From then on each
 * edit flows from a control into the page, and the identifier labels and preview are refreshed
 * from values the page computes. Dispose releases the images and tooltips before the base cleanup.
 */
using System;
using System.Collections.Generic;
using Gdk;
using Gtk;
using Mono.Addins;
using MonoDevelop.Components;
using MonoDevelop.Core;
using MonoDevelop.Ide;
using MonoDevelop.Ide.Tasks;
using Mono.TextEditor;
using Xwt.Drawing;
using Pango;
using Platform = MonoDevelop.Core.Platform;

namespace ValvaVik.Forms
{
	[System.ComponentModel.ToolboxItem (true)]
	partial class GtkXamarinFormsProjectConfigurationWidget : Gtk.Bin, IXamarinFormsProjectConfigurationViewBackend
	{
		/// <summary>
		/// A light gray shared by every spacer event box and info icon box, so they read as one
		/// surface.
		/// </summary>
		Gdk.Color backgroundColor = new Gdk.Color (225, 228, 232);
		
		/// <summary>
		/// An image view that also draws the page's app icon label in white over the preview
		/// picture.
		/// </summary>
		private class DeviceLargeBackgroundImageView : ImageView
		{
			private XamarinFormsProjectTemplateWizardPage wizardPage;
			
			public XamarinFormsProjectTemplateWizardPage WizardPage
			{
				get { return wizardPage; }
				set { wizardPage = value; }
			}

			protected override bool OnExposeEvent (Gdk.EventExpose evnt)
			{
				// The base draws the image first so the text lands on top. Nothing extra is drawn
				// until both an image and a page are set.
				bool result = base.OnExposeEvent(evnt);

				if (Image != null && WizardPage != null) {
					DrawText();
				}

				return result;
			}
			
			/// <summary>
			/// The text is placed at fixed offsets from the allocation's origin. For example, an
			/// allocation 600 pixels high with a 500-pixel image gives yExcess 50, so y is
			/// Allocation.Y + 289. On Windows at scale 2, xPadding is 128, so x is Allocation.X +
			/// 273.
			/// </summary>
			private void DrawText ()
			{
				using (Pango.Layout layout = new Pango.Layout (PangoContext)) {
					double scale = GtkWorkarounds.GetPixelScale ();
					int yExcess = (Allocation.Height - (int) Image.Height) / 2;   //vertically align
					int xPadding = 0;

					if (Platform.IsWindows && scale > 1)                          //adjust on windows hi-dpi
						xPadding = (int) (64 * scale);
				
					layout.Alignment = Pango.Alignment.Center;
					layout.Ellipsize = Pango.EllipsizeMode.End;
					// The width is in Pango units, so this gives a centered 90-pixel line; longer
					// labels end in an ellipsis.
					layout.Width = (int)(90 * Pango.Scale.PangoScale);
					
					layout.SetMarkup ("<span foreground='#FFFFFF' size='larger'>" + WizardPage.GetAppIconLabel () + "</span>");
					
					int x = Allocation.X + 145 + xPadding;
					int y = Allocation.Y + 239 + yExcess;
				
					GdkWindow.DrawLayout (Style.TextGC (Gtk.StateType.Normal), x, y, layout);
				}
			}
		}
		
		public GtkXamarinFormsProjectConfigurationWidget ()
		{
			// Build must run first, since it creates every field used below.
			Build ();
			
			// On macOS, these label alignments and the 2-pixel padding labels line the text up
			// with its controls.
			if (Platform.IsMac) {
				targetPlatformsLabel.Yalign = 0.8f;
				
				if (IsYosemiteOrHigher ())
					sharedCodeLabel.Yalign = 0.35f;
				
				usePortableLibraryInfoIconPaddingLabel.HeightRequest = 2;
				useSharedLibraryInfoIconPaddingLabel.HeightRequest = 2;
			}
			
			LoadDeviceImages ();
			AddInfoImagesAndTooltips ();
			
			var separatorColor = new Gdk.Color (176, 178, 181);

			targetPlatformsSeparator.ModifyBg (StateType.Normal, separatorColor);
			sharedCodeSeparator.ModifyBg (StateType.Normal, separatorColor);
			leftBorderEventBox.ModifyBg (StateType.Normal, backgroundColor);
			configurationTopEventBox.ModifyBg (StateType.Normal, backgroundColor);
			configurationTableEventBox.ModifyBg (StateType.Normal, backgroundColor);
			configurationBottomEventBox.ModifyBg (StateType.Normal, backgroundColor);
			deviceLargeImageEventBox.ModifyBg (StateType.Normal, backgroundColor);
			
			// The handlers write to wizardPage, so the WizardPage property must be set before the
			// user can edit anything.
			appNameTextBox.TextInserted += AppNameTextInserted;
			appNameTextBox.Changed += AppNameTextBoxChanged;
			organizationTextBox.Changed += OrganizationTextBoxChanged;			
			androidCheckButton.Toggled += AndroidCheckButtonToggled;
			iOSCheckButton.Toggled += IOSCheckButtonToggled;
			
			sharedProjectRadioButton.Toggled += SharedProjectRadioButtonToggled;
			portableClassLibraryRadioButton.Toggled += PortableClassLibraryRadioButtonToggled;
			
			appNameTextBox.ActivatesDefault = true;
			organizationTextBox.ActivatesDefault = true;
			
			appNameTextBox.TruncateMultiline = true;
			organizationTextBox.TruncateMultiline = true;
			
			// The identifier labels are greyed out so they read as derived values, not inputs.
			generatedAndroidIdentifierLabel.Sensitive = false;
			generatedIOSIdentifierLabel.Sensitive = false;
			
			double scale = GtkWorkarounds.GetPixelScale ();
			
			// Scaling runs only on Windows above scale 1, multiplying the sizes set in Build by
			// that factor.
			if (Platform.IsWindows && scale > 1)
				ScaleWidgets (scale);
		}

		void LoadDeviceImages ()
		{
			backgroundImage = Xwt.Drawing.Image.FromResource ("preview-xamarinforms.png");
			androidImage = Xwt.Drawing.Image.FromResource ("platform-android-simple-16.png").WithAlpha(0.5);
			iOSImage = Xwt.Drawing.Image.FromResource ("platform-ios-simple-16.png").WithAlpha(0.5);
		}
		
		/// <summary>
		/// Fills each of the three info boxes from Build with an icon and keeps the returned
		/// tooltips for Dispose.
		/// </summary>
		void AddInfoImagesAndTooltips ()
		{
			identifierTooltip = CreateTooltip (organizationInfoEventBox, "This is the organization identifier that will be used to generate the unique identifier for your app. The identifier is typically of the form 'com.yourcompanyname.productname'.\r\n\r\nFor Android it will be the package name and will uniquely identify your app in the Google Play Store.\r\n\r\nFor iOS it will be the bundle identifier and will be used by Apple to identify your app.");
			portableLibraryTooltip = CreateTooltip (usePortableLibraryInfoEventBox, "A Portable Class Library targets specific profiles that support a known set of classes and features.\r\n\r\nA good solution if you plan to share the resulting assembly with other developers.");
			sharedLibraryTooltip = CreateTooltip (useSharedLibraryInfoEventBox, "A Shared Library will use a single set of files and offers a quick and simple way in which to share code within a solution and generally employs conditional compilation directives to specify code paths for various platforms that will use it.\r\n\r\nA good solution for app developers writing code that is only intended for sharing in their app (and not distributing to other developers).");
		}
		
		/// <summary>
		/// Paints the box, puts the information icon inside and shows it, because the ShowAll in
		/// Build ran before the icon existed. The tooltip text goes through GettextCatalog for
		/// translation.
		/// </summary>
		EventBoxTooltip CreateTooltip (EventBox eventBox, string tooltipText)
		{
			var icon = ImageService.GetIcon ("md-information");
			eventBox.ModifyBg (StateType.Normal, backgroundColor);
			eventBox.Add (new ImageView (icon));
			eventBox.ShowAll ();
			
			return new EventBoxTooltip (eventBox) 
			{ 
				ToolTip = GettextCatalog.GetString (tooltipText), 
				Severity = TaskSeverity.Information 
			};
		}
		
		void ScaleWidgets (double scale)
		{
			// For example, at scale 1.5 configurationVBox goes from 440 to 660 pixels,
			// paddingLabel from 132 to 198, and each info box from 16 to 24 on both axes.
			ScaleWidgetsWidth (scale, leftBorderEventBox, 
			                   configurationVBox, 
			                   organizationInfoEventBox,
			                   paddingLabel,
			                   usePortableLibraryInfoEventBox,
			                   useSharedLibraryInfoEventBox,
			                   targetPlatformsLabel);
			
			ScaleWidgetsHeight (scale, organizationInfoEventBox,
			                    usePortableLibraryInfoIconPaddingLabel,
			                    usePortableLibraryInfoEventBox,
			                    useSharedLibraryInfoIconPaddingLabel,
			                    useSharedLibraryInfoEventBox);
		}
		
		void ScaleWidgetsWidth (double scale, params Widget[] widgets)
		{
			foreach (Widget widget in widgets) {
				// The cast truncates toward zero, so 30 at scale 1.33 becomes 39, not 40.
				widget.WidthRequest = (int)(widget.WidthRequest * scale);
			}
			
		}
		
		void ScaleWidgetsHeight (double scale, params Widget[] widgets)
		{
			foreach (Widget widget in widgets) {
				widget.HeightRequest = (int)(widget.HeightRequest * scale);
			}
		}
		
		public XamarinFormsProjectTemplateWizardPage WizardPage
		{
			get { return wizardPage; }
			// Setting a page runs all page-dependent setup in order. CreateDeviceImageWidgets must
			// come before LoadWizardPageInfo, which hands the page to the preview view that
			// CreateDeviceImageWidgets creates, and the row removals run last.
			set
			{ 
				wizardPage = value;
				
				CreateDeviceImageWidgets ();
				LoadWizardPageInfo ();
				CrossPlatIdentifiersWidgets ();
				TargetPlatformWidgets ();
				SharedCodeWidgets ();
			}		
		}
		
		void CreateDeviceImageWidgets ()
		{
			double scale = GtkWorkarounds.GetPixelScale ();
			
			// Alignment is 1 divided by the pixel scale: at scale 1 the image sits at the right
			// and bottom, and at scale 2 it is centered at 0.5.
			backgroundImageView = new DeviceLargeBackgroundImageView {
				Xalign = (float)(1 / scale),
				Yalign = (float)(1 / scale),
				Image = backgroundImage
			};
			deviceLargeImageVBox.PackStart (backgroundImageView, true, true, 0);
			
			// The Android icon depends on HasCrossPlatIdentifiers and the iOS icon on HasIOS,
			// matching which identifier rows CrossPlatIdentifiersWidgets keeps.
			if (wizardPage.HasCrossPlatIdentifiers) {
				androidImageView = new ImageView {
					Xalign = 0,
					Image = androidImage
				};
				androidImageVBox.PackStart (androidImageView, false, false, 0);
			}
			
			if (wizardPage.HasIOS) {
				iOSImageView = new ImageView {
					Xalign = 0,
					Image = iOSImage
				};
				iOSImageVBox.PackStart (iOSImageView, false, false, 0);
			}
		}
		
		void LoadWizardPageInfo ()
		{
			backgroundImageView.WizardPage = wizardPage;
			// Assigning the text fires OrganizationTextBoxChanged, which writes the same value
			// back to the page and fills both identifier labels. Setting the buttons below
			// likewise fires their Toggled handlers.
			organizationTextBox.Text = wizardPage.OrganizationIdentifier;			
			
			iOSCheckButton.Active = wizardPage.IsIOSTargetPlatformChecked;
			iOSCheckButton.Sensitive = wizardPage.IsIOSTargetPlatformEnabled;

			androidCheckButton.Active = wizardPage.IsAndroidTargetPlatformChecked;
			androidCheckButton.Sensitive = wizardPage.IsAndroidTargetPlatformEnabled;

			sharedProjectRadioButton.Active = wizardPage.IsSharedProjectSelected;
			portableClassLibraryRadioButton.Active = wizardPage.IsPortableClassLibrarySelected;
		}
		
		/// <summary>
		/// There are three cases. With both platforms, both rows stay. With cross-platform
		/// identifiers but no iOS, the iOS row goes and the Android row gets a "Package Name:"
		/// label. Without cross-platform identifiers, the Android row goes and the iOS row gets a
		/// "Bundle Identifier:" label.
		/// </summary>
		void CrossPlatIdentifiersWidgets ()
		{
			if (wizardPage.HasCrossPlatIdentifiers) {
				if (!wizardPage.HasIOS) {
					RemoveWidget (iOSHBox);
					// Column 0, row 2, with 5 pixels of horizontal padding to match the other
					// labels' Xpad.
					configurationTable.Attach (CreateLabel ("Package Name:"), 0, 1, 2, 3, AttachOptions.Fill, AttachOptions.Fill, 5, 0);
				}								
			}
			else {
				RemoveWidget (androidHBox);
				configurationTable.Attach (CreateLabel ("Bundle Identifier:"), 0, 1, 3, 4, AttachOptions.Fill, AttachOptions.Fill, 5, 0);
			}
		}
		
		void TargetPlatformWidgets ()
		{
			// With no target platforms, the whole section and its padding row are removed. A page
			// without iOS keeps only the Android check box and gives the label a singular title.
			if (!wizardPage.HasTargetPlatform) {
				RemoveWidget (targetPlatformsVBox);
				RemoveWidget (targetPlatformsLabel);
				RemoveWidget (targetPlatformsSeparator);
				RemoveWidget (paddingLabel);
			}
			else if (!wizardPage.HasIOS) {
				targetPlatformsVBox.Remove (iOSCheckButton);
				iOSCheckButton.Dispose ();
				
				targetPlatformsLabel.Text = "Target Platform:";
				targetPlatformsLabel.Ypad = 4;
				// The label takes the padding label's width before that label is removed, so
				// column 0 stays as wide as before.
				targetPlatformsLabel.WidthRequest = paddingLabel.WidthRequest;
				
				RemoveWidget (paddingLabel);
			}
		}
		
		void SharedCodeWidgets ()
		{
			if (!wizardPage.HasSharedCode) {
				RemoveWidget (sharedCodeVBox);
				RemoveWidget (sharedCodeLabel);
				RemoveWidget (sharedCodeSeparator);
			}
		}
		
		#region Event handlers
		
		void AppNameTextInserted (object o, TextInsertedArgs args)
		{
			// Every carriage return is removed from the whole entry, so pasting "My\rApp" leaves
			// "MyApp". Setting Text fires Changed, which then updates the page.
			if (args.Text.IndexOf ('\r') >= 0) {
				Entry entry = (Entry)o;
				entry.Text = entry.Text.Replace ("\r", string.Empty);
			}
		}
		
		void AppNameTextBoxChanged (object sender, EventArgs e)
		{
			// The page computes both identifiers from the new name. The preview is redrawn only
			// once the widget is realized, since before that it has no window to draw into.
			wizardPage.AppName = appNameTextBox.Text;

			generatedAndroidIdentifierLabel.Text = wizardPage.AndroidIdentifier;
			generatedIOSIdentifierLabel.Text = wizardPage.IOSIdentifier;

			if (IsRealized)
				backgroundImageView.QueueDraw ();
		}

		protected override void OnFocusGrabbed ()
		{			
			// Focus given to the page is passed straight to the app name entry.
			appNameTextBox.GrabFocus ();	
		}
		
		void OrganizationTextBoxChanged (object sender, EventArgs e)
		{
			// Same refresh as for the app name, except the preview, which shows only the app icon
			// label.
			wizardPage.OrganizationIdentifier = organizationTextBox.Text;

			generatedAndroidIdentifierLabel.Text = wizardPage.AndroidIdentifier;			
			generatedIOSIdentifierLabel.Text = wizardPage.IOSIdentifier;
		}
		
		void AndroidCheckButtonToggled (object sender, EventArgs e)
		{
			wizardPage.IsAndroidTargetPlatformChecked = androidCheckButton.Active;
		}
		
		void IOSCheckButtonToggled (object sender, EventArgs e)
		{
			wizardPage.IsIOSTargetPlatformChecked = iOSCheckButton.Active;
		}
		
		void SharedProjectRadioButtonToggled (object sender, EventArgs e)
		{
			// Both radio buttons report their toggles, so one switch sets one page flag false and
			// the other true.
			wizardPage.IsSharedProjectSelected = sharedProjectRadioButton.Active;
		}
		
		void PortableClassLibraryRadioButtonToggled (object sender, EventArgs e)
		{
			wizardPage.IsPortableClassLibrarySelected = portableClassLibraryRadioButton.Active;
		}
		
		#endregion
		
		#region Members
		
		public override void Dispose ()
		{
			// Releases the images and tooltips this class created before the base widget cleanup
			// runs.
			Dispose (backgroundImage);
			Dispose (identifierTooltip);
			Dispose (portableLibraryTooltip);
			Dispose (sharedLibraryTooltip);
			Dispose (androidImage);
			Dispose (iOSImage);
			base.Dispose ();
		}
		
		void Dispose (IDisposable disposable)
		{
			// Null arguments are skipped.
			if (disposable != null) {
				disposable.Dispose();
			}
		}
		
		bool IsYosemiteOrHigher ()
		{
			// Compares the running OS version with the Yosemite constant; it is used only inside
			// the constructor's macOS branch.
			return Platform.OSVersion >= MacSystemInformation.Yosemite;
		}
		
		static Widget CreateLabel (string text)
		{
			// Labels added after Build need their own Show, since the earlier ShowAll has already
			// run. Height 27 and Xalign 1 match the right-aligned labels in column 0.
			Label label = new Label (text);
			label.UseUnderline = true;
			label.HeightRequest = 27;
			label.Xalign = 1.0f;
			label.Show ();
			return label;
		}
		
		void RemoveWidget (Widget widget)
		{
			// The widget must be a direct child of configurationTable. The spacing below its top
			// row is set to 0 first, so an emptied row leaves no 7-pixel gap; removing
			// targetPlatformsSeparator, for example, zeroes the spacing below row 4. The widget is
			// then disposed and its field can no longer be used.
			var widgetTableChild = (Gtk.Table.TableChild)configurationTable[widget];
			configurationTable.SetRowSpacing (widgetTableChild.TopAttach, 0);
			
			configurationTable.Remove (widget);
			widget.Dispose ();
		}
		
		#endregion
	}
}
