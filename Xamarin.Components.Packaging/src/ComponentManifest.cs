/*
 * Reads a Manifest.xml stream into an object and rejects anything malformed. FromStream checks, in
 * this order, that the XML is well formed, that the root element is named component, that the
 * format is a known integer, that the version element is not blank, and then that each sample has
 * an id and that the root has an id. Every failure throws InvalidManifestException, including
 * malformed XML, so callers need to handle that one type only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Components.Packaging.Model;

namespace Xamarin.Components.Packaging
{
	/// <summary>
	/// The component's Manifest.xml, in the form PackageCreator writes it.
	/// </summary>
	public class ComponentManifest
	{
		/// <summary>
		/// Only format 1 is accepted.
		/// </summary>
		public static readonly int[] KnownFormats = new [] { 1 };

		/// <summary>
		/// Needs at least one character, each an ASCII letter, a digit, '-', '.' or a space; "My
		/// Sample-1.0" passes and "a/b" fails.
		/// </summary>
		static readonly Regex sampleIdRegex = new Regex (@"^[A-Za-z0-9\-. ]+$");

		public class Sample
		{
			public string Id { get; set; }
		}

		public string Id { get; private set; }
		public string Version { get; private set; }
		public IEnumerable<Sample> Samples { get; private set; }
		public IEnumerable<PackageDependency> PackageDependencies { get; private set; }

		public bool HasPackageDependencies ()
		{
			return PackageDependencies.Any ();
		}

		public static ComponentManifest FromStream (Stream stream)
		{
			XDocument doc;
			try {
				doc = XDocument.Load (stream);
			} catch (XmlException ex) {
				// The XmlException is wrapped so that callers catch only InvalidManifestException.
				throw new InvalidManifestException ("Manifest is not valid XML: " + ex.Message);
			}
			var root = doc.Root;
			// Compared with the unqualified name, so a root element in an XML namespace fails this
			// check.
			if (root.Name != "component")
				throw new InvalidManifestException ("Manifest root element must be 'component'.");

			int format;
			// GetRequiredAttribute throws first when format is missing or blank, so the message
			// below always has a value; format="2" or format="x" ends as "Manifest format is not
			// known: 2" or "... x".
			if (!int.TryParse ((string)GetRequiredAttribute (root, "format"), NumberStyles.Integer, CultureInfo.InvariantCulture, out format) || !KnownFormats.Contains (format))
				throw new InvalidManifestException ("Manifest format is not known: " + root.Attribute ("format").Value);

			var version = root.Element ("version");
			if (version == null || String.IsNullOrWhiteSpace (version.Value))
				throw new InvalidManifestException ("Manifest has no version.");

			// ToList runs the selection at once, so a sample without an id throws here, before any
			// id is checked against the pattern.
			var samples = root.Elements ("samples").Elements ("sample").Select (el => new Sample { Id = (string)GetRequiredAttribute (el, "id") }).ToList ();
			foreach (var sample in samples)
				CheckSampleId (sample.Id);

			// The root id is checked only after every sample passes, so a bad sample id is
			// reported ahead of a missing root id.
			return new ComponentManifest {
				Id = (string)GetRequiredAttribute (root, "id"),
				Version = version.Value.Trim (),
				Samples = samples,
				PackageDependencies = root.Elements ("packages").Elements ("package").Select (PackageDependency.FromElement).ToList (),
			};
		}

		public static XAttribute GetRequiredAttribute (XElement element, string name)
		{
			var attribute = element.Attribute (name);
			// An attribute holding only whitespace counts as missing.
			if (attribute == null || String.IsNullOrWhiteSpace (attribute.Value))
				throw new InvalidManifestException (String.Format ("Manifest element '{0}' has no '{1}' attribute.", element.Name, name));
			return attribute;
		}

		public static void CheckSampleId (string id)
		{
			if (id == null || !sampleIdRegex.IsMatch (id))
				throw new InvalidManifestException ("Sample id '" + id + "' may contain only letters, digits, dashes, spaces, and full stops.");
		}
	}
}
