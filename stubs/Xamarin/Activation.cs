// Stand-in for the licence service Xamarin.Components.Ide.Activation. It always refuses: no
// edition is granted, and nothing here can grant one.
using System;

namespace Xamarin.Components.Ide.Activation
{
	public enum XamarinEdition
	{
		None,
		Starter,
		Indie,
		Business,
		Enterprise,
		EnterpriseUnknown,
		Individual,
		Professional,
		TrialBusiness,
	}

	public class Entitlements
	{
		public XamarinEdition Edition {
			get { return XamarinEdition.None; }
		}
	}

	public static class ActivationService
	{
		public static Entitlements Entitlements { get; } = new Entitlements ();

		public static event EventHandler EntitlementsChanged {
			add { }
			remove { }
		}
	}
}
