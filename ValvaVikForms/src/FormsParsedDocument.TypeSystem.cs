/*
 * Presents the parsed XAML to the type system as at most one unresolved type. The x:Class root
 * becomes a type definition whose members are private fields, one for each element that carries an
 * x:Name attribute, and each field records the source region of its element. Errors and the type
 * list are built on first read and cached in fields. Both rely on parseErrors, XDocument,
 * RootNamespace and RootType, which the constructor sets. ParsedFile wraps this document in a new
 * XamlUnresolvedFile on every read.
 */
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.NRefactory.TypeSystem;
using ICSharpCode.NRefactory.TypeSystem.Implementation;
using MonoDevelop.Xml.Dom;

namespace ValvaVik.Forms
{
  /// <summary>
  /// The parsed file as the type system sees it: the x:Class type with a field for each x:Name.
  /// </summary>
  public partial class FormsParsedDocument
  {
    IList<Error> errors;
    IList<IUnresolvedTypeDefinition> topLevelTypeDefinitions;

    public IList<Error> Errors {
      get {
        // The XML parser's errors are converted to type-system errors once, keeping message, line
        // and column, and every later read returns that same list.
        return errors ?? (errors = parseErrors.Select (e => new Error (ErrorType.Error, e.Message, e.Line, e.Column)).ToList ());
      }
    }

    public IList<IUnresolvedTypeDefinition> TopLevelTypeDefinitions {
      get {
        if (topLevelTypeDefinitions == null) {
          topLevelTypeDefinitions = new List<IUnresolvedTypeDefinition> ();
          // With no x:Class, RootType is null, so the list stays empty and no x:Name is collected.
          if (RootType != null) {
            // The region spans the whole root element, so a location anywhere inside the root
            // falls within this type.
            var type = new DefaultUnresolvedTypeDefinition (RootNamespace, RootType) { Region = RegionOf (XDocument.RootElement) };
            AddFields (type, XDocument.RootElement);
            topLevelTypeDefinitions.Add (type);
          }
        }
        return topLevelTypeDefinitions;
      }
    }

    // Inner elements come first, so the member found at a location is the innermost named one.
    void AddFields (DefaultUnresolvedTypeDefinition type, XElement element)
    {
      foreach (var child in element.Elements)
        AddFields (type, child);
      // An x:Name on the root element also becomes a field, and two elements with the same name
      // add two fields.
      var name = XamlAttribute (element, "Name");
      if (name != null)
        type.Members.Add (new DefaultUnresolvedField (type, name.Value) { Region = RegionOf (element), Accessibility = Accessibility.Private });
    }

    DomRegion RegionOf (XElement element)
    {
      // Copies the element's begin and end line and column into a region tagged with this file's
      // name.
      return new DomRegion (FileName, element.Region.BeginLine, element.Region.BeginColumn, element.Region.EndLine, element.Region.EndColumn);
    }

    public override IUnresolvedFile ParsedFile {
      get { return new XamlUnresolvedFile (this); }
    }
  }
}
