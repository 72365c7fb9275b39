/*
 * Declares the integer _tag field of BlockType and hides it from debugger variable views.
 */
namespace Fantomas
{
  public static partial class CodeFormatter {
    internal partial class BlockType {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly int _tag;
    }
  }
}
