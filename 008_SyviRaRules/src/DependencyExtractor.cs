/*
 * Finds which known variable names a rule expression reads by parsing the expression with Roslyn
 * and walking its syntax tree. ExtractDependencies creates one IdentifierWalker per call and seeds
 * it with the known names. The walker collects bare identifiers, plus string-literal names passed
 * to Get, Has, Variables.Get and Variables[...], and its set becomes the result. Names outside the
 * known set are dropped, so references to unknown names create no dependency.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SyviRa.Rules;

public class DependencyExtractor
{
    public HashSet<string> ExtractDependencies(
        string expression,
        HashSet<string> knownVariables)
    {
        // Null, empty or whitespace input has nothing to read, so it yields an empty set without
        // parsing.
        if (string.IsNullOrWhiteSpace(expression))
        {
            return new HashSet<string>();
        }

        try
        {
            // Script kind lets a bare expression such as "a + b" parse as a top-level statement
            // without a class around it. Syntax errors become diagnostics in the tree rather than
            // an exception, so identifiers in a malformed expression are still collected.
            var tree = CSharpSyntaxTree.ParseText(
                expression,
                CSharpParseOptions.Default.WithKind(SourceCodeKind.Script));

            var root = tree.GetRoot();
            var walker = new IdentifierWalker(knownVariables);
            walker.Visit(root);

            return walker.FoundIdentifiers;
        }
        catch
        {
            // Any exception during parsing or walking yields an empty set, and the caller then
            // records no dependencies for this rule.
            return new HashSet<string>();
        }
    }

    private class IdentifierWalker : CSharpSyntaxWalker
    {
        private readonly HashSet<string> _knownVariables;
        public HashSet<string> FoundIdentifiers { get; } = new();

        /// <summary>
        /// Node depth makes the walker visit nodes only, not tokens or trivia, which is all the
        /// overrides below need.
        /// </summary>
        public IdentifierWalker(HashSet<string> knownVariables)
            : base(SyntaxWalkerDepth.Node)
        {
            _knownVariables = knownVariables;
        }

        public override void VisitIdentifierName(IdentifierNameSyntax node)
        {
            var identifier = node.Identifier.Text;
            // A name counts only if it passes RuleSafety.CanDeclareVariable and is one of the
            // known variables. For "price * qty" with both names known, both are added.
            if (RuleSafety.CanDeclareVariable(identifier) && _knownVariables.Contains(identifier))
            {
                FoundIdentifiers.Add(identifier);
            }
            // Calling the base keeps the walk going into child nodes, so nested expressions are
            // searched too.
            base.VisitIdentifierName(node);
        }

        /// <summary>
        /// A plain call such as Get("total") and a member call such as Variables.Get("total") are
        /// matched separately, and each needs exactly one string-literal argument.
        /// </summary>
        public override void VisitInvocationExpression(InvocationExpressionSyntax node)
        {
            // Handle Get("variableName") and Has("variableName")
            if (node.Expression is SimpleNameSyntax methodName &&
                methodName.Identifier.ValueText is "Get" or "Has")
            {
                // A computed argument such as Get(name) passes this count check, but
                // AddLiteralDependency ignores it, so it adds nothing.
                if (node.ArgumentList.Arguments.Count == 1)
                {
                    AddLiteralDependency(node.ArgumentList.Arguments[0].Expression);
                }
            }

            // Handle Variables.Get("variableName")
            if (node.Expression is MemberAccessExpressionSyntax memberAccess &&
                memberAccess.Expression is IdentifierNameSyntax identifier &&
                identifier.Identifier.Text == "Variables" &&
                memberAccess.Name.Identifier.Text == "Get")
            {
                if (node.ArgumentList.Arguments.Count == 1 &&
                    node.ArgumentList.Arguments[0].Expression is LiteralExpressionSyntax literal &&
                    literal.IsKind(SyntaxKind.StringLiteralExpression))
                {
                    var varName = literal.Token.ValueText;
                    if (_knownVariables.Contains(varName))
                    {
                        FoundIdentifiers.Add(varName);
                    }
                }
            }

            // Walking the children also finds identifiers and nested calls inside the arguments.
            base.VisitInvocationExpression(node);
        }

        public override void VisitElementAccessExpression(ElementAccessExpressionSyntax node)
        {
            // Handle Variables["variableName"]
            if (node.Expression is IdentifierNameSyntax identifier &&
                identifier.Identifier.ValueText == "Variables")
            {
                if (node.ArgumentList.Arguments.Count == 1)
                {
                    AddLiteralDependency(node.ArgumentList.Arguments[0].Expression);
                }
            }

            base.VisitElementAccessExpression(node);
        }

        /// <summary>
        /// ValueText is the literal's content after escapes are processed, so the lookup uses the
        /// same name the string holds at run time.
        /// </summary>
        private void AddLiteralDependency(ExpressionSyntax expression)
        {
            if (expression is LiteralExpressionSyntax literal &&
                literal.IsKind(SyntaxKind.StringLiteralExpression))
            {
                var varName = literal.Token.ValueText;
                if (_knownVariables.Contains(varName))
                {
                    FoundIdentifiers.Add(varName);
                }
            }
        }
    }
}
