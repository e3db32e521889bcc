/*
 * Evaluates a set of named C# expressions against input values in dependency order. Inputs are
 * normalized into a RuleGlobals object, a DependencyGraph is built from the names each rule reads,
 * and its topological order decides when each rule runs. Each result is written back into the same
 * Variables dictionary so later rules can read it. Every expression is wrapped in a script that
 * declares the usable variables as dynamic, and compiled scripts are cached by a SHA-256 hash of
 * their text. Errors are collected per variable instead of stopping the run, and
 * EvaluateIncrementalAsync reuses earlier results to rerun only the rules downstream of changed
 * inputs.
 */
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Microsoft.CSharp.RuntimeBinder;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace SyviRa.Rules;

public class RuleEngine : IRuleEngine
{
    private static readonly string[] SafeNamespaces =
    [
        "System",
        "System.Linq",
        "System.Collections.Generic",
        "System.Text",
        "System.Globalization"
    ];

    /// <summary>
    /// Scripts compile against these imports and references. The Microsoft.CSharp assembly, reached
    /// through Binder, is needed because variables are declared as dynamic.
    /// </summary>
    private static readonly ScriptOptions DefaultScriptOptions = ScriptOptions.Default
        .WithImports(SafeNamespaces)
        .WithReferences(
            typeof(object).Assembly,
            typeof(Enumerable).Assembly,
            typeof(List<>).Assembly,
            typeof(Encoding).Assembly,
            typeof(Binder).Assembly
        );

    /// <summary>
    /// Shared across calls and threads, keyed by the hash of the full script text.
    /// </summary>
    private readonly ConcurrentDictionary<string, Script<object>> _scriptCache = new();
    private readonly DependencyExtractor _dependencyExtractor = new();

    public async Task<RuleEvaluationResult> EvaluateAsync(
        Dictionary<string, string> rules,
        Dictionary<string, object> inputs,
        CancellationToken cancellationToken = default)
    {
        var errors = new List<RuleError>();
        var globals = new RuleGlobals();

        // JsonElement inputs are unwrapped here, so rule scripts see numbers, strings and booleans
        // rather than JSON wrappers.
        foreach (var (key, value) in inputs)
        {
            globals.Variables[key] = Normalize(value);
        }

        var graph = BuildDependencyGraph(rules, inputs.Keys.ToHashSet());
        // A cycle ends the run early. Results then hold only the normalized inputs, and
        // EvaluationOrder is empty.
        var cycles = graph.DetectCycles();
        if (cycles.Any())
        {
            errors.Add(new RuleError
            {
                VariableName = string.Join(", ", cycles),
                Message = $"Cyclic dependency detected: {string.Join(" -> ", cycles)}",
                ErrorType = "CyclicDependency"
            });

            return new RuleEvaluationResult
            {
                Results = globals.Variables,
                EvaluationOrder = [],
                Errors = errors
            };
        }

        List<string> evaluationOrder;
        // TopologicalSort throws InvalidOperationException on a cycle, and that is reported as an
        // error result as well.
        try
        {
            evaluationOrder = graph.TopologicalSort();
        }
        catch (InvalidOperationException ex)
        {
            errors.Add(new RuleError
            {
                VariableName = "Graph",
                Message = ex.Message,
                ErrorType = "TopologicalSortFailed"
            });

            return new RuleEvaluationResult
            {
                Results = globals.Variables,
                EvaluationOrder = [],
                Errors = errors
            };
        }

        foreach (var variable in evaluationOrder)
        {
            // An input wins over a rule with the same name: the input value is kept and the rule
            // is skipped. Names in the order that have no rule are skipped too.
            if (!inputs.ContainsKey(variable) && rules.TryGetValue(variable, out var expression))
            {
                try
                {
                    var result = await EvaluateExpressionAsync(expression, globals, cancellationToken);
                    // When a rule fails, its name stays absent from Variables, so later scripts do
                    // not declare it and the rules that name it get no value for it.
                    globals.Variables[variable] = result;
                }
                catch (CompilationErrorException ex)
                {
                    errors.Add(new RuleError
                    {
                        VariableName = variable,
                        Message = $"Compilation error: {string.Join("; ", ex.Diagnostics.Select(d => d.GetMessage()))}",
                        ErrorType = "CompilationError",
                        Location = ex.Diagnostics.FirstOrDefault()?.Location.ToString()
                    });
                }
                catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
                {
                    // This branch gets every exception except a cancellation of this call's token,
                    // which propagates out. The error is recorded and the loop moves on.
                    errors.Add(new RuleError
                    {
                        VariableName = variable,
                        Message = $"Runtime error: {ex.Message}",
                        ErrorType = "RuntimeError"
                    });
                }
            }
        }

        return new RuleEvaluationResult
        {
            Results = globals.Variables,
            EvaluationOrder = evaluationOrder,
            Errors = errors
        };
    }

