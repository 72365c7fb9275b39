// The few Xamarin.Forms types the completion tests need, declared here for them.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
	/// <summary>
	/// Limited to classes; the constructor keeps nothing, so the property name exists only as the
	/// argument written on each class.
	/// </summary>
	[AttributeUsage (AttributeTargets.Class)]
	public sealed class ContentPropertyAttribute : Attribute
	{
		public ContentPropertyAttribute (string name) { }
	}

	public struct Color { }
	public struct LayoutOptions { }
	public class Keyboard { }
	public class BindableProperty { }

	public enum TextAlignment { Start, Center, End }

	public class BindableObject { }

	public class VisualElement : BindableObject
	{
		public Color BackgroundColor { get; set; }
		public bool IsVisible { get; set; }
	}

	public class View : VisualElement
	{
		public LayoutOptions HorizontalOptions { get; set; }
	}

	/// <summary>
	/// Names Content as the property that takes child content; Layout names Children instead, and
	/// StackLayout and Grid do not repeat the attribute.
	/// </summary>
	[ContentProperty ("Content")]
	public class ContentView : View
	{
		public View Content { get; set; }
	}

	public class Page : VisualElement
	{
		public string Title { get; set; }
		/// <summary>
		/// Protected, so only Page and classes derived from it, such as ContentPage and MainPage,
		/// can reach it.
		/// </summary>
		protected string StyleId { get; set; }
	}

	[ContentProperty ("Content")]
	public class ContentPage : Page
	{
		public View Content { get; set; }
	}

	[ContentProperty ("Children")]
	public abstract class Layout : View
	{
		/// <summary>
		/// Getter-only and starts as an empty list, so children are added to it rather than
		/// assigned.
		/// </summary>
		public IList<View> Children { get; } = new List<View> ();
	}

	public class StackLayout : Layout
	{
		public double Spacing { get; set; }
	}

	public class Grid : Layout
	{
		/// <summary>
		/// Row and column are static members rather than instance properties; GetRow and GetColumn
		/// return 0 for any argument.
		/// </summary>
		public static readonly BindableProperty RowProperty = new BindableProperty ();
		public static readonly BindableProperty ColumnProperty = new BindableProperty ();
		public static int GetRow (BindableObject bindable) { return 0; }
		public static int GetColumn (BindableObject bindable) { return 0; }
	}

	public class Label : View
	{
		/// <summary>The text the label shows.</summary>
		public string Text { get; set; }
		public Color TextColor { get; set; }
		public TextAlignment HorizontalTextAlignment { get; set; }
		/// <summary>
		/// `new` hides VisualElement.BackgroundColor, so which one a caller gets depends on the
		/// static type used.
		/// </summary>
		public new Color BackgroundColor { get; set; }
		/// <summary>
		/// No modifier makes it private to Label.
		/// </summary>
		string Hidden { get; set; }
	}

	public class Button : View
	{
		public string Text { get; set; }
		/// <summary>
		/// An event rather than a property.
		/// </summary>
		public event EventHandler Clicked;
	}

	public class Entry : View
	{
		public Keyboard Keyboard { get; set; }
	}
}
