// Compile-only stand-in for the WinUI XAML compiler's pass 1, used only off Windows.
// The real XAML compiler cannot run on Linux, so BrivoTor.csproj references this source generator as an
// analyzer when not building on Windows and hands it the .xaml files as AdditionalFiles. For each file with
// an x:Class it declares what pass 1 declares, so the code-behind type-checks against the real WinUI
// reference assemblies: a field per x:Name, InitializeComponent() wiring every event handler the XAML names,
// a discarded read of every plain x:Bind member chain, and for the Application its Program.Main. None of it
// runs and it loads no XAML: there is no binding code and no resource check. On Windows the real compiler runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace XamlStandIn;

[Generator(LanguageNames.CSharp)]
public sealed class XamlPassOneGenerator : IIncrementalGenerator
{
    public void Initialize(IncrementalGeneratorInitializationContext context)
    {
        var files = context.AdditionalTextsProvider
            .Where(file => file.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
            .Select((file, cancellationToken) => (file.Path, Text: file.GetText(cancellationToken)?.ToString() ?? ""));
        context.RegisterSourceOutput(files.Combine(context.CompilationProvider), (output, pair) =>
            new XamlFile(pair.Left.Path, pair.Right, output).Emit(pair.Left.Text));
    }
}

/// <summary>One XAML file and the partial class it declares.</summary>
internal sealed class XamlFile
{
    private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
    private const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
    private const string Compatibility = "http://schemas.openxmlformats.org/markup-compatibility/2006";
    private static readonly XNamespace X = Xaml;

    /// <summary>Where the default XAML namespace looks for a tag, first match wins.</summary>
    private static readonly string[] DefaultNamespaces =
    {
        "Microsoft.UI.Xaml.Controls", "Microsoft.UI.Xaml.Controls.Primitives", "Microsoft.UI.Xaml.Documents",
        "Microsoft.UI.Xaml.Media", "Microsoft.UI.Xaml.Media.Animation", "Microsoft.UI.Xaml.Media.Imaging",
        "Microsoft.UI.Xaml.Shapes", "Microsoft.UI.Xaml", "Microsoft.UI.Xaml.Input", "Microsoft.UI.Xaml.Data",
    };

    private static readonly Dictionary<string, SpecialType> XamlPrimitives = new()
    {
        ["String"] = SpecialType.System_String, ["Boolean"] = SpecialType.System_Boolean,
        ["Double"] = SpecialType.System_Double, ["Int32"] = SpecialType.System_Int32,
        ["Int64"] = SpecialType.System_Int64, ["Single"] = SpecialType.System_Single,
        ["Char"] = SpecialType.System_Char, ["Object"] = SpecialType.System_Object,
    };

    private static readonly DiagnosticDescriptor Unreadable = new(
        "XSI001", "XAML file cannot be read", "{0}: {1}", "XamlStandIn", DiagnosticSeverity.Error, true);
    private static readonly DiagnosticDescriptor UnknownType = new(
        "XSI002", "Unknown XAML type", "{0}: cannot resolve the XAML type '{1}'", "XamlStandIn", DiagnosticSeverity.Error, true);
    private static readonly DiagnosticDescriptor BindWithoutDataType = new(
        "XSI003", "x:Bind in a template without x:DataType", "{0}: x:Bind '{1}' is inside a template that declares no x:DataType",
        "XamlStandIn", DiagnosticSeverity.Error, true);

    private readonly string _path;
    private readonly Compilation _compilation;
    private readonly SourceProductionContext _output;
    private readonly StringBuilder _fields = new();
    private readonly StringBuilder _body = new();
    private readonly HashSet<XNamespace> _ignored = new();
    private INamedTypeSymbol? _codeBehind;
    private INamedTypeSymbol? _rootType;

    public XamlFile(string path, Compilation compilation, SourceProductionContext output)
    {
        _path = path;
        _compilation = compilation;
        _output = output;
    }

