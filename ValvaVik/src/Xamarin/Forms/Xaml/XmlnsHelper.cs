/*
 * Maps XAML element names and xmlns declarations to CLR namespaces. Unprefixed names and the Forms
 * schema URI resolve to Xamarin.Forms, while other prefixes are resolved by parsing their
 * clr-namespace segment through ParseXmlns.
 */
using System;
using MonoDevelop.Projects;
using MonoDevelop.Xml.Dom;
using Mono.Addins;
using System.Collections.Generic;

namespace Xamarin.Forms.Xaml
{
	static class XmlnsHelper
	{
		static bool IsCustom (string ns)
		{
			return "http://xamarin.com/schemas/2014/forms" != ns;
		}

		public static string ResolveFullTypeName (XName name, XDocument xdoc)
		{
			// We take for granted that prefix is one of declared prefixes, otherwise XmlSchemaCompletion wouldn't return the type.
			if (!name.HasPrefix)
				return "Xamarin.Forms." + name.Name;
			if (xdoc == null)
				return null;
			// Example: with xmlns:local="clr-namespace:App.Views;assembly=App", the name
			// local:Card yields App.Views.Card; an undeclared prefix falls through to
			// Xamarin.Forms.
			foreach (var attr in xdoc.RootElement.Attributes) {
				if (attr.Name.Prefix != "xmlns")
					continue;
				if (attr.Name.Name != name.Prefix)
					continue;

				if (!IsCustom (attr.Value))
					return "Xamarin.Forms." + name.Name;
				string ns, asm;
				XmlnsHelper.ParseXmlns (attr.Value, out ns, out asm);
				// A custom URI without a clr-namespace segment gives null.
				if (ns == null)
					return null;
				return ns + "." + name.Name;
			}
			return "Xamarin.Forms." + name.Name;
		}

		public static void ParseXmlns (string xmlns, out string ns, out string asm)
		{
			ns = asm = null;
			foreach (var i in xmlns.Split (new [] {';'})) {
				// 14 and 9 are the lengths of the two keys, and a later duplicate segment
				// overwrites an earlier one.
				if (i.StartsWith ("clr-namespace:", StringComparison.Ordinal))
					ns = i.Substring (14, i.Length - 14);
				else if (i.StartsWith ("assembly=", StringComparison.Ordinal))
					asm = i.Substring (9, i.Length - 9);
			}
		}

		public static List<Tuple<string, string>> GetAllNamespaces (this XDocument xdoc)
		{
			var list = new List<Tuple<string, string>> ();
			// The empty prefix stands for Xamarin.Forms, and declarations without a clr-namespace
			// segment are skipped.
			list.Add (Tuple.Create ("", "Xamarin.Forms"));
			foreach (var attr in xdoc.RootElement.Attributes) {
				if (attr.Name.Prefix != "xmlns")
					continue;

				string ns, asm;
				XmlnsHelper.ParseXmlns (attr.Value, out ns, out asm);
				if (ns != null)
					list.Add (Tuple.Create (attr.Name.Name, ns));
			}
			return list;
		}
	}
}
