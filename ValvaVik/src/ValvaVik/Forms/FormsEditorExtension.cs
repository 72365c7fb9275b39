/*
 * Extends XML editor completion for Xamarin.Forms XAML by resolving element and attribute names to
 * Roslyn symbols and offering child types, property elements, attributes, attached properties and
 * attribute values. Each of the three overridden completion entry points first takes the base XML
 * results. It then builds a fresh XamlCompletionContext holding the project compilation, the
 * parsed document, its prefix/namespace pairs and the code-behind type, and hands it to helper
 * methods. ResolveType turns a prefixed XName into a metadata name and looks it up in the
 * compilation. IsAccessable filters members against the code-behind type. Choosing an event
 * attribute yields an item that also inserts a handler stub into the code-behind class.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.CodeAnalysis;

using MonoDevelop.Ide.CodeCompletion;
using MonoDevelop.Xml.Dom;
using MonoDevelop.Ide.TypeSystem;
using System.Linq;
using ICSharpCode.NRefactory6.CSharp;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using MonoDevelop.Core;
using MonoDevelop.Projects;
using MonoDevelop.Refactoring;
using MonoDevelop.Ide.Editor.Extension;
using Microsoft.CodeAnalysis.Text;
using MonoDevelop.Ide;
using MonoDevelop.Xml.Editor;

using Xamarin.Forms.Xaml;

namespace ValvaVik.Forms
{
    public class FormsEditorExtension : BaseXmlEditorExtension
    {
        /// <summary>
        /// Per-request bundle of lookup state; CreateContext rebuilds it on every completion call,
        /// so nothing here outlives one request.
        /// </summary>
        class XamlCompletionContext
        {
            public Compilation Compilation {
                get;
                set;
            }
            public FormsParsedDocument ParsedDocument {
                get;
                set;
            }
            /// <summary>
            /// Item1 is used as the XML prefix and Item2 as the dotted CLR namespace, as
            /// FillInheritedTypes reads them.
            /// </summary>
            public List<Tuple<string, string>> Usings {
                get;
                set;
            }

            public XDocument XDocument {
                get;
                set;
            }

            /// <summary>
            /// Null when the root type is not found in the compilation; IsAccessable then admits
            /// every symbol, and event handler completion is skipped.
            /// </summary>
            public INamedTypeSymbol ThisType {
                get;
                set;
            }
        }
        /// <summary>
        /// Completion item for an event attribute value: it inserts the handler name as text and
        /// then generates the handler method in the code-behind type.
        /// </summary>
        class CreateEventHandleCompletionData : CompletionData
        {
            readonly SyntaxNode eventHandlerSyntax;
            readonly ITypeSymbol symbol;
            readonly Location part;
            readonly MonoDevelop.Projects.Project project;
            public CreateEventHandleCompletionData(string name, MonoDevelop.Projects.Project project, SyntaxNode eventHandler, ITypeSymbol symbol, Location part) : base(name, "md-newmethod")
            {
                this.project = project;
                this.part = part;
                this.symbol = symbol;
                eventHandlerSyntax = eventHandler;
            }

            /// <summary>
            /// The base call runs first so the name is in the XAML before code generation switches
            /// the cursor into the declaration at the stored location.
            /// </summary>
            public override void InsertCompletionText(CompletionListWindow window, ref KeyActions ka, KeyDescriptor descriptor)
            {
                base.InsertCompletionText(window, ref ka, descriptor);

                CodeGenerationService.InsertMemberWithCursor(GettextCatalog.GetString("Add event handler"), project, symbol, part, eventHandlerSyntax);
            }
        }

         async  Task <XamlCompletionContext> CreateContext(CancellationToken token)
        {
            var result = new XamlCompletionContext();
            result.Compilation = await  TypeSystemService.GetCompilationAsync(DocumentContext.Project, token);
            // A direct cast, so a parsed document of any other type throws InvalidCastException
            // here.
            result.ParsedDocument = (FormsParsedDocument) CU;
            result.XDocument = result.ParsedDocument.XDocument;
            // Builds the metadata name of the code-behind type: with RootNamespace "MyApp" and
            // RootType "MainPage" it looks up "MyApp.MainPage"; with an empty namespace it looks
            // up "MainPage" alone.
            result.ThisType = result.Compilation.GetTypeByMetadataName(string.IsNullOrEmpty(result.ParsedDocument.RootNamespace) ? result.ParsedDocument.RootType : result.ParsedDocument.RootNamespace + "." + result.ParsedDocument.RootType);
            result.Usings = result.XDocument.GetAllNamespaces();

            return result;
        }
        /// <summary>
        /// Order of results: base XML elements, then Forms child types and property elements, then
        /// miscellaneous begin tags.
        /// </summary>
        protected override async  Task<CompletionDataList> GetElementCompletions(CancellationToken token)
        {
            var list = await  base.GetElementCompletions (token);
            var ctx = await CreateContext(token);
            AddFormsElementCompletionData(list, ctx);
            BaseXmlEditorExtension.AddMiscBeginTags(list);
            return list;
        }

        protected override async Task<CompletionDataList> GetAttributeCompletions(IAttributedXObject attributedOb, Dictionary<string, string> existingAtts, CancellationToken token)
        {
            var list = await  base.GetAttributeCompletions (attributedOb, existingAtts, token);
            // The key is compared as the exact string "x:Name", so x:Name is offered until that
            // attribute is present.
            if (!existingAtts.ContainsKey("x:Name"))
                list.Add(new MonoDevelop.Xml.Completion.XmlCompletionData("x:Name"));
            var ctx = await CreateContext (token);
            
            // The element's own properties and events are added before attached properties taken
            // from the element one step further out.
            AddControlPropertiesAndEvents (list, ctx, attributedOb, existingAtts);
            AddControlAttachedProperties (list, ctx, attributedOb, existingAtts);
            
            return list;
        }

        /// <summary>
        /// Walks the tracker's node stack, keeping only XElement nodes, and returns the name at
        /// position skip in that sequence; if there are too few elements it returns default(XName),
        /// which ResolveType then has to handle.
        /// </summary>
        XName GetParentElementName(int skip)
        {

            foreach (var el in Tracker.Engine.Nodes.OfType<XElement>())
            {
                if (skip > 0)
                {
                    skip--;
                    continue;
                }
                return el.Name;
            }
            return default(XName);
        }

        /// <summary>
        /// An attached property is recognised by a pair: a static field named XProperty and a
        /// static method named GetX. For example, a field "RowProperty" with a method "GetRow" on a
        /// type whose MetadataName is "Grid" gives "Grid.Row". Methods come only from the type
        /// itself, while fields come from it and its base types.
        /// </summary>
        void AddControlAttachedProperties(CompletionDataList list, XamlCompletionContext context, IAttributedXObject attributedOb, Dictionary<string, string> existingAtts)
        {
            var controlTypeOnParent = ResolveType(context, GetParentElementName(1));
            if (controlTypeOnParent == null)
                return;
            var methods = controlTypeOnParent.GetMembers().OfType<IMethodSymbol>().Where(m => m.IsStatic && m.Name.StartsWith("Get", StringComparison.Ordinal) && IsAccessable(m, context)).Select(m => m.Name.Remove(0, 3)).ToArray();
            // FieldNameComparer keeps one static field per name, so a name declared on several
            // types in the chain is offered once.
            foreach (var el in controlTypeOnParent.GetBaseTypesAndThis().SelectMany(arg => arg.GetMembers()).OfType<IFieldSymbol>().Where(f => f.IsStatic).Distinct(FieldNameComparer.Instance))
            {

                // The length test excludes a field named exactly "Property", which would leave an
                // empty attached-property name.
                if (el.Name.Length > "Property".Length && el.Name.EndsWith("Property", StringComparison.Ordinal))
                {
                    var s = el.Name.Remove(el.Name.Length - "Property".Length);
                    if (methods.Contains(s) && IsAccessable(el, context))
                    {
                        var name = string.Format("{0}.{1}", controlTypeOnParent.MetadataName, s);
                        // Names already written on the element are skipped, so completion offers
                        // each attached property only once.
                        if (existingAtts != null && existingAtts.ContainsKey(name)){
                            continue;
                        }
                        list.Add(new MonoDevelop.Xml.Completion.XmlCompletionData(name, Ambience.GetSummaryMarkup(el), MonoDevelop.Xml.Completion.XmlCompletionData.DataType.XmlAttribute)
                        {
                            Icon = el.GetStockIcon()
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Produces "void Name(params) { throw new NotImplementedException(); }", taking parameter
        /// names from the delegate's Invoke method and writing parameter types as full names so the
        /// stub does not depend on usings.
        /// </summary>
        static SyntaxNode CreateEventHandlerSyntax(string eventHandlerName, ITypeSymbol delegateType)
        {
            var delegateInvokeMethod = delegateType.GetDelegateInvokeMethod();
            return SyntaxFactory.MethodDeclaration(SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.VoidKeyword)), SyntaxFactory.Identifier(eventHandlerName))
                .WithParameterList(SyntaxFactory.ParameterList(SyntaxFactory.SeparatedList(delegateInvokeMethod.Parameters.Select(p =>
                    SyntaxFactory.Parameter(SyntaxFactory.Identifier(p.Name)).WithType(SyntaxFactory.IdentifierName(p.Type.GetFullName()))))))
                .WithBody(SyntaxFactory.Block(SyntaxFactory.SingletonList<StatementSyntax>(SyntaxFactory.ThrowStatement(SyntaxFactory.ObjectCreationExpression(SyntaxFactory.IdentifierName("NotImplementedException")).WithArgumentList(SyntaxFactory.ArgumentList())))));
        }

        protected override async Task<CompletionDataList> GetAttributeValueCompletions(IAttributedXObject attributedOb, XAttribute att, CancellationToken token)
        {
            var list =  await base.GetAttributeValueCompletions (attributedOb, att, token);
            var ctx = await CreateContext (token);
            AddAttributeValueCompletionData (list, attributedOb, att, ctx);
			
            return list;
        }

        /// <summary>
        /// Checks run in a fixed order: a settable-or-not property with the attribute's name,
        /// otherwise an event, then boolean, enum, and three known Forms types; any other property
        /// type adds nothing.
        /// </summary>
        void AddAttributeValueCompletionData(CompletionDataList list, IAttributedXObject attributedOb, XAttribute att, XamlCompletionContext context)
        {
            var propertyType = ResolveType(context, attributedOb.Name);
            if (propertyType == null)
                return;
            // Matches on the attribute's full name, so a prefixed name such as "Grid.Row" finds
            // neither a property nor an event and ends the method with no values.
            var p = propertyType.GetBaseTypesAndThis().SelectMany(x => x.GetMembers()).OfType<IPropertySymbol>().FirstOrDefault(ps => ps.Name == att.Name.FullName);
            if (p == null)
            {
                var event_ = propertyType.GetBaseTypesAndThis().SelectMany(x => x.GetMembers()).OfType<IEventSymbol>().FirstOrDefault(ps => ps.Name == att.Name.FullName);
                if (event_ == null || context.ThisType == null)
                    return;
                // For an event named "Clicked" the suggested handler is "Handle_Clicked".
                var eventHandlerName = "Handle_" + event_.Name;

                // The handler stub is inserted at a declaration of the code-behind type whose file
                // does not end in ".g.cs", so generated partial files are skipped; First throws if
                // every location of the type is in such a file.
                list.Add(new CreateEventHandleCompletionData(eventHandlerName, DocumentContext.Project, CreateEventHandlerSyntax(eventHandlerName, event_.Type), context.ThisType, context.ThisType.Locations.First(l => !l.SourceTree.FilePath.EndsWith(".g.cs", StringComparison.Ordinal))));
                return;
            }
            if (p.Type.SpecialType == SpecialType.System_Boolean)
            {
                list.Add("true", new IconId("md-literal"));
                list.Add("false", new IconId("md-literal"));
                return;
            }
            var type = p.Type as INamedTypeSymbol;
            if (type != null && type.TypeKind == TypeKind.Enum)
            {
                // Enum values are its static fields; only those accessible from the code-behind
                // type are listed.
                var members = type.GetMembers();

                foreach (var field in members.OfType<IFieldSymbol>())
                {
                    if (!IsAccessable(field, context))
                        continue;
                    if (!field.IsStatic)
                        continue;
                    list.Add(field.Name, new IconId("md-literal"), Ambience.GetSummaryMarkup(field));
                }
            }
            else
            {
                // Matched by full metadata name, so a type with the same short name in another
                // namespace gets no values.
                switch (p.Type.GetFullMetadataName())
                {
                    case "Xamarin.Forms.Color":
                        list.AddRange(new[] {
                                new CompletionData ("Transparent", new IconId ("#00000000")),
                                new CompletionData ("Aqua", new IconId ("#00FFFF")),
                                new CompletionData ("Black", new IconId ("#000000")),
                                new CompletionData ("Blue", new IconId ("#0000FF")),
                                new CompletionData ("Fuchsia", new IconId ("#FF00FF")),
                                new CompletionData ("Gray", new IconId ("#808080")),
                                new CompletionData ("Green", new IconId ("#008000")),
                                new CompletionData ("Lime", new IconId ("#00FF00")),
                                new CompletionData ("Maroon", new IconId ("#800000")),
                                new CompletionData ("Navy", new IconId ("#000080")),
                                new CompletionData ("Olive", new IconId ("#808000")),
                                new CompletionData ("Purple", new IconId ("#800080")),
                                new CompletionData ("Red", new IconId ("#FF0000")),
                                new CompletionData ("Silver", new IconId ("#C0C0C0")),
                                new CompletionData ("Teal", new IconId ("#008080")),
                                new CompletionData ("White", new IconId ("#FFFFFF")),
                                new CompletionData ("Yellow", new IconId ("#FFFF00"))
                            });
                        break;
                    case "Xamarin.Forms.LayoutOptions":
                        list.Add("Start");
                        list.Add("Center");
                        list.Add("End");
                        list.Add("Fill");
                        list.Add("StartAndExpand");
                        list.Add("CenterAndExpand");
                        list.Add("EndAndExpand");
                        list.Add("FillAndExpand");
                        break;
                    case "Xamarin.Forms.Keyboard":
                        list.Add("Chat");
                        list.Add("Telephone");
                        list.Add("Numeric");
                        list.Add("Url");
                        list.Add("Text");
                        list.Add("Email");
                        list.Add("Default");
                        break;
                }
            }
        }

        /// <summary>
        /// Offers child elements for the element being filled in, either from the parent's content
        /// property or, inside a property element, from that property.
        /// </summary>
        void AddFormsElementCompletionData(CompletionDataList list, XamlCompletionContext context)
        {
            var skip = 0;
            var parentElementName = GetParentElementName(skip);
            // When the element at position 0 has no valid name, the search moves one element
            // further out, and that shift carries into the grandparent lookup below.
            if (!parentElementName.IsValid)
            {
                skip++;
                parentElementName = GetParentElementName(skip);
            }

            var parentElement = ResolveType(context, parentElementName);
            if (parentElement != null)
            {
                // Base types are walked in turn and only the first type carrying
                // ContentPropertyAttribute is used.
                var contentPropertyAttribute = context.Compilation.GetTypeByMetadataName ("Xamarin.Forms.ContentPropertyAttribute");
                foreach (var symbol in parentElement.GetBaseTypesAndThis())
                {
                    var attr = symbol.GetAttributes().FirstOrDefault(a => a.AttributeClass == contentPropertyAttribute);
                    if (attr != null)
                    {
                        // The attribute's first constructor argument is read as the content
                        // property's name.
                        var contentPropertyName = (string)attr.ConstructorArguments.First().Value;
                        FillWithElements(list, context, symbol, contentPropertyName);
                        break;
                    }
                }

                // Settable properties are also offered as property elements, e.g.
                // "Grid.RowDefinitions" for a type with MetadataName "Grid".
                foreach (var el in parentElement.GetBaseTypesAndThis().SelectMany(arg => arg.GetMembers()).OfType<IPropertySymbol>().Distinct(PropertyNameComparer.Instance))
                {
                    if (el.SetMethod == null)
                        continue;
                    if (!IsAccessable(el, context))
                        continue;
                    list.Add(string.Format("{0}.{1}", parentElement.MetadataName, el.Name), el.GetStockIcon(), Ambience.GetSummaryMarkup(el));
                }
            }
            else
            {
                // The parent did not resolve to a type, so it is treated as a property element
                // such as "StackLayout.Children" and checked against the grandparent.
                skip++;
                var grandParentElement = ResolveType (context, GetParentElementName(skip));

                if (grandParentElement == null)
                    return;

                // The name must contain exactly one dot, neither first nor last: for
                // "StackLayout.Children" the dot is at 11, the prefix "StackLayout" must equal the
                // grandparent's MetadataName, and "Children" becomes the property to fill.
                var pointPosition = parentElementName.Name.IndexOf('.');
                if (pointPosition < 1)
                    return;
                if (pointPosition == parentElementName.Name.Length - 1)
                    return;
                if (pointPosition != parentElementName.Name.LastIndexOf('.'))
                    return;

                if (grandParentElement.MetadataName != parentElementName.Name.Remove(pointPosition))
                    return;

                var propertyName = parentElementName.Name.Substring(pointPosition + 1);
                FillWithElements(list, context, grandParentElement, propertyName);
            }
        }

        /// <summary>
        /// Finds the property on the type first and then on its base classes. If its type
        /// implements ICollection&lt;T&gt;, types assignable to T are offered. Otherwise the
        /// property's own type is offered, but only when the property has a setter.
        /// </summary>
        static void FillWithElements(CompletionDataList list, XamlCompletionContext context, INamedTypeSymbol type, string propertyName)
        {
            var property = type.GetMembers().OfType<IPropertySymbol>().FirstOrDefault(p => p.Name == propertyName) ?? type.GetAllBaseClasses().SelectMany(b => b.GetMembers()).OfType<IPropertySymbol>().FirstOrDefault(p => p.Name == propertyName);
            if (property == null)
                return;

            var propertyReturnType = property.GetReturnType() as INamedTypeSymbol;
            if (propertyReturnType == null)
                return;
            var enumerableType = propertyReturnType.AllInterfaces.FirstOrDefault(i => i.OriginalDefinition.SpecialType == SpecialType.System_Collections_Generic_ICollection_T);

            if (enumerableType != null)
                propertyReturnType = enumerableType.TypeArguments.First() as INamedTypeSymbol;
            else if (property.SetMethod == null)
                return;

            FillInheritedTypes(list, context, propertyReturnType);
        }

        /// <summary>
        /// Returns null when the element's namespace cannot be resolved to a type name or the
        /// compilation has no type with that metadata name.
        /// </summary>
        static INamedTypeSymbol ResolveType(XamlCompletionContext context, XName elementName)
        {
            var fullTypeName = XmlnsHelper.ResolveFullTypeName(elementName, context.XDocument);
            if (fullTypeName == null)
                return null;
            return context.Compilation.GetTypeByMetadataName(fullTypeName);
        }

        /// <summary>
        /// For each declared namespace, the namespace symbol is found by walking its dotted
        /// segments down from the global namespace; a missing segment skips that namespace.
        /// </summary>
        static void FillInheritedTypes(CompletionDataList list, XamlCompletionContext context, INamedTypeSymbol type)
        {
            foreach (var usng in context.Usings)
            {
                var ns = context.Compilation.GlobalNamespace;
                foreach (var n in usng.Item2.Split('.'))
                {
                    if (ns == null)
                        break;
                    ns = ns.GetNamespaceMembers().FirstOrDefault(s => s.Name == n);
                }
                if (ns == null)
                    continue;
                // A candidate must be concrete, non-static and accessible. It must also be the
                // requested type or derive from it, and have an accessible parameterless
                // constructor, since XAML creates elements with no arguments.
                foreach (var namedType in ns.GetTypeMembers().Where(t => !t.IsAbstract && !t.IsStatic && IsAccessable(t, context)))
                {
                    if (namedType != type && !namedType.GetAllBaseClasses().Any(bt => bt == type))
                        continue;
                    if (!namedType.Constructors.Any(c => c.Parameters.Length == 0 && IsAccessable(c, context)))
                        continue;
                    // Types from the "Xamarin.Forms" namespace are listed without a prefix; others
                    // get theirs, e.g. prefix "local" with a type "MyButton" gives
                    // "local:MyButton".
                    if (usng.Item2 == "Xamarin.Forms")
                    {
                        list.Add(namedType.Name, namedType.GetStockIcon(), Ambience.GetSummaryMarkup(namedType));
                    }
                    else
                    {
                        list.Add(usng.Item1 + ":" + namedType.Name, namedType.GetStockIcon(), Ambience.GetSummaryMarkup(namedType));
                    }
                }
            }
        }

        /// <summary>
        /// A symbol passes if it is public, if there is no code-behind type to test against, or if
        /// it is accessible from within the code-behind type.
        /// </summary>
        static bool IsAccessable(ISymbol symbol, XamlCompletionContext context)
        {
            return symbol.DeclaredAccessibility == Accessibility.Public || context.ThisType == null || symbol.IsAccessibleWithin(context.ThisType);
        }
        /// <summary>
        /// Offers settable properties and then events of the element's type and its bases,
        /// deduplicated by name and skipping names already present on the element.
        /// </summary>
        static void AddControlPropertiesAndEvents(CompletionDataList list, XamlCompletionContext context, IAttributedXObject attributedOb, Dictionary<string, string> existingAtts)
        {
            var controlType = ResolveType(context, attributedOb.Name);
            if (controlType == null)
                return;

            foreach (var el in controlType.GetBaseTypesAndThis().SelectMany(arg => arg.GetMembers()).OfType<IPropertySymbol>().Distinct(PropertyNameComparer.Instance))
            {
                if (el.SetMethod == null)
                    continue;
                if (existingAtts != null && (existingAtts.ContainsKey(el.Name) || !IsAccessable(el, context)))
                    continue;
                list.Add(new MonoDevelop.Xml.Completion.XmlCompletionData(el.Name, Ambience.GetSummaryMarkup(el), MonoDevelop.Xml.Completion.XmlCompletionData.DataType.XmlAttribute)
                {
                    Icon = el.GetStockIcon()
                });
            }
            foreach (var el in controlType.GetBaseTypesAndThis().SelectMany(arg => arg.GetMembers()).OfType<IEventSymbol>().Distinct(EventNameComparer.Instance))
            {
                if (existingAtts != null && existingAtts.ContainsKey(el.Name))
                    continue;
                if (!IsAccessable(el, context))
                    continue;
                list.Add(new MonoDevelop.Xml.Completion.XmlCompletionData(el.Name, Ambience.GetSummaryMarkup(el), MonoDevelop.Xml.Completion.XmlCompletionData.DataType.XmlAttribute)
                {
                    Icon = el.GetStockIcon()
                });
            }
        }
    }
}
