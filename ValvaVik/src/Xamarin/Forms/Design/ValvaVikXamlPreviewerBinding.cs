/*
 * Registers a view display binding titled "XAML Viewer" whose CanHandle always returns false, so
 * it never claims a file, and which is never offered as the default.
 */
using MonoDevelop.Core;
using MonoDevelop.Ide.Gui;
using MonoDevelop.Projects;

namespace Xamarin.Forms.Design
{
	public class ValvaVikXamlPreviewerBinding : IViewDisplayBinding
	{
		public bool CanUseAsDefault {
			get 
			{
				return false;	
			}
		}

		public string Name {
			get {
				return GettextCatalog.GetString ("XAML Viewer");
			}
		}

		public ViewContent CreateContent (FilePath fileName, string mimeType, Project ownerProject)
		{
			return null;
		}

		public bool CanHandle (FilePath fileName, string mimeType, Project ownerProject)
		{
			return false;
		}
	}
}
