// Stand-in for Xamarin.Forms' XamlG build task, as a Roslyn incremental source generator.
//
// For each .xaml file passed as an AdditionalFiles item that has an x:Class, it writes
//     partial class <x:Class>
//     {
//         private <ElementType> <x:Name>;            // one per x:Name outside DataTemplate/ControlTemplate
//         private void InitializeComponent()
//         {
//             global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(<x:Class>));
//             <x:Name> = this.FindByName<ElementType>("<x:Name>");
//         }
//     }
// Field types: the Forms schema -> global::Xamarin.Forms.X; "clr-namespace:NS[;assembly=A]" / "using:NS" -> global::NS.X;
// other URIs -> the namespaces given by [XmlnsDefinition] in referenced assemblies (and, for
// http://xamarin.com/schemas/2020/toolkit, the CommunityToolkit namespaces), the first where the type exists;
// x:TypeArguments make generic types. x:FieldModifier is honoured. C# keywords are escaped (x:Name="this" -> @this).
//
// A .xaml whose x:Class is not declared in the compilation (its code-behind is not built) is skipped (info XFB003).
//
// Resource naming rule: none is needed. LoadFromXaml(this, typeof(C)) looks through every embedded resource ending in
// ".xaml" in C's assembly and takes the one whose root x:Class is C's full name, so the app only has to embed its
// .xaml files (default manifest names are fine): <EmbeddedResource Include="src/**/*.xaml" />.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