    public async Task<RuleEvaluationResult> EvaluateIncrementalAsync(
        Dictionary<string, string> rules,
        RuleEvaluationResult previousResults,
        Dictionary<string, object> changedInputs,
        CancellationToken cancellationToken = default)
    {
        var errors = new List<RuleError>();
        // Works on a copy of the previous results, so the earlier result's dictionary is not
        // changed.
        var globals = new RuleGlobals
        {
            Variables = new Dictionary<string, object>(previousResults.Results)
        };

        foreach (var (key, value) in changedInputs)
        {
            globals.Variables[key] = Normalize(value);
        }

        // Any previous value whose name has no rule is treated as an input, along with the changed
        // inputs. Inputs in this set get no dependency edges.
        var inputNames = previousResults.Results.Keys
            .Where(k => !rules.ContainsKey(k))
            .ToHashSet();
        inputNames.UnionWith(changedInputs.Keys);

        var graph = BuildDependencyGraph(rules, inputNames);

        var affectedVariables = new HashSet<string>();
        // Only variables that read a changed input, directly or through other rules, are rerun.
        // With input a, b reading a and c reading b, changing a reruns b and then c.
        foreach (var changedInput in changedInputs.Keys)
        {
            foreach (var dependent in graph.GetTransitiveDependents(changedInput))
            {
                affectedVariables.Add(dependent);
            }
        }

        var fullEvaluationOrder = graph.TopologicalSort();
        // Filtering the full order keeps dependencies ahead of dependents among the affected
        // variables. The result's EvaluationOrder lists only these variables.
        var evaluationOrder = fullEvaluationOrder.Where(v => affectedVariables.Contains(v)).ToList();

        foreach (var variable in evaluationOrder)
        {
            if (rules.TryGetValue(variable, out var expression))
            {
                try
                {
                    var result = await EvaluateExpressionAsync(expression, globals, cancellationToken);
                    globals.Variables[variable] = result;
                }
                catch (CompilationErrorException ex)
                {
                    errors.Add(new RuleError
                    {
                        VariableName = variable,
                        Message = $"Compilation error: {string.Join("; ", ex.Diagnostics.Select(d => d.GetMessage()))}",
                        ErrorType = "CompilationError"
                    });
                }
                catch (Exception ex)
                {
                    errors.Add(new RuleError
                    {
                        VariableName = variable,
                        Message = $"Runtime error: {ex.Message}",
                        ErrorType = "RuntimeError"
                    });
                }
            }
        }

        return new RuleEvaluationResult
        {
            Results = globals.Variables,
            EvaluationOrder = evaluationOrder,
            Errors = errors
        };
    }

    /// <summary>
    /// Dropping the compiled scripts forces recompilation and revalidation the next time each
    /// script is used.
    /// </summary>
    public void ClearCache()
    {
        _scriptCache.Clear();
    }

