/*
 * Loads the F# keyword names once, in the static constructor, into an immutable F# set that can be
 * used for lookups.
 */
using System.Diagnostics;

namespace FSharpKeywords
{
    internal static class KeywordSets
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly Microsoft.FSharp.Collections.FSharpSet<string> Keywords;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static int KeywordCount;
        static KeywordSets()
        {
            // Any duplicate names in the source list collapse into a single entry in the set.
            Keywords = Microsoft.FSharp.Core.ExtraTopLevelOperators.CreateSet<string>(Microsoft.FSharp.Compiler.SourceCodeServices.PrettyNaming.KeywordNames);
        }
    }
}