    public void Emit(string text)
    {
        XElement root;
        try
        {
            root = XDocument.Parse(text, LoadOptions.SetLineInfo).Root!;
        }
        catch (XmlException exception)
        {
            Report(Unreadable, null, exception.Message);
            return;
        }

        var xClass = (string?)root.Attribute(X + "Class");
        if (xClass is null)
        {
            return;
        }

        var ignorable = (string?)root.Attribute(XNamespace.Get(Compatibility) + "Ignorable") ?? "";
        foreach (var prefix in ignorable.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
        {
            _ignored.Add(root.GetNamespaceOfPrefix(prefix) ?? XNamespace.None);
        }

        _codeBehind = _compilation.GetTypeByMetadataName(xClass);
        Walk(root, inTemplate: false, dataType: null);

        var dot = xClass.LastIndexOf('.');
        var source = new StringBuilder()
            .Append("// <auto-generated/>\n")
            .Append("// XamlStandIn: what XAML pass 1 declares for ").Append(Path.GetFileName(_path))
            .Append(" (compile-only, off Windows; never run).\n")
            .Append("#pragma warning disable\n");
        if (dot > 0)
        {
            source.Append("namespace ").Append(xClass.Substring(0, dot)).Append(";\n");
        }

        source.Append("\npartial class ").Append(xClass.Substring(dot + 1));
        // The code-behind names the base type; only where it names none does the root tag give it.
        if (_rootType is not null && (_codeBehind?.BaseType is null || _codeBehind.BaseType.SpecialType == SpecialType.System_Object))
        {
            source.Append(" : ").Append(Name(_rootType));
        }

        source.Append("\n{\n").Append(_fields)
            .Append("\n    public void InitializeComponent()\n    {\n").Append(_body).Append("    }\n}\n");
        if (_rootType is not null && InheritsFrom(_rootType, "Microsoft.UI.Xaml.Application"))
        {
            source.Append(@"
#if !DISABLE_XAML_GENERATED_MAIN
public static class Program
{
    [global::System.STAThread]
    static void Main(string[] args)
    {
        global::WinRT.ComWrappersSupport.InitializeComWrappers();
        global::Microsoft.UI.Xaml.Application.Start(p =>
        {
            var context = new global::Microsoft.UI.Dispatching.DispatcherQueueSynchronizationContext(
                global::Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());
            global::System.Threading.SynchronizationContext.SetSynchronizationContext(context);
            new global::" + xClass + @"();
        });
    }
}
#endif
");
        }

        _output.AddSource(xClass + ".g.cs", source.ToString());
    }

    /// <summary>
    /// Declares the element's field and wires its events, then does the same for its children. Inside a
    /// template (DataTemplate, ControlTemplate…) elements get no page field and x:Bind reads the x:DataType.
    /// </summary>
    private void Walk(XElement element, bool inTemplate, ITypeSymbol? dataType)
    {
        if (_ignored.Contains(element.Name.Namespace) || element.Name.NamespaceName == Compatibility)
        {
            return;
        }

        if (element.Name.LocalName.IndexOf('.') >= 0) // a property element such as Grid.RowDefinitions
        {
            foreach (var child in element.Elements())
            {
                Walk(child, inTemplate, dataType);
            }

            return;
        }

        var type = Resolve(element, element.Name.Namespace, element.Name.LocalName);
        var isRoot = element.Parent is null;
        if (isRoot)
        {
            _rootType = type;
        }

        var isTemplate = type is not null && InheritsFrom(type, "Microsoft.UI.Xaml.FrameworkTemplate");
        if (isTemplate)
        {
            dataType = null;
        }

        if ((inTemplate || isTemplate) && element.Attribute(X + "DataType") is { } dataTypeAttribute)
        {
            dataType = ResolveQualified(element, dataTypeAttribute.Value);
        }

        var name = (string?)element.Attribute(X + "Name");
        if (name is null && type is not null && FindMember(type, "Name") is IPropertySymbol { Type.SpecialType: SpecialType.System_String })
        {
            name = (string?)element.Attribute("Name");
        }

        var target = "this";
        if (!isRoot && type is not null)
        {
            if (name is not null && !inTemplate)
            {
                var modifier = ((string?)element.Attribute(X + "FieldModifier"))?.ToLowerInvariant() ?? "internal";
                _fields.Append("    ").Append(modifier).Append(' ').Append(Name(type)).Append(' ').Append(name).Append(";\n");
                target = "this." + name;
            }
            else
            {
                target = "default(" + Name(type) + ")!";
            }
        }

        foreach (var attribute in element.Attributes())
        {
            if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace != XNamespace.None)
            {
                continue;
            }

            var value = attribute.Value.Trim();
            var bindPath = value.StartsWith("{x:Bind", StringComparison.Ordinal) && value.EndsWith("}", StringComparison.Ordinal)
                && (value.Length == 8 || !char.IsLetterOrDigit(value[7]))
                ? BindPath(value.Substring(7, value.Length - 8))
                : null;
            var localName = attribute.Name.LocalName;
            if (type is not null && localName.IndexOf('.') < 0 && FindMember(type, localName) is IEventSymbol @event)
            {
                Wire(element, target, @event, value, bindPath, inTemplate, dataType);
            }
            else if (bindPath is not null && IsMemberChain(bindPath) && BindSource(element, bindPath, inTemplate, dataType) is { } source)
            {
                _body.Append("        _ = ").Append(source.Expression).Append(";\n");
            }
        }

        foreach (var child in element.Elements())
        {
            Walk(child, inTemplate || isTemplate, dataType);
        }
    }

    /// <summary>
    /// <c>Click="Handler"</c> becomes <c>target.Click += this.Handler;</c>; <c>Click="{x:Bind A.Handler}"</c>
    /// the same on that method, through a lambda where the method takes no parameters.
    /// </summary>
    private void Wire(XElement element, string target, IEventSymbol @event, string value, string? bindPath, bool inTemplate, ITypeSymbol? dataType)
    {
        string handler;
        if (bindPath is null)
        {
            if (value.StartsWith("{", StringComparison.Ordinal))
            {
                return;
            }

            handler = "this." + value;
        }
        else
        {
            if (!IsMemberChain(bindPath) || BindSource(element, bindPath, inTemplate, dataType) is not { } source)
            {
                return;
            }

            handler = source.Expression;
            var delegateParameters = (@event.Type as INamedTypeSymbol)?.DelegateInvokeMethod?.Parameters.Length ?? 0;
            if (delegateParameters > 0 && MethodParameterCount(source.Type, source.Chain) == 0)
            {
                handler = "(" + string.Join(", ", Enumerable.Repeat("_", delegateParameters)) + ") => " + handler + "()";
            }
        }

        _body.Append("        ").Append(target).Append('.').Append(@event.Name).Append(" += ").Append(handler).Append(";\n");
    }

    /// <summary>
    /// The C# expression an x:Bind path reads: a static <c>prefix:Type.Member</c>, a member of the
    /// template's x:DataType, or a member of the page.
    /// </summary>
    private (string Expression, ITypeSymbol? Type, string Chain)? BindSource(XElement element, string path, bool inTemplate, ITypeSymbol? dataType)
    {
        var colon = path.IndexOf(':');
        if (colon >= 0)
        {
            var dot = path.IndexOf('.', colon);
            if (dot < 0 || ResolveQualified(element, path.Substring(0, dot)) is not { } type)
            {
                return null;
            }

            return (Name(type) + path.Substring(dot), type, path.Substring(dot + 1));
        }

        if (!inTemplate)
        {
            return ("this." + path, _codeBehind, path);
        }

        if (dataType is not null)
        {
            return ("default(" + Name(dataType) + ")!." + path, dataType, path);
        }

        if (!element.AncestorsAndSelf().Any(ancestor => ancestor.Attribute(X + "DataType") is not null))
        {
            Report(BindWithoutDataType, element, path);
        }

        return null;
    }

    /// <summary>The path of an x:Bind's arguments: the first positional argument or <c>Path=</c>.</summary>
    private static string BindPath(string arguments)
    {
        var depth = 0;
        var start = 0;
        for (var i = 0; i <= arguments.Length; i++)
        {
            if (i < arguments.Length && arguments[i] != ',')
            {
                depth += "({[".IndexOf(arguments[i]) >= 0 ? 1 : ")}]".IndexOf(arguments[i]) >= 0 ? -1 : 0;
                continue;
            }

            if (depth > 0 && i < arguments.Length)
            {
                continue;
            }

            var argument = arguments.Substring(start, i - start).Trim();
            start = i + 1;
            var equals = argument.IndexOf('=');
            if (equals < 0)
            {
                return argument;
            }

            if (argument.Substring(0, equals).Trim() == "Path")
            {
                return argument.Substring(equals + 1).Trim();
            }
        }

        return "";
    }

    /// <summary>A plain member chain, optionally behind <c>prefix:</c>: no call, cast, indexer or attached property.</summary>
    private static bool IsMemberChain(string path)
    {
        var colon = path.IndexOf(':');
        return path.Substring(colon + 1).Split('.').All(IsIdentifier)
            && (colon < 0 || (IsIdentifier(path.Substring(0, colon)) && path.IndexOf('.') > colon));
    }

    private static bool IsIdentifier(string text) =>
        text.Length > 0 && (char.IsLetter(text[0]) || text[0] == '_') && text.All(c => char.IsLetterOrDigit(c) || c == '_');

    private static int? MethodParameterCount(ITypeSymbol? type, string chain)
    {
        var parts = chain.Split('.');
        for (var i = 0; i < parts.Length - 1 && type is not null; i++)
        {
            type = FindMember(type, parts[i]) switch
            {
                IPropertySymbol property => property.Type,
                IFieldSymbol field => field.Type,
                _ => null,
            };
        }

        return type is null ? null : Members(type, parts[parts.Length - 1]).OfType<IMethodSymbol>().FirstOrDefault()?.Parameters.Length;
    }

    private static ISymbol? FindMember(ITypeSymbol type, string name) => Members(type, name).FirstOrDefault();

    /// <summary>Members of that name on the type, its base types and (for an interface) the interfaces it extends.</summary>
    private static IEnumerable<ISymbol> Members(ITypeSymbol type, string name)
    {
        for (var current = type; current is not null; current = current.BaseType)
        {
            foreach (var member in current.GetMembers(name))
            {
                yield return member;
            }
        }

        foreach (var member in type.AllInterfaces.SelectMany(@interface => @interface.GetMembers(name)))
        {
            yield return member;
        }
    }

    private static bool InheritsFrom(ITypeSymbol type, string fullName)
    {
        for (var current = type; current is not null; current = current.BaseType)
        {
            if (current.ToDisplayString() == fullName)
            {
                return true;
            }
        }

        return false;
    }

    private static string Name(ITypeSymbol type) => type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);

