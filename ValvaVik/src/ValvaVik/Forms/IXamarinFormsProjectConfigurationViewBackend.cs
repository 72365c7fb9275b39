/*
 * Disposable view backend exposing a settable Xamarin.Forms template wizard page.
 */
using System;

namespace ValvaVik.Forms
{
	public interface IXamarinFormsProjectConfigurationViewBackend : IDisposable
	{
		XamarinFormsProjectTemplateWizardPage WizardPage { get; set; }
	}
}
