/*
 * Wraps a parsed Forms XAML document as a serializable NRefactory IUnresolvedFile so the type
 * system can find types and members by text location. The constructor copies the top-level types,
 * file name and errors from the parsed document and reads the file's UTC last write time from
 * disk. Lookups go from the top-level type whose region contains the location down through nested
 * types, then search the innermost type's members.
 */
using ICSharpCode.NRefactory;
using ICSharpCode.NRefactory.TypeSystem;
using MonoDevelop.Ide.TypeSystem;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValvaVik.Forms
{
  [Serializable]
  class XamlUnresolvedFile : IUnresolvedFile
  {
    public XamlUnresolvedFile (FormsParsedDocument doc)
    {
      this.TopLevelTypeDefinitions = doc.TopLevelTypeDefinitions;
      this.FileName = doc.FileName;
      this.LastWriteTime = File.GetLastWriteTimeUtc (FileName);
      this.Errors = doc.Errors;
    }

    #region IUnresolvedFile implementation

    public IUnresolvedTypeDefinition GetTopLevelTypeDefinition (TextLocation location)
    {
      return TopLevelTypeDefinitions.FirstOrDefault (t => t.Region.IsInside (location));
    }

    public IUnresolvedTypeDefinition GetInnermostTypeDefinition (TextLocation location)
    {
      IUnresolvedTypeDefinition parent = null, result;

      result = GetTopLevelTypeDefinition (location);
      // The loop stops when no nested type contains the location; parent then holds the last
      // match, or null if no top-level type matched.
      while (result != null) {
        parent = result;
        result = parent.NestedTypes.FirstOrDefault (t => t.Region.IsInside (location));
      }

      return parent;
    }

    public IUnresolvedMember GetMember(TextLocation location)
    {
      var type = GetInnermostTypeDefinition(location);
      if (type == null)
        return null;
      return type.Members.FirstOrDefault(e => e.Region.IsInside(location));
    }

    public string FileName { get; private set; }
    public DateTime? LastWriteTime { get; set; }
    public IList<IUnresolvedTypeDefinition> TopLevelTypeDefinitions { get; private set; }

    public IList<IUnresolvedAttribute> AssemblyAttributes {
      // A new empty list is returned on every access, so additions are not kept.
      get { return new List<IUnresolvedAttribute> (); }
    }

    public IList<IUnresolvedAttribute> ModuleAttributes {
      get { return new List<IUnresolvedAttribute> (); }
    }

    public IList<Error> Errors { get; private set; }
    #endregion
  }
}
