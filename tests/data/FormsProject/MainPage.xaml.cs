/*
 * MainPage's constructor runs InitializeComponent, which the generated partial half declares
 * empty.
 */
using System;
using Xamarin.Forms;

namespace FormsProject
{
	public partial class MainPage : ContentPage
	{
		public MainPage ()
		{
			InitializeComponent ();
		}
	}
}
