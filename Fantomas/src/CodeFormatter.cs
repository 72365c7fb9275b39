/*
 * Represents one of four kinds of bracketed block (list, array, sequence-or-record and tuple) as
 * an object whose only state is an integer tag from 0 to 3. Each case is reached through a static
 * property that returns a shared instance, and the Is* properties test the tag. Ordering, equality
 * and hashing are all worked out from the tag alone. Instances with the same tag therefore compare
 * equal and hash alike, and the cases sort in tag order: List, Array, SequenceOrRecord, Tuple.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Fantomas
{
  public static partial class CodeFormatter {
    internal partial class BlockType : IComparable<CodeFormatter.BlockType>, IComparable, IEquatable<CodeFormatter.BlockType>, IStructuralEquatable, IStructuralComparable {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal static readonly CodeFormatter.BlockType _unique_List = new CodeFormatter.BlockType(0);
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal static readonly CodeFormatter.BlockType _unique_Array = new CodeFormatter.BlockType(1);
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal static readonly CodeFormatter.BlockType _unique_SequenceOrRecord = new CodeFormatter.BlockType(2);
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal static readonly CodeFormatter.BlockType _unique_Tuple = new CodeFormatter.BlockType(3);
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal BlockType(int _tag)
      {
        this._tag = _tag;
      }
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal static CodeFormatter.BlockType List
      {
        // The F# CompilationMapping attribute marks this getter as union case 0. That index lines
        // up with the tag the shared List instance carries.
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
        get
        {
          return CodeFormatter.BlockType._unique_List;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal bool IsList
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
          // Every case test reads Tag, so each answer depends only on the stored number and not on
          // which object it is.
          return this.Tag == 0;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal static CodeFormatter.BlockType Array
      {
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
        get
        {
          return CodeFormatter.BlockType._unique_Array;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal bool IsArray
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.Tag == 1;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal static CodeFormatter.BlockType SequenceOrRecord
      {
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
        get
        {
          return CodeFormatter.BlockType._unique_SequenceOrRecord;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal bool IsSequenceOrRecord
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.Tag == 2;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal static CodeFormatter.BlockType Tuple
      {
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 3)]
        get
        {
          return CodeFormatter.BlockType._unique_Tuple;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal bool IsTuple
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.Tag == 3;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int Tag
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this._tag;
        }
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        // Builds the debugger text with F# structured printing using the %+0.8A format.
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<CodeFormatter.BlockType, string>, Unit, string, string>("%+0.8A")).Invoke(this);
      }

      public int CompareTo(CodeFormatter.BlockType other)
      {
        // A null receiver sorts before any instance, and two nulls compare as 0.
        if (this == null)
          return other != null ? -1 : 0;
        else if (other == null)
          return 1;
        // The difference of tags gives the sign of the result. For example, Array (1) against
        // Tuple (3) gives -2, so Array sorts first. With tags limited to 0 to 3 the subtraction
        // cannot overflow.
        return this._tag - other._tag;
      }

      public int CompareTo(object obj)
      {
        // The cast throws InvalidCastException for an object of another type. Null passes the cast
        // and falls into the branch that returns 1.
        return this.CompareTo((CodeFormatter.BlockType)obj);
      }

      public int CompareTo(object other, IComparer comp)
      {
        // Casts before the null checks, so a non-BlockType argument throws here. Ordering then
        // follows the same tag rule as the typed CompareTo.
        CodeFormatter.BlockType blockType = (CodeFormatter.BlockType)other;
        if (this == null)
          return other != null ? -1 : 0;
        else if (blockType == null)
          return 1;
        return this._tag - blockType._tag;
      }

      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
          return 0;
        // Each case hashes to its own tag (List falls to the default 0), which keeps hashing
        // consistent with tag-based Equals.
        switch (this.Tag)
        {
          case 1:
            return 1;
          case 2:
            return 2;
          case 3:
            return 3;
          default:
            return 0;
        }
      }

      public sealed override int GetHashCode()
      {
        // Hashes through the structural overload using F#'s generic equality comparer, so both
        // paths give the same number.
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this == null)
          return obj == null;
        // A null argument or an object of any other type fails this cast and is treated as
        // unequal.
        CodeFormatter.BlockType blockType = obj as CodeFormatter.BlockType;
        if (blockType == null)
          return false;
        return this._tag == blockType._tag;
      }

      public bool Equals(CodeFormatter.BlockType other)
      {
        if (this == null)
          return other == null;
        if (other == null)
          return false;
        return this._tag == other._tag;
      }

      public sealed override bool Equals(object obj)
      {
        // Non-BlockType arguments and null give false here; anything else is decided by the typed
        // Equals, which compares tags.
        CodeFormatter.BlockType other = obj as CodeFormatter.BlockType;
        if (other != null)
          return this.Equals(other);
        else
          return false;
      }
    }
  }
}
