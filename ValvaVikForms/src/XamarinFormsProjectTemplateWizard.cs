/*
 * Drives the Xamarin.Forms project template. Every page number gets a new configuration page,
 * which writes the user's choices into Parameters. ConfigureWizard then reads the platform flags
 * that page stored and derives which UI-test projects to create. The final page adds Insights and
 * Test Cloud controls, and created items go to the Insights helper only when UseInsights is true.
 */
using MonoDevelop.Ide.Templates;
using System.Collections.Generic;
using MonoDevelop.Ide.Projects;
using MonoDevelop.Projects;
using Xamarin.Ide.Insights.Templating;
using Xamarin.TestCloud.Gui;

namespace ValvaVik.Forms
{
  public class XamarinFormsProjectTemplateWizard: TemplateWizard
  {
    public override string Id { get { return "Xamarin.Forms.ProjectTemplateWizard"; } }

    public override WizardPage GetPage (int pageNumber)
    {
      return new XamarinFormsProjectTemplateWizardPage (this);
    }

    public override void ConfigureWizard ()
    {
      var useTestCloud = this.Parameters.GetBoolean("UseTestCloud", false);
      var createAndroidProject = this.Parameters.GetBoolean("CreateAndroidProject", false);
      var createNativeProject = this.Parameters.GetBoolean("CreateMonoTouchProject", false);
      // Example: Android and iOS both chosen flags only the cross-platform UI test, Android alone
      // flags only the Android UI test, and neither flags none.
      var createCrossPlatformUITest = createAndroidProject && createNativeProject;
      var createAndroidUITest = createAndroidProject && !createCrossPlatformUITest;
      var createiOSUITest = createNativeProject && !createCrossPlatformUITest;

      // Parameters hold booleans as strings from bool.ToString, so "True" or "False".
      this.Parameters ["CreateUITestProject"] = useTestCloud.ToString();
      this.Parameters ["CreateCrossPlatformUITest"] = createCrossPlatformUITest.ToString();
      this.Parameters ["CreateAndroidUITest"] = createAndroidUITest.ToString();
      this.Parameters ["CreateiOSUITest"] = createiOSUITest.ToString();
    }

    public override IEnumerable<ProjectConfigurationControl> GetFinalPageControls()
    {
      yield return new InsightsProjectConfigurationControl (this.Parameters);
      yield return new TestCloudProjectConfigurationControl (this.Parameters);
    }

    public override void ItemsCreated(IEnumerable<IWorkspaceFileObject> items)
    {
      base.ItemsCreated(items);

      if(this.Parameters.GetBoolean("UseInsights", false)){
        Xamarin.Ide.Insights.Templating.TemplateHelper.HandleItemsCreated(items);
      }
    }
  }
}
