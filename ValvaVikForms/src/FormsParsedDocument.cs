using System;
using System.Collections.Generic;
using System.Linq;
using MonoDevelop.Ide.TypeSystem;
using MonoDevelop.Xml.Dom;
using MonoDevelop.Xml.Parser;

namespace ValvaVik.Forms
{
  /// <summary>
  /// A parsed Forms XAML file: its XML tree and the class that x:Class names.
  /// </summary>
  public partial class FormsParsedDocument : ParsedDocument
  {
    readonly List<XmlParseError> parseErrors;
    readonly string xamlPrefix;

    public FormsParsedDocument (string fileName, string content) : base (fileName)
    {
      var parser = XmlParser.Parse (content);
      XDocument = parser.Document;
      parseErrors = parser.Errors;
      // The prefix of the XAML language namespace, x unless the root maps another.
      xamlPrefix = XDocument.RootElement?.Attributes.Where (a => a.Name.Prefix == "xmlns" && a.Value.StartsWith ("http://schemas.microsoft.com/winfx/", StringComparison.Ordinal))
        .Select (a => a.Name.Name).FirstOrDefault () ?? "x";

      // x:Class="Ns.Sub.Type" gives the namespace Ns.Sub and the type Type.
      var xClass = XamlAttribute (XDocument.RootElement, "Class");
      if (xClass != null) {
        var dot = xClass.Value.LastIndexOf ('.');
        RootNamespace = dot < 0 ? "" : xClass.Value.Substring (0, dot);
        RootType = xClass.Value.Substring (dot + 1);
      }
    }

    public XDocument XDocument { get; private set; }

    public string RootNamespace { get; private set; }

    public string RootType { get; private set; }

    /// <summary>
    /// An attribute of the XAML language namespace (x:Name, x:Class) on the element, or null.
    /// </summary>
    XAttribute XamlAttribute (XElement element, string name)
    {
      if (element == null)
        return null;
      return element.Attributes.FirstOrDefault (a => a.Name.Prefix == xamlPrefix && a.Name.Name == name);
    }
  }
}
