namespace FormsProject
{
	public partial class MainPage : global::Xamarin.Forms.ContentPage
	{
		private global::Xamarin.Forms.StackLayout stack;
		private global::Xamarin.Forms.Label titleLabel;
		private global::Xamarin.Forms.Button goButton;

		private void InitializeComponent ()
		{
		}
	}
}
