/*
 * Backs the Xamarin.Forms configuration page. Its properties mirror the user's choices and write
 * them at once into the wizard's Parameters as strings, which ConfigureWizard reads later.
 * Defaults come from project-type support checks and from PropertyService, which keeps the
 * portable-library choice and the organization identifier. Any change to the app name or
 * organization rebuilds the Android and iOS identifiers and recomputes whether Next is allowed.
 * The GTK view is built on first request and disposed with the page.
 */
using MonoDevelop.Core;
using MonoDevelop.Ide.Projects;
using MonoDevelop.Ide.Templates;
using System;
using System.Text.RegularExpressions;

namespace ValvaVik.Forms
{
  public class XamarinFormsProjectTemplateWizardPage : WizardPage
  {
    /// <summary>
    /// Key under which the portable-versus-shared choice is kept between wizard runs; it reads as
    /// true when unset.
    /// </summary>
    const string UsePortableClassLibraryPropertyName = "Xamarin.Forms.ProjectConfigurationWizard.UsePortableClassLibrary";

    const string organizationKey = "OrganizationIdentifierKey";
    const string placeholderOrganization = "com.companyname";
    const string placeholderAppName = "AppName";

    /// <summary>
    /// Parameter names the template is asked about in SetDefaultParameters, and the Has* properties
    /// keep the answers.
    /// </summary>
    const string crossPlatIdentifiers = "CrossPlatIdentifiers";
    const string targetPlatform = "TargetPlatform";
    const string sharedCode = "SharedCode";
    const string xaml = "Xaml";

    XamarinFormsProjectTemplateWizard wizard;
    IXamarinFormsProjectConfigurationViewBackend view;

    public bool HasCrossPlatIdentifiers { get; private set; }

    public bool HasTargetPlatform { get; private set; }

    public bool HasSharedCode { get; private set; }

    public bool HasIOS { get; private set; }

    public bool HasXaml { get; private set; }

    public XamarinFormsProjectTemplateWizardPage(XamarinFormsProjectTemplateWizard wizard)
    {
      this.wizard = wizard;
      SetDefaultParameters();

      // Forced to false after the defaults are applied, which also matches what UpdateCanMoveNext
      // yields while AppName is still empty; later setter calls recompute it.
      this.CanMoveToNextPage = false;
    }

    void SetDefaultParameters()
    {
      // The portable setter also sets the shared flag to the inverse, writes both shared-code
      // parameters and stores the choice back to PropertyService.
      IsPortableClassLibrarySelected = PropertyService.Get (UsePortableClassLibraryPropertyName, true);
      IsSharedProjectSelected = !IsPortableClassLibrarySelected;

      // A platform starts checked only when its project type can be created, and Enabled copies
      // that, so an unsupported platform stays unchecked and disabled.
      IsIOSTargetPlatformChecked = AreIOSProjectsSupported();
      IsIOSTargetPlatformEnabled = IsIOSTargetPlatformChecked;
      HasIOS = Platform.IsMac;

      IsAndroidTargetPlatformChecked = AreAndroidProjectsSupported();
      IsAndroidTargetPlatformEnabled = IsAndroidTargetPlatformChecked;

      HasCrossPlatIdentifiers = wizard.IsSupportedParameter (crossPlatIdentifiers);
      HasTargetPlatform = wizard.IsSupportedParameter (targetPlatform);
      HasSharedCode = wizard.IsSupportedParameter (sharedCode);
      HasXaml = wizard.IsSupportedParameter (xaml);

      // Needs wizard to be set first, because the OrganizationIdentifier setter writes the
      // generated identifiers into wizard.Parameters.
      RestoreOrganisationIdentifier();
    }

    private void UpdateCanMoveNext()
    {
      // Next requires at least one platform plus a non-blank app name and organization; for
      // example, Android checked with AppName "Demo" and organization "com.acme" allows it.
      CanMoveToNextPage = (IsIOSTargetPlatformChecked || IsAndroidTargetPlatformChecked)
        && !String.IsNullOrWhiteSpace(this.AppName)
        && !String.IsNullOrWhiteSpace(this.OrganizationIdentifier);
    }

