using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SyviRa.Rules;

/// <summary>
/// Sandbox for the rule scripts users write. A rule may use the script's own declarations, the
/// members of RuleGlobals, the namespaces RuleEngine imports (LINQ, generic collections, text,
/// globalization) and, from System, the primitive types, string, Math, Convert and the few types
/// the language needs for tuples, nullables, ranges and lambdas. Anything else it names is refused
/// by throwing, which the engine records as the rule's error.
/// </summary>
public static class RuleSafety
{
    private static readonly HashSet<string> AllowedNamespaces =
        ["System.Linq", "System.Collections.Generic", "System.Text", "System.Globalization"];

    private static readonly HashSet<string> AllowedSystemTypes =
    [
        "Object", "String", "Char", "Boolean", "Byte", "SByte", "Int16", "UInt16", "Int32", "UInt32",
        "Int64", "UInt64", "Single", "Double", "Decimal", "Void", "Math", "Convert", "Array", "Nullable",
        "ValueTuple", "Func", "Index", "Range", "MidpointRounding", "StringComparison", "StringSplitOptions"
    ];

    /// <summary>
    /// Every variable is declared dynamic, so a member called on one is only bound at run time. Such
    /// a member must be one the values rules hold (numbers, strings, booleans) have; GetType, which
    /// leads to reflection, is not.
    /// </summary>
    private static readonly HashSet<string> DynamicMemberNames =
        new[] { typeof(string), typeof(long), typeof(double), typeof(decimal), typeof(bool) }
            .SelectMany(t => t.GetMembers(BindingFlags.Public | BindingFlags.Instance))
            .Select(m => m.Name)
            .Where(n => n != nameof(GetType))
            .ToHashSet();

    /// <summary>
    /// RuleGlobals members a declaration of the same name would hide from the script.
    /// </summary>
    private static readonly HashSet<string> GlobalsMemberNames =
        typeof(RuleGlobals).GetMembers().Select(m => m.Name).ToHashSet();

    /// <summary>
    /// The name is written into the script as a local, so it must be a plain identifier, not a
    /// keyword, and must not hide a member of RuleGlobals.
    /// </summary>
    public static bool CanDeclareVariable(string name)
    {
        return SyntaxFacts.IsValidIdentifier(name)
            && SyntaxFacts.GetKeywordKind(name) == SyntaxKind.None
            && !GlobalsMemberNames.Contains(name);
    }

    /// <summary>
    /// Runs before the script is compiled: #r and #load would reach the file system while compiling,
    /// and the declared names are written into the script text.
    /// </summary>
    public static void ValidateExpression(string expression, IEnumerable<string> variableNames)
    {
        var badName = variableNames.FirstOrDefault(n => !CanDeclareVariable(n));
        if (badName != null)
        {
            throw Refused($"'{badName}' cannot be declared as a variable");
        }

        var tree = CSharpSyntaxTree.ParseText(expression, CSharpParseOptions.Default.WithKind(SourceCodeKind.Script));
        if (tree.GetRoot().ContainsDirectives)
        {
            throw Refused("preprocessor directives are not allowed");
        }
    }

    /// <summary>
    /// Checks every symbol and type the script refers to against the allowed set. Names the compiler
    /// cannot resolve are left to it: such a script fails to compile and never runs.
    /// </summary>
    public static void ValidateCompilation(Compilation compilation)
    {
        foreach (var tree in compilation.SyntaxTrees)
        {
            var model = compilation.GetSemanticModel(tree);
            foreach (var node in tree.GetRoot().DescendantNodes().OfType<ExpressionSyntax>())
            {
                var info = model.GetSymbolInfo(node);
                if (node is SimpleNameSyntax name && info is { Symbol: null, CandidateReason: CandidateReason.LateBound }
                    && info.CandidateSymbols.IsEmpty && !DynamicMemberNames.Contains(name.Identifier.ValueText))
                {
                    throw Refused($"'{name}' is not allowed on a dynamic value", node);
                }

                foreach (var symbol in info.CandidateSymbols.Prepend(info.Symbol))
                {
                    if (symbol != null && !IsAllowed(symbol, compilation))
                    {
                        throw Refused($"'{symbol.ToDisplayString()}' is not allowed", node);
                    }
                }

                var type = model.GetTypeInfo(node).Type;
                if (type != null && !IsAllowedType(type, compilation))
                {
                    throw Refused($"'{type.ToDisplayString()}' is not allowed", node);
                }
            }
        }
    }

    private static bool IsAllowed(ISymbol symbol, Compilation compilation)
    {
        return symbol switch
        {
            INamespaceSymbol ns => ns.IsGlobalNamespace
                || AllowedNamespaces.Any(a => (a + ".").StartsWith(ns.ToDisplayString() + ".", StringComparison.Ordinal)),
            ITypeSymbol type => IsAllowedType(type, compilation),
            IMethodSymbol { Name: nameof(GetType), ContainingType.SpecialType: SpecialType.System_Object } => false,
            IMethodSymbol method => IsAllowedOwner(method, compilation)
                && method.TypeArguments.All(t => IsAllowedType(t, compilation)),
            IPropertySymbol or IFieldSymbol or IEventSymbol => IsAllowedOwner(symbol, compilation),
            ILocalSymbol or IParameterSymbol or IRangeVariableSymbol or ILabelSymbol or IDiscardSymbol => true,
            _ => false
        };
    }

    /// <summary>
    /// Operators on dynamic values belong to the dynamic type itself, which has no ContainingType.
    /// </summary>
    private static bool IsAllowedOwner(ISymbol member, Compilation compilation)
    {
        var owner = member.ContainingSymbol as ITypeSymbol ?? member.ContainingType;
        return owner != null && IsAllowedType(owner, compilation);
    }

    private static bool IsAllowedType(ITypeSymbol type, Compilation compilation)
    {
        switch (type)
        {
            case { TypeKind: TypeKind.Dynamic or TypeKind.TypeParameter or TypeKind.Error }:
                return true;
            case IArrayTypeSymbol array:
                return IsAllowedType(array.ElementType, compilation);
            case INamedTypeSymbol named:
                if (!named.TypeArguments.All(t => IsAllowedType(t, compilation)))
                {
                    return false;
                }

                // The script's own classes, anonymous types and the submission that holds its locals.
                if (SymbolEqualityComparer.Default.Equals(named.ContainingAssembly, compilation.Assembly))
                {
                    return true;
                }

                if (named.ContainingType != null)
                {
                    return IsAllowedType(named.ContainingType, compilation);
                }

                var ns = named.ContainingNamespace.ToDisplayString();
                return AllowedNamespaces.Contains(ns)
                    || (ns == "System" && AllowedSystemTypes.Contains(named.Name))
                    || named.ToDisplayString() == typeof(RuleGlobals).FullName;
            default:
                // Pointers and function pointers.
                return false;
        }
    }

    private static InvalidOperationException Refused(string reason, SyntaxNode? node = null)
    {
        var where = node == null ? "" : $" ({node})";
        return new InvalidOperationException($"Rule refused: {reason}{where}.");
    }
}
