/*
 * Appends the licensed edition to the IDE's long name and swaps the about-box image to match.
 * Initialize records the starting name and image, applies the current edition, then subscribes to
 * entitlement changes, whose handler reruns the update on the main thread. An edition with no
 * label restores the recorded originals.
 */
using System;
using Xamarin.Components.Ide.Activation;
using MonoDevelop.Core;
using MonoDevelop.Ide.Gui.Dialogs;

namespace Xamarin.IdeCustomization
{
	static class ApplicationNameCustomizer
	{
		/// <summary>
		/// Recorded once so that every update builds from the original name and never stacks
		/// suffixes.
		/// </summary>
		static string initialApplicationName;
		static string initialAboutDialogImage;
		/// <summary>
		/// Null until the first update, so the first call always applies branding.
		/// </summary>
		static XamarinEdition? currentEdition;

		public static void Initialize()
		{
			initialApplicationName = BrandingService.ApplicationName;
            initialAboutDialogImage = AboutDialogImage.Name;

			UpdateEntitlements();

            ActivationService.EntitlementsChanged += EntitlementsChanged;
		}

		static void EntitlementsChanged (object sender, EventArgs e)
		{
			Runtime.RunInMainThread (() => UpdateEntitlements ());
		}

		static void UpdateEntitlements()
		{
			var edition = ActivationService.Entitlements.Edition;
			//Try to avoid the installation dancing if possible
			if (currentEdition == edition) {
				return;
			}
			currentEdition = edition;

			var xsEdition = edition.GetValvaVikEditionName ();

			UpdateGlobalMacMenuName (edition);

			if (string.IsNullOrEmpty (xsEdition)) {
				BrandingService.ApplicationLongName = initialApplicationName;
				AboutDialogImage.Name = initialAboutDialogImage;
				return;
			}

            BrandingService.ApplicationLongName = initialApplicationName + " " + xsEdition;
            // For example, Business gives the image name AboutImage-business.png.
            AboutDialogImage.Name = string.Format ("AboutImage-{0}.png", xsEdition.ToLowerInvariant());
		}

		static void UpdateGlobalMacMenuName(XamarinEdition edition)
		{
		}

	}
}
