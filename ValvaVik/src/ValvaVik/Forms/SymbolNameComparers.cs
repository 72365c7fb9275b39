using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace ValvaVik.Forms
{
	/// <summary>
	/// Symbols are equal when their names are, so a member that a derived type hides is listed once.
	/// </summary>
	class SymbolNameComparer<T> : IEqualityComparer<T> where T : ISymbol
	{
		public bool Equals (T x, T y)
		{
			return x.Name == y.Name;
		}

		public int GetHashCode (T obj)
		{
			return obj.Name.GetHashCode ();
		}
	}

	class FieldNameComparer : SymbolNameComparer<IFieldSymbol>
	{
		public static readonly FieldNameComparer Instance = new FieldNameComparer ();
	}

	class PropertyNameComparer : SymbolNameComparer<IPropertySymbol>
	{
		public static readonly PropertyNameComparer Instance = new PropertyNameComparer ();
	}

	class EventNameComparer : SymbolNameComparer<IEventSymbol>
	{
		public static readonly EventNameComparer Instance = new EventNameComparer ();
	}
}
