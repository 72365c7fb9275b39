/*
 * Declares a disposable view backend that holds a reference to its wizard page.
 */
using System;

namespace ValvaVik.Forms
{
  public interface IXamarinFormsProjectConfigurationViewBackend: IDisposable
  {
    XamarinFormsProjectTemplateWizardPage WizardPage {
      get;
      set;
    }
  }
}
