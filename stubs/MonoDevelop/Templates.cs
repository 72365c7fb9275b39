// Stand-in for the IDE host's project template API (MonoDevelop.Ide.Templates, .Ide.Projects):
// only the members the add-ins call. The IDE itself is not available here; see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MonoDevelop.Projects;

namespace MonoDevelop.Ide.Templates
{
	/// <summary>
	/// The template's parameters, which a wizard reads and writes.
	/// </summary>
	public class TemplateParameters : IEnumerable<KeyValuePair<string, string>>
	{
		readonly SortedDictionary<string, string> values = new SortedDictionary<string, string> ();

		public string this [string name] {
			get {
				string value;
				return values.TryGetValue (name, out value) ? value : "";
			}
			set { values [name] = value; }
		}

		public bool GetBoolean (string name, bool defaultValue)
		{
			bool value;
			return bool.TryParse (this [name], out value) ? value : defaultValue;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator ()
		{
			return values.GetEnumerator ();
		}

		IEnumerator IEnumerable.GetEnumerator ()
		{
			return GetEnumerator ();
		}
	}

	public abstract class TemplateWizard
	{
		public abstract string Id { get; }

		public TemplateParameters Parameters { get; set; } = new TemplateParameters ();

		/// <summary>
		/// The template's supported parameters, separated by ';'.
		/// </summary>
		public string SupportedParameters { get; set; } = "";

		public bool IsSupportedParameter (string name)
		{
			return SupportedParameters.Split (';').Select (p => p.Trim ()).Contains (name);
		}

		public abstract WizardPage GetPage (int pageNumber);

		public virtual void ConfigureWizard ()
		{
		}

		public virtual IEnumerable<ProjectConfigurationControl> GetFinalPageControls ()
		{
			yield break;
		}

		public virtual void ItemsCreated (IEnumerable<IWorkspaceFileObject> items)
		{
		}
	}

	public abstract class WizardPage : IDisposable
	{
		object nativeWidget;

		public bool CanMoveToNextPage { get; set; }

		public abstract string Title { get; }

		/// <summary>
		/// The page's widget, which the host puts into its dialog.
		/// </summary>
		public object NativeWidget {
			get { return nativeWidget ?? (nativeWidget = CreateNativeWidget ()); }
		}

		protected abstract object CreateNativeWidget ();

		public void Dispose ()
		{
			Dispose (true);
		}

		protected virtual void Dispose (bool disposing)
		{
		}
	}

	/// <summary>
	/// A control on the wizard's final page.
	/// </summary>
	public abstract class ProjectConfigurationControl
	{
		object nativeWidget;

		public object NativeWidget {
			get { return nativeWidget ?? (nativeWidget = CreateNativeWidget ()); }
		}

		protected abstract object CreateNativeWidget ();
	}
}

namespace MonoDevelop.Ide.Projects
{
	public static class NewProjectConfiguration
	{
		/// <summary>
		/// Keeps the letters, digits, '_', '.' and '-' of a name.
		/// </summary>
		public static string GenerateValidProjectName (string name)
		{
			var valid = new StringBuilder ();
			foreach (var c in name)
				if (char.IsLetterOrDigit (c) || c == '_' || c == '.' || c == '-')
					valid.Append (c);
			return valid.ToString ();
		}
	}
}