    protected override object CreateNativeWidget()
    {
      // The view is created once and reused on later calls, and it is given a back-reference to
      // this page.
      if (this.view == null)
      {
        this.view = new GtkXamarinFormsProjectConfigurationWidget();
        this.view.WizardPage = this;
      }

      return this.view;
    }

    public override string Title
    {
      get
      {
        return GettextCatalog.GetString ("Configure your " + wizard.Parameters ["TemplateName"]);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (this.view != null)
      {
        this.view.Dispose();
      }
    }

    string appName = string.Empty;

    public string AppName {
      get {
        return this.appName;
      }
      set {
        // The trimmed name feeds AppName and, via GenerateValidProjectName, ProjectName; a null
        // value fails at Trim.
        this.appName = value.Trim();
        this.wizard.Parameters ["AppName"] = this.appName;
        this.wizard.Parameters ["ProjectName"] = NewProjectConfiguration.GenerateValidProjectName (this.appName);
        // Identifiers and the Next state are recomputed on every change.
        GenerateIdentifier();
        UpdateCanMoveNext();
      }
    }

    public string GetAppIconLabel()
    {
      var appName = AppName.Trim();
      return !String.IsNullOrEmpty(appName) ? appName : GettextCatalog.GetString("Untitled");
    }

    public string GetShortAppName()
    {
      // Returns the first two characters, so "MyApp" gives "My"; names of two characters or fewer
      // come back whole.
      return AppName.Length > 2 ? AppName.Substring(0, 2) : AppName;
    }

    string organization = string.Empty;

    public string OrganizationIdentifier {
      get {
        return this.organization;
      }
      set {
        this.organization = value.Trim();
        // Each change is persisted right away, so RestoreOrganisationIdentifier brings it back on
        // the next wizard run.
        PropertyService.Set (organizationKey, this.organization);
        GenerateIdentifier();
        UpdateCanMoveNext();
      }
    }

    void RestoreOrganisationIdentifier()
    {
      var org = PropertyService.Get<string>(organizationKey);
      // A missing or empty stored value falls back to com.companyname, and the setter also
      // generates the first identifiers.
      OrganizationIdentifier = String.IsNullOrEmpty(org) ? placeholderOrganization : org;
    }

    string androidIdentifier = string.Empty;

    public string AndroidIdentifier {
      get {
        return this.androidIdentifier;
      }
      set {
        this.androidIdentifier = value;
        this.wizard.Parameters ["AndroidAppIdentifier"] = this.androidIdentifier;
      }
    }

    string iOSIdentifier = string.Empty;

    public string IOSIdentifier {
      get {
        return this.iOSIdentifier;
      }
      set {
        this.iOSIdentifier = value;
        this.wizard.Parameters ["IOSAppIdentifier"] = this.iOSIdentifier;
      }
    }

    void GenerateIdentifier()
    {
      // Empty parts become placeholders, so an empty app name yields identifiers ending in
      // ".appname".
      var organization = String.IsNullOrEmpty(OrganizationIdentifier) ? placeholderOrganization : OrganizationIdentifier;
      var appName = String.IsNullOrEmpty(AppName) ? placeholderAppName : AppName;

      // The Android identifier uses underscores as replacements and the iOS identifier uses
      // hyphens.
      AndroidIdentifier = XamarinFormsProjectTemplateWizardPage.CanonicalizeIdentifier (organization, appName, "_");
      IOSIdentifier = XamarinFormsProjectTemplateWizardPage.CanonicalizeIdentifier (organization, appName, "-");
    }

    /// <summary>
    /// Example with "My Co." and "Hello World!" and replacement "_": the organization becomes
    /// "My_Co" and the app part "Hello_World", giving "my_co.hello_world"; with "-" the result is
    /// "my-co.hello-world".
    /// </summary>
    static string CanonicalizeIdentifier(string organizationID, string appNameID, string replacementString)
    {
      var regexRepeated = string.Format("{0}+", replacementString);

      // Replace anything in first half of identifier that's invalid or a separator.
      // Allow periods since they are valid and wanted in this part, disallow starting with a number afterwards
      var organization = Regex.Replace(organizationID, @"[^\w\d.-]|^\d", replacementString);

      // Collapse repeated replacements and separators
      organization = Regex.Replace(organization, regexRepeated, replacementString);
      organization = Regex.Replace(organization, @"\.+", ".");

      // Remove unwanted characters and separator from the beginning and end
      organization = organization.Trim(replacementString.ToCharArray());
      // Only a trailing period is removed, so joining with the period below does not produce "..".
      organization = organization.TrimEnd('.');

      // This is applied to the second half of identifier that's allowed to start with a number
      var appName = Regex.Replace(appNameID, @"[^\w\d-]|^\d", replacementString);
      appName = Regex.Replace(appName, regexRepeated, replacementString);
      appName = appName.Trim(replacementString.ToCharArray());

      // The result is lowercased as a whole.
      return string.Format("{0}.{1}", organization, appName).ToLower();
    }

    /// <summary>
    /// Enabled flags are set once from project support and have no public setter.
    /// </summary>
    public bool IsIOSTargetPlatformEnabled { get; private set; }

    bool isIOSTargetPlatformChecked = false;

    public bool IsIOSTargetPlatformChecked {
      get {
        return this.isIOSTargetPlatformChecked;
      }
      set {
        this.isIOSTargetPlatformChecked = value;
        // Stored as CreateMonoTouchProject, which ConfigureWizard reads when it picks UI-test
        // projects.
        this.wizard.Parameters ["CreateMonoTouchProject"] = value.ToString();
        UpdateCanMoveNext();
      }
    }

    public bool IsAndroidTargetPlatformEnabled { get; private set; }

    bool isAndroidTargetPlatformChecked = false;

    public bool IsAndroidTargetPlatformChecked {
      get {
        return this.isAndroidTargetPlatformChecked;
      }
      set {
        this.isAndroidTargetPlatformChecked = value;
        // Stored as CreateAndroidProject, which ConfigureWizard also reads.
        this.wizard.Parameters ["CreateAndroidProject"] = value.ToString();
        UpdateCanMoveNext();
      }
    }

    bool AreIOSProjectsSupported()
    {
      return MonoDevelop.Projects.Services.ProjectService.CanCreateProject ("MonoTouch");
    }
    bool AreAndroidProjectsSupported()
    {
      return MonoDevelop.Projects.Services.ProjectService.CanCreateProject ("MonoDroid");
    }

    bool isSharedProjectSelected = false;

    public bool IsSharedProjectSelected {
      get {
        return this.isSharedProjectSelected;
      }
      set {
        this.isSharedProjectSelected = value;
        // The two shared-code flags stay inverse. The other field is written directly, so the
        // portable setter and its PropertyService write do not run.
        this.isPortableClassLibrarySelected = !this.isSharedProjectSelected;
        UpdateSharedCodeTemplateParameters();
      }
    }

    bool isPortableClassLibrarySelected = false;

    public bool IsPortableClassLibrarySelected {
      get {
        return this.isPortableClassLibrarySelected;
      }
      set {
        this.isPortableClassLibrarySelected = value;
        this.isSharedProjectSelected = !this.isPortableClassLibrarySelected;
        // Only this setter persists the choice, so selecting shared code through
        // IsSharedProjectSelected is not remembered.
        PropertyService.Set (UsePortableClassLibraryPropertyName, value);
        UpdateSharedCodeTemplateParameters();
      }
    }

    bool isXamlSelected = false;

    public bool IsXamlSelected {
      get {
        return this.isXamlSelected;
      }
      set {
        this.isXamlSelected = value;
        // Written only when set; SetDefaultParameters does not touch this parameter.
        this.wizard.Parameters ["UseXaml"] = value.ToString();
      }
    }

    void UpdateSharedCodeTemplateParameters()
    {
      // Both parameters are written together so the template always sees one true and one false.
      this.wizard.Parameters ["CreateSharedAssetsProject"] = this.isSharedProjectSelected.ToString();
      this.wizard.Parameters ["CreatePortableDotNetProject"] = this.isPortableClassLibrarySelected.ToString();
    }
  }
}
