// Stand-in for the IDE host's Roslyn symbol helpers (ICSharpCode.NRefactory6.CSharp): only the
// extension methods the add-ins call.
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace ICSharpCode.NRefactory6.CSharp
{
	public static class SymbolExtensions
	{
		static readonly SymbolDisplayFormat fullNameFormat = new SymbolDisplayFormat (
			typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces,
			genericsOptions: SymbolDisplayGenericsOptions.IncludeTypeParameters);

		/// <summary>
		/// The type and its base classes, the type first.
		/// </summary>
		public static IEnumerable<INamedTypeSymbol> GetBaseTypesAndThis (this ITypeSymbol type)
		{
			for (var current = type as INamedTypeSymbol; current != null; current = current.BaseType)
				yield return current;
		}

		public static IEnumerable<INamedTypeSymbol> GetAllBaseClasses (this INamedTypeSymbol type)
		{
			return type.GetBaseTypesAndThis ().Skip (1);
		}

		public static ITypeSymbol GetReturnType (this ISymbol symbol)
		{
			switch (symbol) {
			case IPropertySymbol property:
				return property.Type;
			case IFieldSymbol field:
				return field.Type;
			case IMethodSymbol method:
				return method.ReturnType;
			case IEventSymbol e:
				return e.Type;
			default:
				return null;
			}
		}

		public static IMethodSymbol GetDelegateInvokeMethod (this ITypeSymbol type)
		{
			return (type as INamedTypeSymbol)?.DelegateInvokeMethod;
		}

		/// <summary>
		/// The namespace-qualified name, such as System.EventArgs.
		/// </summary>
		public static string GetFullName (this ITypeSymbol type)
		{
			return type.ToDisplayString (fullNameFormat);
		}

		/// <summary>
		/// The name GetTypeByMetadataName takes, such as Xamarin.Forms.Color or N.Outer+Inner`1.
		/// </summary>
		public static string GetFullMetadataName (this ITypeSymbol type)
		{
			var name = type.MetadataName;
			for (var outer = type.ContainingType; outer != null; outer = outer.ContainingType)
				name = outer.MetadataName + "+" + name;
			var ns = type.ContainingNamespace;
			return ns == null || ns.IsGlobalNamespace ? name : ns.ToDisplayString () + "." + name;
		}

		/// <summary>
		/// Whether code inside the type (or member) within may use the symbol, by the symbol's
		/// declared accessibility.
		/// </summary>
		public static bool IsAccessibleWithin (this ISymbol symbol, ISymbol within)
		{
			var withinType = within as INamedTypeSymbol ?? within.ContainingType;
			var declaringType = symbol.ContainingType;
			bool sameAssembly = SymbolEqualityComparer.Default.Equals (symbol.ContainingAssembly, within.ContainingAssembly);
			switch (symbol.DeclaredAccessibility) {
			case Accessibility.Public:
				return true;
			case Accessibility.Internal:
				return sameAssembly;
			case Accessibility.Private:
				return declaringType != null && Enclosing (withinType).Any (t => SymbolEqualityComparer.Default.Equals (t.OriginalDefinition, declaringType.OriginalDefinition));
			case Accessibility.Protected:
				return Derives (withinType, declaringType);
			case Accessibility.ProtectedOrInternal:
				return sameAssembly || Derives (withinType, declaringType);
			case Accessibility.ProtectedAndInternal:
				return sameAssembly && Derives (withinType, declaringType);
			default:
				return false;
			}
		}

		static IEnumerable<INamedTypeSymbol> Enclosing (INamedTypeSymbol type)
		{
			for (var current = type; current != null; current = current.ContainingType)
				yield return current;
		}

		// Whether the type, or a type it is nested in, is or derives from the declaring type.
		static bool Derives (INamedTypeSymbol type, INamedTypeSymbol declaringType)
		{
			if (declaringType == null)
				return false;
			return Enclosing (type).Any (t => t.GetBaseTypesAndThis ().Any (b => SymbolEqualityComparer.Default.Equals (b.OriginalDefinition, declaringType.OriginalDefinition)));
		}
	}
}
