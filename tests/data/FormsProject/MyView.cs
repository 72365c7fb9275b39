namespace FormsProject
{
	public class MyView : Xamarin.Forms.ContentView
	{
	}
}
