using System.Threading;
using System.Threading.Tasks;
using MonoDevelop.Ide.TypeSystem;

namespace ValvaVik.Forms
{
  /// <summary>
  /// The parser the IDE calls for .xaml files.
  /// </summary>
  public class XamlTypeSystemParser : TypeSystemParser
  {
    public override Task<ParsedDocument> Parse (ParseOptions options, CancellationToken cancellationToken)
    {
      return Task.FromResult<ParsedDocument> (new FormsParsedDocument (options.FileName, options.Content));
    }
  }
}
