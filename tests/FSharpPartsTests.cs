/*
 * Checks that CodeFormatter.BlockType values order, compare, equal and hash by their case alone,
 * and that KeywordSets.Keywords holds F# keywords but not an ordinary identifier.
 */
using System;
using Fantomas;
using FSharpKeywords;
using Xunit;

public class FSharpPartsTests
{
	[Fact]
	public void BlockTypesOrderByCaseAndCompareAboveNull ()
	{
		var ordered = new [] { CodeFormatter.BlockType.List, CodeFormatter.BlockType.Array, CodeFormatter.BlockType.SequenceOrRecord, CodeFormatter.BlockType.Tuple };
		for (int i = 0; i < ordered.Length - 1; i++) {
			Assert.True (ordered [i].CompareTo (ordered [i + 1]) < 0);
			Assert.True (ordered [i + 1].CompareTo ((object)ordered [i]) > 0);
		}
		// A null BlockType ranks below any case, so CompareTo gives exactly 1.
		Assert.Equal (1, CodeFormatter.BlockType.Tuple.CompareTo ((CodeFormatter.BlockType)null));
		Assert.True (CodeFormatter.BlockType.Tuple.IsTuple);
		Assert.False (CodeFormatter.BlockType.Tuple.IsList);
	}

	[Fact]
	public void BlockTypesAreEqualAndHashedByCaseAlone ()
	{
		// A second instance built with case 1, the same case as Array, so equality and hashing are
		// checked apart from reference identity.
		var otherArray = new CodeFormatter.BlockType (1);
		Assert.NotSame (CodeFormatter.BlockType.Array, otherArray);
		Assert.True (CodeFormatter.BlockType.Array.Equals (otherArray));
		Assert.True (CodeFormatter.BlockType.Array.Equals ((object)otherArray));
		Assert.Equal (CodeFormatter.BlockType.Array.GetHashCode (), otherArray.GetHashCode ());
		Assert.Equal (0, CodeFormatter.BlockType.Array.CompareTo (otherArray));
		Assert.False (CodeFormatter.BlockType.Array.Equals (CodeFormatter.BlockType.List));
		Assert.False (CodeFormatter.BlockType.Array.Equals ((object)null));
		// A string holding the case's name is still unequal: equality needs a BlockType.
		Assert.False (CodeFormatter.BlockType.Array.Equals ("Array"));
	}

	[Fact]
	public void KeywordSetHoldsFSharpKeywordsOnly ()
	{
		foreach (var keyword in new [] { "let", "match", "function", "type", "module" })
			Assert.True (KeywordSets.Keywords.Contains (keyword), keyword);
		Assert.False (KeywordSets.Keywords.Contains ("customerName"));
	}
}
