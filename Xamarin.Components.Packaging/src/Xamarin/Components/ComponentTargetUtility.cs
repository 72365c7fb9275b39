using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Components
{
	/// <summary>
	/// Maps the lib/ folder names of a package to ComponentTarget and back.
	/// </summary>
	public static class ComponentTargetUtility
	{
		static readonly Dictionary<string, ComponentTarget> directoryNames = new Dictionary<string, ComponentTarget> (StringComparer.OrdinalIgnoreCase) {
			{ "ios", ComponentTarget.iOS },
			{ "android", ComponentTarget.Android },
			{ "mobile", ComponentTarget.Mobile },
			{ "wp7", ComponentTarget.WinPhone_7_0 },
			{ "wp71", ComponentTarget.WinPhone_7_1 },
			{ "wp8", ComponentTarget.WinPhone_8_0 },
			{ "wp81", ComponentTarget.WinPhone_8_1 },
			{ "ios-unified", ComponentTarget.iOS_Unified },
			{ "mac-unified", ComponentTarget.Mac_Unified },
		};

		/// <summary>
		/// Null for a name that no target has.
		/// </summary>
		public static ComponentTarget? FromDirectoryName (string name)
		{
			ComponentTarget target;
			if (name != null && directoryNames.TryGetValue (name, out target))
				return target;
			return null;
		}

		public static string ToDirectoryName (ComponentTarget target)
		{
			return directoryNames.First (pair => pair.Value == target).Key;
		}
	}
}
