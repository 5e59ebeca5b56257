/*
 * Each test parses C# text into an in-memory compilation and runs ReflectionRegistrationGenerator
 * on it, with in-memory XAML pages as additional files. It then inspects the generated
 * registration file. Registered pulls the type names out of that source. Two tests also emit and
 * load the result to run its module initializer.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using SolmeTix.Trimming;
using SolmeTix.Trimming.Generator;
using Xunit;

namespace SolmeTix.Tests;

public class GeneratorTests
{
    private const string _xaml2009 = "xmlns:x='http://schemas.microsoft.com/winfx/2009/xaml'";

    /// <summary>
    /// Every assembly on the test host's trusted platform list is referenced, SolmeTix.Trimming.dll
    /// included; NothingIsGeneratedWithoutTheTrimmingRuntime filters that one out.
    /// </summary>
    private static readonly MetadataReference[] _references =
        ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
        .Select(path => (MetadataReference)MetadataReference.CreateFromFile(path))
        .ToArray();

    [Fact]
    public void KeepAttributesAndMarkerInterfacesRegisterTypes()
    {
        var (source, output) = Generate("""
            namespace SolmeTix { public interface IFrame { } }
            namespace App
            {
                using SolmeTix.Trimming;
                [KeepForReflection] public class Kept { public void Run() { } public T Make<T>() => default; void Hidden() { } }
                public class Derived : Kept { }
                public class WithMember { [KeepForReflection] public int Value; [KeepForReflection] public class Inner { public void Go() { } } }
                [KeepForReflection] public interface IKept { }
                public class Implementer : IKept { }
                public class Frame : SolmeTix.IFrame { }
                public class Plain { public void Run() { } }
            }
            """);

        // Kept and IKept are attributed; Derived extends Kept, Implementer implements IKept, Frame
        // implements SolmeTix.IFrame, and WithMember and Inner are reached through attributed
        // members, while Plain stays out. Assert.Equal compares order too, and nested types use
        // the reflection form with '+'.
        Assert.Equal(new[] { "App.Derived", "App.Frame", "App.IKept", "App.Implementer", "App.Kept", "App.WithMember+Inner",
            "App.WithMember" }, Registered(source));
        // Here the nested type is named with '.'; methods such as Run and Make get dependencies,
        // while private Hidden must not appear at all.
        Assert.Contains("DynamicDependency(\"Go\", \"App.WithMember.Inner\", \"App\")", source);
        Assert.Contains("DynamicDependency(\"Run\", \"App.Kept\", \"App\")", source);
        // Make``1 is the documentation-ID form of a generic method with one type parameter.
        Assert.Contains("DynamicDependency(\"Make``1\", \"App.Kept\", \"App\")", source);
        Assert.DoesNotContain("Hidden", source);
        Assert.Empty(output.GetDiagnostics().Where(diagnostic => diagnostic.Severity == DiagnosticSeverity.Error));
    }

    [Fact]
    public void XamlPagesRegisterTheirClassAndDerivedTypes()
    {
        // The third page has no closing '/>', and App.Plain is not expected among the registered
        // names.
        var (source, _) = Generate("""
            namespace App
            {
                public partial class MainPage { }
                public class SubPage : MainPage { }
                public partial class OldPage { }
                public class Plain { }
            }
            """,
            $"<Page {_xaml2009} x:Class='App.MainPage' />",
            "<Page xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' x:Class='App.OldPage' />",
            $"<Page {_xaml2009} x:Class='App.Plain'");

        // MainPage and OldPage come from x:Class under both XAML namespaces; SubPage is added
        // because it derives from MainPage.
        Assert.Equal(new[] { "App.MainPage", "App.OldPage", "App.SubPage" }, Registered(source));
    }

    [Fact]
    public void SerializedAndStoredModelsRegisterTheirWholeGraph()
    {
        // Serializer and SQLiteConnection are declared here with empty bodies, in namespaces
        // SolmeTix.Json and SQLite, and Use.Run calls each of their methods once.
        var (source, _) = Generate("""
            namespace SolmeTix.Json
            {
                public static class Serializer
                {
                    public static string Serialize(object value) => "";
                    public static T Deserialize<T>(string json) => default;
                    public static string AsJson(this object value) => "";
                    public static void Log(object value) { }
                }
            }
            namespace SQLite
            {
                public class SQLiteConnection { public void Query(string query, object[] arguments) { } }
            }
            namespace App
            {
                using SolmeTix.Json;
                public class Order { public Customer Buyer { get; set; } public System.Collections.Generic.List<Line> Lines; }
                public class Customer { }
                public class Line { }
                public class ExtraImplementation : IExtra { }
                public class SpecialOrder : Order { public IExtra Extra { get; set; } }
                public interface IExtra { }
                public class Reply { }
                public class Note { }
                public class Parameter { }
                public class Logged { }
                public static class Use
                {
                    public static void Run(SQLite.SQLiteConnection connection)
                    {
                        Serializer.Serialize(new Order());
                        Serializer.Deserialize<Reply>("{}");
                        new Note().AsJson();
                        connection.Query("select", new object[] { new Parameter() });
                        Serializer.Log(new Logged());
                    }
                }
            }
            """);

        // Serialize(new Order()) brings Order, Customer by property, Line by List<Line> element,
        // derived SpecialOrder, and through its IExtra property both IExtra and
        // ExtraImplementation; Reply comes from the type argument, Note from AsJson and Parameter
        // from the Query argument array, while Logged, passed only to Log, stays out.
        Assert.Equal(new[] { "App.Customer", "App.ExtraImplementation", "App.IExtra", "App.Line", "App.Note", "App.Order", "App.Parameter", "App.Reply", "App.SpecialOrder" },
            Registered(source));
    }

    [Fact]
    public void ModuleInitializerRegistersEachTypeAtStart()
    {
        var (_, output) = Generate("""
            namespace App { public class Outer { [SolmeTix.Trimming.KeepForReflection] public class Inner { } } }
            """);
        var assembly = Load(output);

        // Running the module constructor invokes the generated initializer, which fills the static
        // ReflectionTypes of the test process.
        RuntimeHelpers.RunModuleConstructor(assembly.ManifestModule.ModuleHandle);

        // _types is private, so it is read by reflection; the check relies on the loaded assembly
        // binding to the test's own copy of SolmeTix.Trimming.
        var registered = (ConcurrentDictionary<Type, byte>)typeof(ReflectionTypes)
            .GetField("_types", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Assert.Contains(assembly.GetType("App.Outer+Inner"), registered.Keys);
    }

    [Fact]
    public void ModuleInitializerThrowsWhereANameDoesNotResolve()
    {
        // The page names App.Missing, which is declared nowhere, so the generated lookup fails
        // once the initializer runs.
        var (_, output) = Generate("namespace App { public class Plain { } }", $"<Page {_xaml2009} x:Class='App.Missing' />");
        var assembly = Load(output);

        Assert.Throws<TypeInitializationException>(
            () => RuntimeHelpers.RunModuleConstructor(assembly.ManifestModule.ModuleHandle));
    }

    [Fact]
    public void NothingIsGeneratedWithoutTheTrimmingRuntime()
    {
        // Even with an IFrame implementer and a XAML page, no tree at all is expected once
        // SolmeTix.Trimming.dll is missing from the references.
        var compilation = CSharpCompilation.Create("App",
            new[] { CSharpSyntaxTree.ParseText("namespace SolmeTix { public interface IFrame { } public class Frame : IFrame { } }") },
            _references.Where(reference => !reference.Display.EndsWith("SolmeTix.Trimming.dll", StringComparison.Ordinal)));

        var result = Driver($"<Page {_xaml2009} x:Class='App.MainPage' />").RunGenerators(compilation).GetRunResult();

        Assert.Empty(result.GeneratedTrees);
    }

    private static (string Source, Compilation Output) Generate(string code, params string[] xaml)
    {
        var compilation = CSharpCompilation.Create("App", new[] { CSharpSyntaxTree.ParseText(code) }, _references,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        Driver(xaml).RunGeneratorsAndUpdateCompilation(compilation, out var output, out _);
        // Single throws unless exactly one tree has this file name, so every test also checks that
        // the file is produced.
        var generated = output.SyntaxTrees.Single(tree => tree.FilePath.EndsWith("SolmeTix.ReflectionRegistration.g.cs", StringComparison.Ordinal));
        return (generated.ToString(), output);
    }

    private static GeneratorDriver Driver(params string[] xaml)
    {
        // Each XAML text becomes an additional file named by its index: Page0.xaml, Page1.xaml and
        // so on.
        return CSharpGeneratorDriver.Create(new[] { new ReflectionRegistrationGenerator().AsSourceGenerator() },
            xaml.Select((text, index) => (AdditionalText)new XamlFile($"Page{index}.xaml", text)));
    }

    private static string[] Registered(string source)
    {
        // Captures the name inside Register(global::System.Type.GetType("…, App"; App is the
        // assembly name every compilation here is given.
        return Regex.Matches(source, "Register\\(global::System.Type.GetType\\(\"([^\"]+), App\"")
            .Select(match => match.Groups[1].Value)
            .ToArray();
    }

    private static Assembly Load(Compilation compilation)
    {
        using var stream = new MemoryStream();
        Assert.True(compilation.Emit(stream).Success);
        // Emit leaves the stream at its end, so it is rewound before loading; each load gets a new
        // collectible context.
        stream.Position = 0;
        return new AssemblyLoadContext("App", isCollectible: true).LoadFromStream(stream);
    }

    private sealed class XamlFile(string path, string text) : AdditionalText
    {
        public override string Path => path;

        public override SourceText GetText(CancellationToken cancellationToken = default) => SourceText.From(text);
    }
}
