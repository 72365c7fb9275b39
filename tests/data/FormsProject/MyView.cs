/*
 * MyView is a ContentView that adds Items, a settable array of views.
 */
namespace FormsProject
{
	public class MyView : Xamarin.Forms.ContentView
	{
		public Xamarin.Forms.View[] Items { get; set; }
	}
}