    /// <summary>A <c>prefix:Type</c> or <c>Type</c> written in an attribute value, such as x:DataType.</summary>
    private INamedTypeSymbol? ResolveQualified(XElement element, string qualifiedName)
    {
        var colon = qualifiedName.IndexOf(':');
        var xmlNamespace = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(qualifiedName.Substring(0, colon));
        return Resolve(element, xmlNamespace ?? XNamespace.None, qualifiedName.Substring(colon + 1), qualifiedName);
    }

    /// <summary>The CLR type of a XAML type name; an unknown one is reported as a build error.</summary>
    private INamedTypeSymbol? Resolve(XElement element, XNamespace xmlNamespace, string name, string? written = null)
    {
        var uri = xmlNamespace.NamespaceName;
        var condition = uri.IndexOf('?'); // conditional XAML: "using:Ns?IsApiContractPresent(...)"
        if (condition >= 0)
        {
            uri = uri.Substring(0, condition);
        }

        INamedTypeSymbol? type = null;
        if (uri == Presentation)
        {
            type = DefaultNamespaces.Select(clrNamespace => _compilation.GetTypeByMetadataName(clrNamespace + "." + name)).FirstOrDefault(found => found is not null);
        }
        else if (uri == Xaml && XamlPrimitives.TryGetValue(name, out var primitive))
        {
            type = _compilation.GetSpecialType(primitive);
        }
        else if (uri.StartsWith("using:", StringComparison.Ordinal) || uri.StartsWith("clr-namespace:", StringComparison.Ordinal))
        {
            var clrNamespace = uri.Substring(uri.IndexOf(':') + 1).Split(';')[0];
            type = _compilation.GetTypeByMetadataName(clrNamespace + "." + name);
        }

        if (type is null)
        {
            var prefix = element.GetPrefixOfNamespace(xmlNamespace);
            Report(UnknownType, element, written ?? (string.IsNullOrEmpty(prefix) ? name : prefix + ":" + name));
        }

        return type;
    }

    private void Report(DiagnosticDescriptor descriptor, XObject? at, string detail)
    {
        var position = at is IXmlLineInfo info && info.HasLineInfo() ? new LinePosition(info.LineNumber - 1, info.LinePosition - 1) : default;
        var location = Location.Create(_path, default, new LinePositionSpan(position, position));
        _output.ReportDiagnostic(Diagnostic.Create(descriptor, location, Path.GetFileName(_path), detail));
    }
}
