/*
 * Builds the widget tree for the project configuration page: a horizontal strip holding a
 * fixed-width left border, a 440-pixel form column and an expanding area for the device preview.
 * The form is a Gtk.Table with 10 rows and 3 columns. Labels sit in column 0, inputs in column 1,
 * and info icons or full-width items reach into column 2. Build only creates widgets, places them
 * and stores them in the fields below. The other part of the class calls it first from its
 * constructor, then colors the widgets, wires events, adds icons and images, and removes the rows
 * the wizard page does not use.
 */
namespace ValvaVik.Forms {
    internal partial class GtkXamarinFormsProjectConfigurationWidget 
      : Gtk.Bin, IXamarinFormsProjectConfigurationViewBackend {

        /// <summary>
        /// Preview view that the other part packs in once a wizard page is assigned; Build does not
        /// create it, so it is still null when Build returns.
        /// </summary>
        private DeviceLargeBackgroundImageView backgroundImageView;
        /// <summary>
        /// Page model that every event handler reads and writes; it stays null until the WizardPage
        /// property is set.
        /// </summary>
        private XamarinFormsProjectTemplateWizardPage wizardPage;

        /// <summary>
        /// These images are loaded from resources in the constructor and released in Dispose; the
        /// two platform icons are loaded at half opacity.
        /// </summary>
        private Xwt.Drawing.Image backgroundImage;
        private Xwt.Drawing.Image androidImage;
        private Xwt.Drawing.Image iOSImage;

        /// <summary>
        /// Each is created only when the page keeps the matching platform row, so either can stay
        /// null.
        /// </summary>
        private MonoDevelop.Components.ImageView androidImageView;
        private MonoDevelop.Components.ImageView iOSImageView;
        /// <summary>
        /// Tooltip helpers bound to the 16-pixel info event boxes; they are kept in fields so
        /// Dispose can release them.
        /// </summary>
        private MonoDevelop.Components.EventBoxTooltip identifierTooltip;
        private MonoDevelop.Components.EventBoxTooltip portableLibraryTooltip;
        private MonoDevelop.Components.EventBoxTooltip sharedLibraryTooltip;

        /// <summary>
        /// Build creates all of these containers and controls, so it must run before any other
        /// member touches them.
        /// </summary>
        private Gtk.HBox mainHBox;
        private Gtk.EventBox leftBorderEventBox;
        private Gtk.VBox configurationVBox;
        private Gtk.EventBox configurationTopEventBox;
        private Gtk.EventBox configurationTableEventBox;
        private Gtk.Table configurationTable;
        private Gtk.HBox androidHBox;
        private Gtk.VBox androidImageVBox;
        private Gtk.Label generatedAndroidIdentifierLabel;
        private Gtk.Label appNameLabel;
        private Gtk.Entry appNameTextBox;
        private Gtk.HBox iOSHBox;
        private Gtk.VBox iOSImageVBox;
        private Gtk.Label generatedIOSIdentifierLabel;
        private Gtk.EventBox organizationInfoEventBox;
        private Gtk.Label organizationLabel;
        private Gtk.Entry organizationTextBox;
        private Gtk.Label paddingLabel;
        private Gtk.Label sharedCodeLabel;
        private Gtk.DrawingArea sharedCodeSeparator;
        private Gtk.VBox sharedCodeVBox;
        private Gtk.HBox usePortableClassLibraryHBox;
        private Gtk.RadioButton portableClassLibraryRadioButton;
        private Gtk.VBox usePortableLibraryInfoVBox;
        private Gtk.Label usePortableLibraryInfoIconPaddingLabel;
        private Gtk.EventBox usePortableLibraryInfoEventBox;
        private Gtk.HBox useSharedLibraryHBox;
        private Gtk.RadioButton sharedProjectRadioButton;
        private Gtk.VBox useSharedLibraryInfoVBox;
        private Gtk.Label useSharedLibraryInfoIconPaddingLabel;
        private Gtk.EventBox useSharedLibraryInfoEventBox;
        private Gtk.Label targetPlatformsLabel;
        private Gtk.DrawingArea targetPlatformsSeparator;
        private Gtk.VBox targetPlatformsVBox;
        private Gtk.CheckButton androidCheckButton;
        private Gtk.CheckButton iOSCheckButton;
        private Gtk.EventBox configurationBottomEventBox;
        private Gtk.EventBox deviceLargeImageEventBox;
        private Gtk.VBox deviceLargeImageVBox;

        /// <summary>
        /// Each widget is created, named and added to its parent, and only then is its packing set.
        /// The Gtk.Box.BoxChild or Gtk.Table.TableChild is read back through the container indexer,
        /// so the Add has to come before the packing values are changed.
        /// </summary>
        protected virtual void Build ()
        {
            Stetic.Gui.Initialize (this);
            Stetic.BinContainer.Attach (this);
            Name = "ValvaVik.Forms.GtkXamarinFormsProjectConfigurationWidget";

            // Its three children, left to right, are a 30-pixel border, the 440-pixel form column
            // and the preview area, which is the only one left free to expand.
            mainHBox = new Gtk.HBox ();
            mainHBox.Name = "mainHBox";

            leftBorderEventBox = new Gtk.EventBox ();
            leftBorderEventBox.WidthRequest = 30;
            leftBorderEventBox.Name = "leftBorderEventBox";
            mainHBox.Add (leftBorderEventBox);
            // Expand is false, so the border keeps its requested 30 pixels while the window grows.
            var leftBorderChild = (Gtk.Box.BoxChild)mainHBox [leftBorderEventBox];
            leftBorderChild.Position = 0;
            leftBorderChild.Expand = false;

            // The width request is fixed, and the packing below has both Expand and Fill false, so
            // extra horizontal space goes to the preview instead of the form.
            configurationVBox = new Gtk.VBox ();
            configurationVBox.WidthRequest = 440;
            configurationVBox.Name = "configurationVBox";

            configurationTopEventBox = new Gtk.EventBox ();
            configurationTopEventBox.Name = "configurationTopEventBox";
            configurationVBox.Add (configurationTopEventBox);
            // The top and bottom event boxes keep the default Expand while the table's box does
            // not, so the table sits vertically centered between two growing spacers that show the
            // background color.
            var configurationTopChild = (Gtk.Box.BoxChild)configurationVBox [configurationTopEventBox];
            configurationTopChild.Position = 0;

            configurationTableEventBox = new Gtk.EventBox ();
            configurationTableEventBox.Name = "configurationTableEventBox";

            // Rows are used as follows: 0 app name, 1 organization, 2 Android identifier, 3 iOS
            // identifier, 4 separator, 5 and 6 target platforms, 7 separator, 8 and 9 shared code.
            // Rows are 7 pixels apart.
            configurationTable = new Gtk.Table (10, 3, false);
            configurationTable.Name = "configurationTable";
            configurationTable.RowSpacing = 7;
            configurationTable.ColumnSpacing = 6;

            // Android identifier row
            androidHBox = new Gtk.HBox ();
            androidHBox.Name = "androidHBox";

            // This is an empty holder for the Android icon, which the other part packs in later;
            // Expand false keeps the icon's slot as narrow as the image.
            androidImageVBox = new Gtk.VBox ();
            androidImageVBox.Name = "androidImageVBox";
            androidHBox.Add (androidImageVBox);
            var androidImageChild = (Gtk.Box.BoxChild)androidHBox [androidImageVBox];
            androidImageChild.Position = 0;
            androidImageChild.Expand = false;

            generatedAndroidIdentifierLabel = new Gtk.Label ();
            generatedAndroidIdentifierLabel.Name = "generatedAndroidIdentifierLabel";
            generatedAndroidIdentifierLabel.Xpad = 5;
            generatedAndroidIdentifierLabel.Xalign = 0F;
            // This is only the initial text. The change handlers of the app name and organization
            // entries overwrite it with the identifier the wizard page computes.
            generatedAndroidIdentifierLabel.LabelProp = Mono.Unix.Catalog.GetString ("com.xamarin.android");
            // Long identifiers are cut off with an ellipsis at the end, so they do not widen the
            // 440-pixel column.
            generatedAndroidIdentifierLabel.Ellipsize = Pango.EllipsizeMode.End;
            androidHBox.Add (generatedAndroidIdentifierLabel);
            var generatedAndroidIdentifierChild = (Gtk.Box.BoxChild)androidHBox [generatedAndroidIdentifierLabel];
            generatedAndroidIdentifierChild.Position = 1;

            configurationTable.Add (androidHBox);
            // The box goes in row 2, column 1, under the organization entry. When the page shows
            // only Android, a "Package Name:" label is attached in column 0 of this row.
            var androidHBoxChild = (Gtk.Table.TableChild)configurationTable [androidHBox];
            androidHBoxChild.TopAttach = 2;
            androidHBoxChild.BottomAttach = 3;
            androidHBoxChild.LeftAttach = 1;
            androidHBoxChild.RightAttach = 2;
            androidHBoxChild.XOptions = Gtk.AttachOptions.Fill;
            androidHBoxChild.YOptions = Gtk.AttachOptions.Fill;

            // App name row
            appNameLabel = new Gtk.Label ();
            // It is added with no attach values, so it lands in the default cell at column 0, row
            // 0.
            appNameLabel.Name = "appNameLabel";
            appNameLabel.Xpad = 5;
            appNameLabel.Xalign = 1F;
            appNameLabel.LabelProp = Mono.Unix.Catalog.GetString ("App Name:");
            appNameLabel.Justify = Gtk.Justification.Right;
            configurationTable.Add (appNameLabel);
            var appNameLabelChild = (Gtk.Table.TableChild)configurationTable [appNameLabel];
            appNameLabelChild.XOptions = Gtk.AttachOptions.Fill;
            appNameLabelChild.YOptions = Gtk.AttachOptions.Fill;

            appNameTextBox = new Gtk.Entry ();
            appNameTextBox.CanFocus = true;
            appNameTextBox.Name = "appNameTextBox";
            appNameTextBox.IsEditable = true;
            appNameTextBox.InvisibleChar = '●';
            configurationTable.Add (appNameTextBox);
            var appNameTextBoxChild = (Gtk.Table.TableChild)configurationTable [appNameTextBox];
            // XOptions keeps its default, which includes Expand, so this entry is the child that
            // takes any extra width in column 1.
            appNameTextBoxChild.LeftAttach = 1;
            appNameTextBoxChild.RightAttach = 2;
            appNameTextBoxChild.YOptions = Gtk.AttachOptions.Fill;

            // iOS identifier row
            iOSHBox = new Gtk.HBox ();
            iOSHBox.Name = "iOSHBox";

            // This is the iOS counterpart of the Android icon holder, filled in only when the page
            // has iOS.
            iOSImageVBox = new Gtk.VBox ();
            iOSImageVBox.Name = "iOSImageVBox";
            iOSHBox.Add (iOSImageVBox);
            var iOSImageChild = (Gtk.Box.BoxChild)iOSHBox [iOSImageVBox];
            iOSImageChild.Position = 0;
            iOSImageChild.Expand = false;

            generatedIOSIdentifierLabel = new Gtk.Label ();
            generatedIOSIdentifierLabel.Name = "generatedIOSIdentifierLabel";
            generatedIOSIdentifierLabel.Xpad = 5;
            generatedIOSIdentifierLabel.Xalign = 0F;
            generatedIOSIdentifierLabel.LabelProp = Mono.Unix.Catalog.GetString ("com.xamarin.ios");
            generatedIOSIdentifierLabel.Ellipsize = Pango.EllipsizeMode.End;
            iOSHBox.Add (generatedIOSIdentifierLabel);
            var generatedIOSIdentifierChild = (Gtk.Box.BoxChild)iOSHBox [generatedIOSIdentifierLabel];
            generatedIOSIdentifierChild.Position = 1;

            configurationTable.Add (iOSHBox);
            var iOSHBoxChild = (Gtk.Table.TableChild)configurationTable [iOSHBox];
            // The box goes in row 3, column 1. When the page has no Android row, a "Bundle
            // Identifier:" label is attached in column 0 of this row.
            iOSHBoxChild.TopAttach = 3;
            iOSHBoxChild.BottomAttach = 4;
            iOSHBoxChild.LeftAttach = 1;
            iOSHBoxChild.RightAttach = 2;
            iOSHBoxChild.XOptions = Gtk.AttachOptions.Fill;
            iOSHBoxChild.YOptions = Gtk.AttachOptions.Fill;

            // Organization row
            organizationInfoEventBox = new Gtk.EventBox ();
            // This is a 16 by 16 slot for the information icon added later. VisibleWindow false
            // lets the background show through while the box still gets the pointer events its
            // tooltip needs.
            organizationInfoEventBox.WidthRequest = 16;
            organizationInfoEventBox.HeightRequest = 16;
            organizationInfoEventBox.Name = "organizationInfoEventBox";
            organizationInfoEventBox.VisibleWindow = false;
            configurationTable.Add (organizationInfoEventBox);
            var organizationInfoChild = (Gtk.Table.TableChild)configurationTable [organizationInfoEventBox];
            organizationInfoChild.TopAttach = 1;
            organizationInfoChild.BottomAttach = 2;
            organizationInfoChild.LeftAttach = 2;
            organizationInfoChild.RightAttach = 3;
            // With Shrink and no Fill, the icon stays at its requested size in column 2 of row 1.
            organizationInfoChild.XOptions = Gtk.AttachOptions.Shrink;
            organizationInfoChild.YOptions = Gtk.AttachOptions.Shrink;

            // Row 1 holds this label in column 0, the entry in column 1 and the info icon in
            // column 2.
            organizationLabel = new Gtk.Label ();
            organizationLabel.Name = "organizationLabel";
            organizationLabel.Xpad = 5;
            organizationLabel.Xalign = 1F;
            organizationLabel.LabelProp = Mono.Unix.Catalog.GetString ("Organization Identifier:");
            organizationLabel.Justify = Gtk.Justification.Right;
            configurationTable.Add (organizationLabel);
            var organizationLabelChild = (Gtk.Table.TableChild)configurationTable [organizationLabel];
            organizationLabelChild.TopAttach = 1;
            organizationLabelChild.BottomAttach = 2;
            organizationLabelChild.XOptions = Gtk.AttachOptions.Fill;
            organizationLabelChild.YOptions = Gtk.AttachOptions.Fill;

            organizationTextBox = new Gtk.Entry ();
            organizationTextBox.CanFocus = true;
            organizationTextBox.Name = "organizationTextBox";
            organizationTextBox.IsEditable = true;
            organizationTextBox.InvisibleChar = '●';
            configurationTable.Add (organizationTextBox);
            var organizationTextBoxChild = (Gtk.Table.TableChild)configurationTable [organizationTextBox];
            organizationTextBoxChild.TopAttach = 1;
            organizationTextBoxChild.BottomAttach = 2;
            organizationTextBoxChild.LeftAttach = 1;
            organizationTextBoxChild.RightAttach = 2;
            organizationTextBoxChild.XOptions = Gtk.AttachOptions.Fill;
            organizationTextBoxChild.YOptions = Gtk.AttachOptions.Fill;

            paddingLabel = new Gtk.Label ();
            // This empty label's 132-pixel width request sets the minimum width of column 0. When
            // it is removed, targetPlatformsLabel takes over the same width so the labels still
            // line up.
            paddingLabel.WidthRequest = 132;
            paddingLabel.Name = "paddingLabel";
            paddingLabel.Justify = Gtk.Justification.Right;
            configurationTable.Add (paddingLabel);
            var paddingLabelChild = (Gtk.Table.TableChild)configurationTable [paddingLabel];
            paddingLabelChild.TopAttach = 6;
            paddingLabelChild.BottomAttach = 7;
            paddingLabelChild.XOptions = Gtk.AttachOptions.Fill;
            paddingLabelChild.YOptions = Gtk.AttachOptions.Fill;

            // Shared code section
            sharedCodeLabel = new Gtk.Label ();
            sharedCodeLabel.Name = "sharedCodeLabel";
            sharedCodeLabel.Xpad = 5;
            sharedCodeLabel.Xalign = 1F;
            // Yalign 0.4 lifts the text slightly toward the first radio button; the constructor
            // changes it on newer macOS.
            sharedCodeLabel.Yalign = 0.4F;
            sharedCodeLabel.LabelProp = Mono.Unix.Catalog.GetString ("Shared Code:");
            sharedCodeLabel.Justify = Gtk.Justification.Right;
            configurationTable.Add (sharedCodeLabel);
            var sharedCodeLabelChild = (Gtk.Table.TableChild)configurationTable [sharedCodeLabel];
            sharedCodeLabelChild.TopAttach = 8;
            sharedCodeLabelChild.BottomAttach = 9;
            sharedCodeLabelChild.XOptions = Gtk.AttachOptions.Fill;
            sharedCodeLabelChild.YOptions = Gtk.AttachOptions.Fill;

            // A one-pixel DrawingArea drawn as a rule line; the constructor sets its color with
            // ModifyBg.
            sharedCodeSeparator = new Gtk.DrawingArea ();
            sharedCodeSeparator.HeightRequest = 1;
            sharedCodeSeparator.Name = "sharedCodeSeparator";
            configurationTable.Add (sharedCodeSeparator);
            var sharedCodeSeparatorChild = (Gtk.Table.TableChild)configurationTable [sharedCodeSeparator];
            sharedCodeSeparatorChild.TopAttach = 7;
            sharedCodeSeparatorChild.BottomAttach = 8;
            // LeftAttach stays at 0 and RightAttach is 3, so the line spans all three columns of
            // row 7.
            sharedCodeSeparatorChild.RightAttach = 3;
            // YPadding adds 10 pixels above and below the line. YOptions 0 means neither Expand
            // nor Fill, so the line keeps its 1-pixel height.
            sharedCodeSeparatorChild.YPadding = 10;
            sharedCodeSeparatorChild.XOptions = Gtk.AttachOptions.Fill;
            sharedCodeSeparatorChild.YOptions = 0;

            sharedCodeVBox = new Gtk.VBox ();
            sharedCodeVBox.Name = "sharedCodeVBox";

            usePortableClassLibraryHBox = new Gtk.HBox ();
            usePortableClassLibraryHBox.Name = "usePortableClassLibraryHBox";

            portableClassLibraryRadioButton = new Gtk.RadioButton (Mono.Unix.Catalog.GetString ("Use Portable Class Library"));
            portableClassLibraryRadioButton.CanFocus = true;
            portableClassLibraryRadioButton.Name = "portableClassLibraryRadioButton";
            portableClassLibraryRadioButton.DrawIndicator = true;
            portableClassLibraryRadioButton.UseUnderline = true;
            // An empty SList starts a new radio group, with this button as its first member.
            portableClassLibraryRadioButton.Group = new GLib.SList (System.IntPtr.Zero);
            usePortableClassLibraryHBox.Add (portableClassLibraryRadioButton);
            var portableClassLibraryRadioChild = (Gtk.Box.BoxChild)usePortableClassLibraryHBox [portableClassLibraryRadioButton];
            portableClassLibraryRadioChild.Position = 0;

            usePortableLibraryInfoVBox = new Gtk.VBox ();
            usePortableLibraryInfoVBox.Name = "usePortableLibraryInfoVBox";

            usePortableLibraryInfoIconPaddingLabel = new Gtk.Label ();
            // This one-pixel label above the info icon pushes the icon down to line up with the
            // radio text. The constructor raises it to 2 on macOS and scales it on hi-dpi Windows.
            usePortableLibraryInfoIconPaddingLabel.HeightRequest = 1;
            usePortableLibraryInfoIconPaddingLabel.Name = "usePortableLibraryInfoIconPaddingLabel";
            usePortableLibraryInfoVBox.Add (usePortableLibraryInfoIconPaddingLabel);
            var usePortableLibraryPaddingChild = (Gtk.Box.BoxChild)usePortableLibraryInfoVBox [usePortableLibraryInfoIconPaddingLabel];
            usePortableLibraryPaddingChild.Position = 0;
            usePortableLibraryPaddingChild.Expand = false;
            usePortableLibraryPaddingChild.Fill = false;

            usePortableLibraryInfoEventBox = new Gtk.EventBox ();
            usePortableLibraryInfoEventBox.WidthRequest = 16;
            usePortableLibraryInfoEventBox.HeightRequest = 16;
            usePortableLibraryInfoEventBox.Name = "usePortableLibraryInfoEventBox";
            usePortableLibraryInfoEventBox.VisibleWindow = false;
            usePortableLibraryInfoVBox.Add (usePortableLibraryInfoEventBox);
            var usePortableLibraryInfoChild = (Gtk.Box.BoxChild)usePortableLibraryInfoVBox [usePortableLibraryInfoEventBox];
            usePortableLibraryInfoChild.Position = 1;

            usePortableClassLibraryHBox.Add (usePortableLibraryInfoVBox);
            var usePortableLibraryInfoVBoxChild = (Gtk.Box.BoxChild)usePortableClassLibraryHBox [usePortableLibraryInfoVBox];
            usePortableLibraryInfoVBoxChild.Position = 1;
            // Expand false keeps the icon box right beside the radio text instead of spreading it
            // across the row.
            usePortableLibraryInfoVBoxChild.Expand = false;

            sharedCodeVBox.Add (usePortableClassLibraryHBox);
            var usePortableClassLibraryChild = (Gtk.Box.BoxChild)sharedCodeVBox [usePortableClassLibraryHBox];
            usePortableClassLibraryChild.Position = 0;
            usePortableClassLibraryChild.Expand = false;
            usePortableClassLibraryChild.Fill = false;
            // Expand and Fill are false and the padding is 1 pixel, so the radio rows stay compact
            // at the top of the box.
            usePortableClassLibraryChild.Padding = 1;

            useSharedLibraryHBox = new Gtk.HBox ();
            useSharedLibraryHBox.Name = "useSharedLibraryHBox";

            sharedProjectRadioButton = new Gtk.RadioButton (Mono.Unix.Catalog.GetString ("Use Shared Library"));
            sharedProjectRadioButton.CanFocus = true;
            sharedProjectRadioButton.Name = "sharedProjectRadioButton";
            sharedProjectRadioButton.DrawIndicator = true;
            sharedProjectRadioButton.UseUnderline = true;
            // Joining the first button's group makes the two choices mutually exclusive, so only
            // one can be active at a time.
            sharedProjectRadioButton.Group = portableClassLibraryRadioButton.Group;
            useSharedLibraryHBox.Add (sharedProjectRadioButton);
            var sharedProjectRadioChild = (Gtk.Box.BoxChild)useSharedLibraryHBox [sharedProjectRadioButton];
            sharedProjectRadioChild.Position = 0;

            useSharedLibraryInfoVBox = new Gtk.VBox ();
            useSharedLibraryInfoVBox.Name = "useSharedLibraryInfoVBox";

            useSharedLibraryInfoIconPaddingLabel = new Gtk.Label ();
            useSharedLibraryInfoIconPaddingLabel.HeightRequest = 1;
            useSharedLibraryInfoIconPaddingLabel.Name = "useSharedLibraryInfoIconPaddingLabel";
            useSharedLibraryInfoVBox.Add (useSharedLibraryInfoIconPaddingLabel);
            var useSharedLibraryPaddingChild = (Gtk.Box.BoxChild)useSharedLibraryInfoVBox [useSharedLibraryInfoIconPaddingLabel];
            useSharedLibraryPaddingChild.Position = 0;
            useSharedLibraryPaddingChild.Expand = false;
            useSharedLibraryPaddingChild.Fill = false;

            useSharedLibraryInfoEventBox = new Gtk.EventBox ();
            useSharedLibraryInfoEventBox.WidthRequest = 16;
            useSharedLibraryInfoEventBox.HeightRequest = 16;
            useSharedLibraryInfoEventBox.Name = "useSharedLibraryInfoEventBox";
            useSharedLibraryInfoEventBox.VisibleWindow = false;
            useSharedLibraryInfoVBox.Add (useSharedLibraryInfoEventBox);
            var useSharedLibraryInfoChild = (Gtk.Box.BoxChild)useSharedLibraryInfoVBox [useSharedLibraryInfoEventBox];
            useSharedLibraryInfoChild.Position = 1;

            useSharedLibraryHBox.Add (useSharedLibraryInfoVBox);
            var useSharedLibraryInfoVBoxChild = (Gtk.Box.BoxChild)useSharedLibraryHBox [useSharedLibraryInfoVBox];
            useSharedLibraryInfoVBoxChild.Position = 1;
            useSharedLibraryInfoVBoxChild.Expand = false;

            sharedCodeVBox.Add (useSharedLibraryHBox);
            var useSharedLibraryChild = (Gtk.Box.BoxChild)sharedCodeVBox [useSharedLibraryHBox];
            useSharedLibraryChild.Position = 1;
            useSharedLibraryChild.Expand = false;
            useSharedLibraryChild.Fill = false;
            useSharedLibraryChild.Padding = 1;

            configurationTable.Add (sharedCodeVBox);
            var sharedCodeVBoxChild = (Gtk.Table.TableChild)configurationTable [sharedCodeVBox];
            sharedCodeVBoxChild.TopAttach = 8;
            // The box spans rows 8 to 10 and columns 1 to 3, so both radio rows and their icons
            // fit. The label sits only beside the first row.
            sharedCodeVBoxChild.BottomAttach = 10;
            sharedCodeVBoxChild.LeftAttach = 1;
            sharedCodeVBoxChild.RightAttach = 3;
            sharedCodeVBoxChild.XOptions = Gtk.AttachOptions.Fill;
            sharedCodeVBoxChild.YOptions = 0;

            // Target platforms section
            targetPlatformsLabel = new Gtk.Label ();
            targetPlatformsLabel.Name = "targetPlatformsLabel";
            targetPlatformsLabel.Xpad = 5;
            targetPlatformsLabel.Xalign = 1F;
            // Yalign 1 puts the text at the bottom of row 5, near the first check box; the
            // constructor sets 0.8 on macOS.
            targetPlatformsLabel.Yalign = 1F;
            targetPlatformsLabel.LabelProp = Mono.Unix.Catalog.GetString ("Target Platforms:");
            targetPlatformsLabel.Justify = Gtk.Justification.Right;
            configurationTable.Add (targetPlatformsLabel);
            var targetPlatformsLabelChild = (Gtk.Table.TableChild)configurationTable [targetPlatformsLabel];
            targetPlatformsLabelChild.TopAttach = 5;
            targetPlatformsLabelChild.BottomAttach = 6;
            targetPlatformsLabelChild.XOptions = Gtk.AttachOptions.Fill;
            targetPlatformsLabelChild.YOptions = Gtk.AttachOptions.Fill;

            targetPlatformsSeparator = new Gtk.DrawingArea ();
            targetPlatformsSeparator.HeightRequest = 1;
            targetPlatformsSeparator.Name = "targetPlatformsSeparator";
            configurationTable.Add (targetPlatformsSeparator);
            var targetPlatformsSeparatorChild = (Gtk.Table.TableChild)configurationTable [targetPlatformsSeparator];
            targetPlatformsSeparatorChild.TopAttach = 4;
            targetPlatformsSeparatorChild.BottomAttach = 5;
            targetPlatformsSeparatorChild.RightAttach = 3;
            targetPlatformsSeparatorChild.YPadding = 10;
            targetPlatformsSeparatorChild.XOptions = Gtk.AttachOptions.Fill;
            targetPlatformsSeparatorChild.YOptions = 0;

            targetPlatformsVBox = new Gtk.VBox ();
            targetPlatformsVBox.Name = "targetPlatformsVBox";

            androidCheckButton = new Gtk.CheckButton ();
            androidCheckButton.CanFocus = true;
            androidCheckButton.Name = "androidCheckButton";
            androidCheckButton.Label = Mono.Unix.Catalog.GetString ("Android");
            // Both platforms start out checked; LoadWizardPageInfo later replaces these states and
            // their sensitivity with the wizard page's values.
            androidCheckButton.Active = true;
            androidCheckButton.DrawIndicator = true;
            androidCheckButton.UseUnderline = true;
            targetPlatformsVBox.Add (androidCheckButton);
            var androidCheckButtonChild = (Gtk.Box.BoxChild)targetPlatformsVBox [androidCheckButton];
            androidCheckButtonChild.Position = 0;
            androidCheckButtonChild.Expand = false;
            androidCheckButtonChild.Fill = false;
            androidCheckButtonChild.Padding = 1;

            iOSCheckButton = new Gtk.CheckButton ();
            iOSCheckButton.CanFocus = true;
            iOSCheckButton.Name = "iOSCheckButton";
            iOSCheckButton.Label = Mono.Unix.Catalog.GetString ("iOS");
            iOSCheckButton.Active = true;
            iOSCheckButton.DrawIndicator = true;
            iOSCheckButton.UseUnderline = true;
            targetPlatformsVBox.Add (iOSCheckButton);
            var iOSCheckButtonChild = (Gtk.Box.BoxChild)targetPlatformsVBox [iOSCheckButton];
            iOSCheckButtonChild.Position = 1;
            iOSCheckButtonChild.Expand = false;
            iOSCheckButtonChild.Fill = false;
            iOSCheckButtonChild.Padding = 1;

            configurationTable.Add (targetPlatformsVBox);
            var targetPlatformsVBoxChild = (Gtk.Table.TableChild)configurationTable [targetPlatformsVBox];
            targetPlatformsVBoxChild.TopAttach = 5;
            // The box spans rows 5 to 7, so both check boxes fit beside the label in row 5 and the
            // padding label in row 6.
            targetPlatformsVBoxChild.BottomAttach = 7;
            targetPlatformsVBoxChild.LeftAttach = 1;
            targetPlatformsVBoxChild.RightAttach = 2;
            targetPlatformsVBoxChild.XOptions = Gtk.AttachOptions.Fill;
            targetPlatformsVBoxChild.YOptions = Gtk.AttachOptions.Fill;

            // The table is wrapped in an event box because a Gtk.Table has no window of its own to
            // paint the background color on.
            configurationTableEventBox.Add (configurationTable);
            configurationVBox.Add (configurationTableEventBox);
            var configurationTableChild = (Gtk.Box.BoxChild)configurationVBox [configurationTableEventBox];
            configurationTableChild.Position = 1;
            // Neither Expand nor Fill is set, so the table keeps its natural height and the spacer
            // boxes absorb the rest.
            configurationTableChild.Expand = false;
            configurationTableChild.Fill = false;

            configurationBottomEventBox = new Gtk.EventBox ();
            configurationBottomEventBox.Name = "configurationBottomEventBox";
            configurationVBox.Add (configurationBottomEventBox);
            var configurationBottomChild = (Gtk.Box.BoxChild)configurationVBox [configurationBottomEventBox];
            configurationBottomChild.Position = 2;

            mainHBox.Add (configurationVBox);
            var configurationVBoxChild = (Gtk.Box.BoxChild)mainHBox [configurationVBox];
            configurationVBoxChild.Position = 1;
            configurationVBoxChild.Expand = false;
            configurationVBoxChild.Fill = false;

            // Device preview
            deviceLargeImageEventBox = new Gtk.EventBox ();
            deviceLargeImageEventBox.Name = "deviceLargeImageEventBox";

            deviceLargeImageVBox = new Gtk.VBox ();
            deviceLargeImageVBox.Name = "deviceLargeImageVBox";
            deviceLargeImageEventBox.Add (deviceLargeImageVBox);

            mainHBox.Add (deviceLargeImageEventBox);
            var deviceLargeImageChild = (Gtk.Box.BoxChild)mainHBox [deviceLargeImageEventBox];
            // Position 2 keeps the default packing, so this area expands into all the width beyond
            // the border and the form column.
            deviceLargeImageChild.Position = 2;

            Add (mainHBox);
            // ShowAll on the child makes every widget built here visible, while Hide leaves the
            // page itself hidden until its owner shows it.
            if (Child != null)
                Child.ShowAll ();
            Hide ();
        }
    }
}
