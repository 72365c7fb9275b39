/*
 * Maps a licensed edition to its branding label, mostly the enum name itself, with both Enterprise
 * variants merged and Individual shown as Community.
 */
using Xamarin.Components.Ide.Activation;

namespace Xamarin.IdeCustomization
{
	public static class XamarinEditionExtensions
	{
		public static string GetValvaVikEditionName(this XamarinEdition edition)
		{
			switch (edition) {
			case XamarinEdition.Business:
				return XamarinEdition.Business.ToString ();
			case XamarinEdition.Enterprise:
			case XamarinEdition.EnterpriseUnknown:
				return "Enterprise";
			case XamarinEdition.Indie:
				return XamarinEdition.Indie.ToString ();
			case XamarinEdition.Starter:
				return XamarinEdition.Starter.ToString ();
			case XamarinEdition.Individual:
				return "Community";
			case XamarinEdition.Professional:
				return XamarinEdition.Professional.ToString ();
			case XamarinEdition.TrialBusiness:
				return XamarinEdition.TrialBusiness.ToString ();
			// Unlisted editions get an empty name, which makes the branding revert to the original
			// name and image.
			default:
				return "";
			}
		}
	}
}