namespace Xamarin.Forms.Build
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string XNs2006 = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string ToolkitNs = "http://xamarin.com/schemas/2020/toolkit";
        static readonly string[] ToolkitNamespaces =
        {
            "Xamarin.CommunityToolkit.UI.Views", "Xamarin.CommunityToolkit.Behaviors", "Xamarin.CommunityToolkit.Converters",
            "Xamarin.CommunityToolkit.Effects", "Xamarin.CommunityToolkit.Extensions", "Xamarin.CommunityToolkit.Markup",
            "Xamarin.CommunityToolkit.ObjectModel", "Xamarin.CommunityToolkit.UI",
        };
        static readonly Dictionary<string, string> XTypes = new Dictionary<string, string>
        {
            ["String"] = "string", ["Object"] = "object", ["Boolean"] = "bool", ["Byte"] = "byte", ["Int16"] = "short",
            ["Int32"] = "int", ["Int64"] = "long", ["Single"] = "float", ["Double"] = "double", ["Decimal"] = "decimal",
            ["Char"] = "char", ["TimeSpan"] = "global::System.TimeSpan", ["DateTime"] = "global::System.DateTime", ["Uri"] = "global::System.Uri",
        };

        static readonly DiagnosticDescriptor BadXaml = new DiagnosticDescriptor(
            "XFB001", "Invalid XAML", "{0}: {1}", "Xamarin.Forms.Build", DiagnosticSeverity.Error, true);
        static readonly DiagnosticDescriptor UnknownType = new DiagnosticDescriptor(
            "XFB002", "Unknown XAML element type", "{0}: the type of x:Name '{1}' ({2}) was not found; the field is typed object",
            "Xamarin.Forms.Build", DiagnosticSeverity.Warning, true);

        static readonly DiagnosticDescriptor NoCodeBehind = new DiagnosticDescriptor(
            "XFB003", "XAML without code-behind", "{0}: x:Class {1} is not declared in the compilation; nothing generated",
            "Xamarin.Forms.Build", DiagnosticSeverity.Info, true);

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var xamls = context.AdditionalTextsProvider
                .Where(t => t.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Combine(context.CompilationProvider);
            context.RegisterSourceOutput(xamls, (spc, pair) => Generate(spc, pair.Left, pair.Right));
        }

        static void Generate(SourceProductionContext spc, AdditionalText file, Compilation compilation)
        {
            var text = file.GetText(spc.CancellationToken)?.ToString();
            if (string.IsNullOrWhiteSpace(text)) return;
            XDocument doc;
            try { doc = XDocument.Parse(text, LoadOptions.SetLineInfo); }
            catch (XmlException ex)
            {
                spc.ReportDiagnostic(Diagnostic.Create(BadXaml, Location.None, file.Path, ex.Message));
                return;
            }
            var root = doc.Root;
            var cls = root.Attribute(XName.Get("Class", XNs))?.Value ?? root.Attribute(XName.Get("Class", XNs2006))?.Value;
            if (string.IsNullOrWhiteSpace(cls)) return;
            int lastDot = cls.LastIndexOf('.');
            if (compilation != null && compilation.GetTypeByMetadataName(cls) == null)
            {
                // the code-behind is not in the build (e.g. <Compile Remove>): writing a lone partial class would not compile
                spc.ReportDiagnostic(Diagnostic.Create(NoCodeBehind, Location.None, file.Path, cls));
                return;
            }
            var ns = lastDot > 0 ? cls.Substring(0, lastDot) : null;
            var name = cls.Substring(lastDot + 1);

            var fields = new List<(string Field, string Type, string Name, string Modifier)>();
            bool rootIsElement = root.Name.LocalName != "ResourceDictionary";
            if (rootIsElement) Collect(root, fields, compilation, spc, file.Path);
            fields.RemoveAll(f => f.Name == name); // a field can't be named as its class (x:Name still works through FindByName)

            var sb = new StringBuilder();
            sb.AppendLine("// <auto-generated> by Xamarin.Forms.Build (the XamlG stand-in) from " + System.IO.Path.GetFileName(file.Path) + " </auto-generated>");
            sb.AppendLine("#nullable disable");
            if (ns != null) sb.AppendLine("namespace " + ns).AppendLine("{");
            sb.AppendLine("    [global::Xamarin.Forms.Xaml.XamlFilePath(\"" + System.IO.Path.GetFileName(file.Path).Replace("\"", "\\\"") + "\")]");
            sb.AppendLine("    partial class " + name);
            sb.AppendLine("    {");
            foreach (var f in fields)
                sb.AppendLine($"        [global::System.CodeDom.Compiler.GeneratedCode(\"Xamarin.Forms.Build\", \"1.0\")]")
                  .AppendLine($"        {f.Modifier} {f.Type} {f.Field};");
            sb.AppendLine("        [global::System.CodeDom.Compiler.GeneratedCode(\"Xamarin.Forms.Build\", \"1.0\")]");
            sb.AppendLine("        private void InitializeComponent()");
            sb.AppendLine("        {");
            sb.AppendLine($"            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::{cls}));");
            foreach (var f in fields)
                sb.AppendLine($"            {f.Field} = this.FindByName<{f.Type}>(\"{f.Name}\");");
            sb.AppendLine("        }");
            sb.AppendLine("    }");
            if (ns != null) sb.AppendLine("}");

            var hint = cls + "." + Math.Abs(StableHash(file.Path)).ToString("x") + ".xaml.g.cs";
            spc.AddSource(hint, SourceText.From(sb.ToString(), Encoding.UTF8));
        }

        static int StableHash(string s)
        {
            unchecked
            {
                int h = 23;
                foreach (var c in s) h = h * 31 + c;
                return h == int.MinValue ? 0 : h;
            }
        }

        static void Collect(XElement el, List<(string, string, string, string)> fields, Compilation compilation, SourceProductionContext spc, string path)
        {
            var local = el.Name.LocalName;
            if (local == "DataTemplate" || local == "ControlTemplate") return; // their names live in each instance
            if (!local.Contains("."))
            {
                var xname = el.Attribute(XName.Get("Name", XNs))?.Value ?? el.Attribute(XName.Get("Name", XNs2006))?.Value;
                if (!string.IsNullOrEmpty(xname) && !fields.Any(f => f.Item3 == xname))
                {
                    var type = TypeOf(el, compilation) ?? "object";
                    if (type == "object")
                        spc.ReportDiagnostic(Diagnostic.Create(UnknownType, Location.None, path, xname, el.Name.ToString()));
                    var mod = (el.Attribute(XName.Get("FieldModifier", XNs))?.Value ?? "private").ToLowerInvariant();
                    if (mod == "notpublic") mod = "internal";
                    var field = SyntaxFacts.GetKeywordKind(xname) != SyntaxKind.None ? "@" + xname : xname;
                    fields.Add((field, type, xname, mod));
                }
            }
            foreach (var child in el.Elements()) Collect(child, fields, compilation, spc, path);
        }

        static string TypeOf(XElement el, Compilation compilation)
        {
            var ns = el.Name.NamespaceName;
            var local = el.Name.LocalName;
            if (ns == XNs || ns == XNs2006) return XTypes.TryGetValue(local, out var k) ? k : null;
            var args = el.Attribute(XName.Get("TypeArguments", XNs))?.Value;
            var argList = args?.Split(',').Select(a => TypeName(a.Trim(), el, compilation)).ToList();
            var metaName = argList == null ? local : local + "`" + argList.Count;
            string full = null;
            foreach (var clrNs in Namespaces(ns, compilation))
            {
                var candidate = clrNs + "." + metaName;
                if (compilation == null || compilation.GetTypeByMetadataName(candidate) != null || ns == FormsNs)
                {
                    full = clrNs + "." + local;
                    break;
                }
            }
            if (full == null)
            {
                // not found in the compilation (e.g. a type of the project itself, not compiled yet): take the first namespace
                var first = Namespaces(ns, compilation).FirstOrDefault();
                if (first == null) return null;
                if (ns.StartsWith("clr-namespace:") || ns.StartsWith("using:")) full = first + "." + local;
                else return null;
            }
            var result = "global::" + full;
            if (argList != null)
            {
                if (argList.Any(a => a == null)) return null;
                result += "<" + string.Join(", ", argList) + ">";
            }
            return result;
        }

        static string TypeName(string qualified, XElement context, Compilation compilation)
        {
            int colon = qualified.IndexOf(':');
            var nsObj = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            if (nsObj == null) return null;
            var fake = new XElement(nsObj + (colon < 0 ? qualified : qualified.Substring(colon + 1)));
            return TypeOf(fake, compilation);
        }

        static IEnumerable<string> Namespaces(string uri, Compilation compilation)
        {
            if (uri == FormsNs || uri.Length == 0) { yield return "Xamarin.Forms"; yield break; }
            if (uri.StartsWith("clr-namespace:") || uri.StartsWith("using:"))
            {
                yield return uri.Substring(uri.IndexOf(':') + 1).Split(';')[0].Trim();
                yield break;
            }
            if (compilation != null)
            {
                foreach (var asm in compilation.SourceModule.ReferencedAssemblySymbols)
                    foreach (var a in asm.GetAttributes())
                        if (a.AttributeClass?.Name == "XmlnsDefinitionAttribute" && a.ConstructorArguments.Length == 2
                            && a.ConstructorArguments[0].Value as string == uri && a.ConstructorArguments[1].Value is string clr)
                            yield return clr;
            }
            if (uri == ToolkitNs) foreach (var n in ToolkitNamespaces) yield return n;
        }
    }
}
