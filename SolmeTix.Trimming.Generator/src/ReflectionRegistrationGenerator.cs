using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolmeTix.Trimming.Generator;

/// <summary>
/// Scans the compiled sources and the .xaml pages (their root element's x:Class
/// is a page base) for the classes whose members are used through reflection at
/// runtime. These are the types carrying one of the keep attributes, the types
/// deriving from a xaml page class, and everything reachable through the public
/// properties and fields of the types handed to the SolmeTix serializer methods
/// and to SQLite calls. The generator emits a source file whose module
/// initializer registers every one of them with
/// global::SolmeTix.Trimming.ReflectionTypes.
///
/// It also emits one [DynamicDependency] per public ordinary method on each
/// detected type, so the linker keeps that member surface.
/// </summary>
[Generator]
public sealed class ReflectionRegistrationGenerator : IIncrementalGenerator
{
    public void Initialize(IncrementalGeneratorInitializationContext context)
    {
        var types = context.SyntaxProvider
            .CreateSyntaxProvider(
                static (node, _) => node is BaseTypeDeclarationSyntax,
                static (ctx, _) => ctx.SemanticModel.GetDeclaredSymbol(ctx.Node) as INamedTypeSymbol)
            .Where(static type => type is not null)
            .Collect();

        var invocations = context.SyntaxProvider
            .CreateSyntaxProvider(
                static (node, _) => node is InvocationExpressionSyntax,
                static (ctx, _) => SerializationTypes(ctx))
            .Collect();

        var xaml = context.AdditionalTextsProvider
            .Where(static file => file.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
            .Select(static (file, cancellation) => XamlClass(file.GetText(cancellation)?.ToString()))
            .Where(static name => name is not null)
            .Collect();

        context.RegisterSourceOutput(
            types.Combine(invocations).Combine(context.CompilationProvider).Combine(xaml),
            static (output, data) =>
            {
                var xamlNames = new HashSet<string>(data.Right, StringComparer.Ordinal);
                if (data.Left.Right.GetTypeByMetadataName("SolmeTix.Trimming.ReflectionTypes") is null)
                {
                    return;
                }
                var types = data.Left.Left.Left;
                var invocations = data.Left.Left.Right;
                var direct = types.Distinct(SymbolEqualityComparer.Default)
                    .OfType<INamedTypeSymbol>()
                    .Where(type => NeedsReflection(type) || HasXamlBase(type, xamlNames))
                    .ToArray();
                // The closure expands until no type implementing or deriving
                // from a known model adds new ones.
                var models = JsonGraph(invocations.SelectMany(static t => t)).ToList();
                var known = new HashSet<ITypeSymbol>(models, SymbolEqualityComparer.Default);
                bool grew;
                do
                {
                    grew = false;
                    foreach (var type in types)
                    {
                        if (known.Contains(type)) continue;
                        // Class-hierarchy resolution: an interface or a base
                        // type that is a known model makes the type one too.
                        var isModel = type.AllInterfaces.Any(interfaceType => known.Contains(interfaceType));
                        for (var baseType = type.BaseType; !isModel && baseType is not null
                             && baseType.SpecialType != SpecialType.System_Object; baseType = baseType.BaseType)
                        {
                            isModel = known.Contains(baseType);
                        }
                        if (!isModel) continue;
                        foreach (var model in JsonGraph(new[] { type }))
                        {
                            if (known.Add(model))
                            {
                                models.Add(model);
                                grew = true;
                            }
                        }
                    }
                }
                while (grew);
                var reflectable = direct.Concat(models).Distinct(SymbolEqualityComparer.Default)
                    .OfType<INamedTypeSymbol>()
                    .OrderBy(static type => type.ToDisplayString(), StringComparer.Ordinal)
                    .ToArray();
                if (reflectable.Length == 0 && xamlNames.Count == 0)
                {
                    return;
                }
                var code = new StringBuilder();
                code.Append(
                    "// <auto-generated/>\n" +
                    "[assembly: global::SolmeTix.Trimming.ReflectionRegistrationAttribute]\n" +
                    "namespace SolmeTix.Generated { internal static class ReflectionRegistration {\n");
                foreach (var type in reflectable)
                {
                    var memberNames = type.GetMembers().OfType<IMethodSymbol>()
                        .Where(static method => method.DeclaredAccessibility == Accessibility.Public
                            && method.MethodKind == MethodKind.Ordinary)
                        .Select(static method => method.MetadataName + (method.Arity == 0 ? "" : "``" + method.Arity))
                        .Distinct();
                    foreach (var member in memberNames)
                    {
                        code.Append("[global::System.Diagnostics.CodeAnalysis.DynamicDependency(")
                            .Append(Literal(member)).Append(", ")
                            .Append(Literal(MetadataName(type.OriginalDefinition).Replace('+', '.')))
                            .Append(", ").Append(Literal(type.ContainingAssembly.Name)).Append(")]\n");
                    }
                }
                code.Append("[global::System.Runtime.CompilerServices.ModuleInitializer]\n" +
                    "internal static void Initialize() {\n");
                var qualified = reflectable.Select(static type =>
                        MetadataName(type.OriginalDefinition) + ", " + type.ContainingAssembly.Name)
                    .Concat(xamlNames.Select(name => name + ", " + data.Left.Right.AssemblyName))
                    .Distinct(StringComparer.Ordinal)
                    .OrderBy(static name => name, StringComparer.Ordinal)
                    .ToArray();
                foreach (var name in qualified)
                {
                    code.Append("global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType(")
                        .Append(Literal(name))
                        .Append(", throwOnError: true));\n");
                }
                code.Append("}\n}}\n");
                output.AddSource("SolmeTix.ReflectionRegistration.g.cs", code.ToString());
            });

        static string? XamlClass(string? text)
        {
            if (text is null)
            {
                return null;
            }
            try
            {
                using var reader = XmlReader.Create(
                    new StringReader(text),
                    new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                reader.MoveToContent();
                // x:Class of the root element, in the 2009 or the 2006 XAML namespace.
                var value = reader.GetAttribute("Class", "http://schemas.microsoft.com/winfx/2009/xaml")
                    ?? reader.GetAttribute("Class", "http://schemas.microsoft.com/winfx/2006/xaml");
                return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
            }
            catch (XmlException)
            {
                return null;
            }
        }

        static bool HasXamlBase(INamedTypeSymbol type, ISet<string> xamlNames)
        {
            for (INamedTypeSymbol? t = type; t is not null; t = t.BaseType)
            {
                if (xamlNames.Contains(MetadataName(t.OriginalDefinition))) return true;
            }
            return false;
        }

        static IEnumerable<INamedTypeSymbol> JsonGraph(IEnumerable<ITypeSymbol> roots)
        {
            var visited = new HashSet<ITypeSymbol>(SymbolEqualityComparer.Default);
            // Each generic-type definition's interior is expanded once, not
            // once per closed instance.
            var expandedDefinitions = new HashSet<ITypeSymbol>(SymbolEqualityComparer.Default);
            var pending = new Queue<ITypeSymbol>(roots);
            while (pending.Count > 0)
            {
                var type = pending.Dequeue();
                if (!visited.Add(type)) continue;
                if (type is IArrayTypeSymbol array) { pending.Enqueue(array.ElementType); continue; }
                if (type is not INamedTypeSymbol named || named.TypeKind == TypeKind.Delegate) continue;
                foreach (var argument in named.TypeArguments) pending.Enqueue(argument);
                var assembly = named.ContainingAssembly.Name;
                // Framework types are neither registered nor expanded.
                if (assembly is "netstandard" or "mscorlib" || assembly.StartsWith("System.", StringComparison.Ordinal) || assembly.StartsWith("Microsoft.", StringComparison.Ordinal)) continue;
                if (!named.IsAnonymousType) yield return named;
                if (!expandedDefinitions.Add(named.OriginalDefinition)) continue;
                for (var t = named; t is not null && t.SpecialType != SpecialType.System_Object; t = t.BaseType)
                {
                    foreach (var member in t.GetMembers())
                    {
                        if (member.IsStatic) continue;
                        if (member.DeclaredAccessibility != Accessibility.Public) continue;
                        if (member is IPropertySymbol property && !property.IsIndexer) pending.Enqueue(property.Type);
                        if (member is IFieldSymbol field) pending.Enqueue(field.Type);
                    }
                }
            }
        }

        static IEnumerable<ITypeSymbol> SerializationTypes(GeneratorSyntaxContext context)
        {
            var invocation = (InvocationExpressionSyntax)context.Node;
            if (context.SemanticModel.GetSymbolInfo(invocation).Symbol is not IMethodSymbol method)
            {
                return Array.Empty<ITypeSymbol>();
            }
            var ownerNamespace = method.ContainingNamespace?.ToDisplayString() ?? "";
            if (!ownerNamespace.StartsWith("SolmeTix", StringComparison.Ordinal)
                && ownerNamespace != "SQLite")
            {
                return Array.Empty<ITypeSymbol>();
            }
            // In SolmeTix namespaces only the serializer methods count; every
            // SQLite call does.
            var methodNames = new[] { "Serialize", "Deserialize", "AsJson", "OfJson",
                "GetAsJson", "SetAsJson", "Set", "Json", "WithJsonContent",
                "ListenCallback", "Send" };
            if (ownerNamespace != "SQLite" && !methodNames.Contains(method.Name))
            {
                return Array.Empty<ITypeSymbol>();
            }
            var results = new List<ITypeSymbol>(method.TypeArguments);
            foreach (var argument in invocation.ArgumentList.Arguments)
            {
                var expression = argument.Expression;
                var type = context.SemanticModel.GetTypeInfo(expression is TypeOfExpressionSyntax to ? to.Type : expression).Type;
                if (type is not null) results.Add(type);
                // Explicit array arguments, e.g. SQLiteConnection.Query(query, new object[] { ... })
                if (expression is ArrayCreationExpressionSyntax array && array.Initializer != null)
                {
                    foreach (var element in array.Initializer.Expressions)
                    {
                        var elementType = context.SemanticModel.GetTypeInfo(element).Type;
                        if (elementType is not null) results.Add(elementType);
                    }
                }
            }
            // Extension serializers: for `message.AsJson()` the receiver
            // expression's type is the serialized one.
            if (method.IsExtensionMethod && method.Name == "AsJson"
                && invocation.Expression is MemberAccessExpressionSyntax callee)
            {
                var receiver = context.SemanticModel.GetTypeInfo(callee.Expression).Type;
                if (receiver is not null)
                {
                    results.Add(receiver);
                }
            }
            return results;
        }

        static bool NeedsReflection(INamedTypeSymbol type)
        {
            if (type.IsImplicitlyDeclared) return false;
            // A type is kept when it or a base type, one of its members, or one
            // of its interfaces carries a keep attribute, or when it implements
            // one of the binding, frame or prioritized-object interfaces.
            for (INamedTypeSymbol? t = type; t is not null; t = t.BaseType)
            {
                if (t.GetAttributes().Any(IsReflectionAttribute)) return true;
            }
            if (type.GetMembers().Any(static member => member.GetAttributes().Any(IsReflectionAttribute)))
            {
                return true;
            }
            return type.AllInterfaces.Any(interfaceType => interfaceType.ToDisplayString() is "SolmeTix.IBindingController" or "SolmeTix.IFrame" or "SolmeTix.IPrioritizedObject"
                || interfaceType.GetAttributes().Any(IsReflectionAttribute)
                || interfaceType.GetMembers().Any(static member => member.GetAttributes().Any(IsReflectionAttribute)));
        }

        static bool IsReflectionAttribute(AttributeData attribute)
        {
            var name = attribute.AttributeClass?.ToDisplayString();
            return name is "SolmeTix.Trimming.KeepForReflectionAttribute"
                or "System.PreserveAttribute"
                or "SolmeTix.Network.Core.PreserveAttribute"
                or "SolmeTix.Session.PreserveAttribute"
                or "SolmeTix.ServiceAttribute"
                or "SQLite.TableAttribute" or "SQLite.PrimaryKeyAttribute" or "SQLite.ColumnAttribute"
                or "SolmeTix.Extended.Core.PageViewAttribute" or "SolmeTix.Extended.Core.PageViewModelAttribute"
                or "SolmeTix.Extended.Core.ItemViewAttribute" or "SolmeTix.Extended.Core.ItemViewModelAttribute"
                or "SolmeTix.Extended.Core.HeaderViewAttribute" or "SolmeTix.Extended.Core.FooterViewAttribute" or "SolmeTix.Extended.Core.ViewAttribute";
        }

        static string MetadataName(INamedTypeSymbol type)
        {
            if (type.ContainingType is null)
            {
                return ((type.ContainingNamespace.IsGlobalNamespace ? "" : type.ContainingNamespace.ToDisplayString() + ".") + type.MetadataName);
            }
            return MetadataName(type.ContainingType) + "+" + type.MetadataName;
        }

        static string Literal(string value) => SymbolDisplay.FormatLiteral(value, true);
    }
}