    /// <summary>
    /// Every name becomes a node first, so variables with no edges still appear in the sort. The
    /// combined name set is the known set passed to extraction, so references to other names add no
    /// edge.
    /// </summary>
    private DependencyGraph BuildDependencyGraph(Dictionary<string, string> rules, HashSet<string> inputs)
    {
        var graph = new DependencyGraph();
        var allVariables = new HashSet<string>(rules.Keys);
        allVariables.UnionWith(inputs);

        foreach (var variable in allVariables)
        {
            graph.AddVariable(variable);
        }

        foreach (var (variable, expression) in rules)
        {
            // A rule whose name is also an input gets no edges, since it is never evaluated.
            if (!inputs.Contains(variable))
            {
                var dependencies = _dependencyExtractor.ExtractDependencies(expression, allVariables);
                foreach (var dependency in dependencies)
                {
                    graph.AddDependency(variable, dependency);
                }
            }
        }

        return graph;
    }

    /// <summary>
    /// A number becomes a long when it fits in Int64 and a double otherwise, so 5 gives 5L and 2.5
    /// gives 2.5. JSON null gives null, and objects or arrays become their JSON text.
    /// </summary>
    private static object Normalize(object value)
    {
        return value switch
        {
            JsonElement json => json.ValueKind switch
            {
                JsonValueKind.Number => json.TryGetInt64(out var l) ? (object)l : json.GetDouble(),
                JsonValueKind.String => json.GetString()!,
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Null or JsonValueKind.Undefined => null!,
                _ => json.ToString()
            },
            _ => value
        };
    }

    private async Task<object> EvaluateExpressionAsync(
        string expression,
        RuleGlobals globals,
        CancellationToken cancellationToken)
    {
        // Only names that pass RuleSafety.CanDeclareVariable become script variables. Other names
        // stay in Variables but are not declared in the script.
        var variables = globals.Variables
            .Where(kvp => RuleSafety.CanDeclareVariable(kvp.Key))
            .ToArray();

        RuleSafety.ValidateExpression(expression, variables.Select(kvp => kvp.Key));

        // FormatLiteral with quoting produces an escaped C# string literal. For variables price
        // and qty and the expression "price * qty", the script declares dynamic price =
        // Variables["price"]; and dynamic qty = Variables["qty"]; and then runs return price *
        // qty;.
        var variableDeclarations = string.Join("\n", variables
            .Select(kvp => $"dynamic {kvp.Key} = Variables[{Microsoft.CodeAnalysis.CSharp.SymbolDisplay.FormatLiteral(kvp.Key, true)}];"));

        var fullScript = $@"
{variableDeclarations}
return {expression};
";

        // Values are read at run time through Variables, so the key depends only on the expression
        // and the declared names in their order. The same rule with the same variable names
        // therefore reuses one compiled script across calls.
        var scriptKey = ComputeHash(fullScript);

        // ValidateCompilation runs only when a script is first added; if it throws, nothing is
        // cached and the exception reaches the caller's catch. Under contention
        // ConcurrentDictionary may run this factory more than once, but it keeps only one result.
        var script = _scriptCache.GetOrAdd(scriptKey, _ =>
        {
            var createdScript = CSharpScript.Create<object>(
                fullScript,
                DefaultScriptOptions,
                typeof(RuleGlobals));
            RuleSafety.ValidateCompilation(createdScript.GetCompilation());
            return createdScript;
        });
        // Compilation finishes here if it has not already, and compile errors surface as
        // CompilationErrorException for the evaluate methods to catch. Variables in the script
        // binds to the globals object passed here.
        var result = await script.RunAsync(globals, cancellationToken);
        return result.ReturnValue;
    }

    /// <summary>
    /// Hashes the UTF-8 bytes with SHA-256 and Base64-encodes the 32-byte hash into a 44-character
    /// key.
    /// </summary>
    private static string ComputeHash(string expression)
    {
        using var sha256 = SHA256.Create();
        var bytes = Encoding.UTF8.GetBytes(expression);
        var hash = sha256.ComputeHash(bytes);
        return Convert.ToBase64String(hash);
    }
}
