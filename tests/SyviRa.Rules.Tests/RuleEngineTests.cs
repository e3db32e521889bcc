/*
 * Exercises the rule engine end to end. Each test hands EvaluateAsync or EvaluateIncrementalAsync
 * a map of rule names to C# expressions plus input variables, then checks the returned results,
 * evaluation order and errors. One engine instance serves every test, so the file-access test can
 * also probe its script cache between runs. The tests cover dependency ordering, cancellation,
 * incremental reruns, cycle detection, names that are not valid identifiers, and which expressions
 * the sandbox lets through or refuses.
 */
using System.Text.Json;
using SyviRa.Rules;

namespace SyviRa.Rules.Tests;

public class RuleEngineTests
{
    private readonly RuleEngine _engine = new();

    /// <summary>
    /// Chained rules: Cost reads Area and Label reads Cost, so the engine must order them by
    /// dependency. With W=2 and H=3.5 this gives Area 7.0, Cost 7*3+3.5 = 24.5 and Label
    /// "BOX-24.5".
    /// </summary>
    private static readonly Dictionary<string, string> BoxRules = new()
    {
        ["Area"] = "W * H",
        ["Cost"] = "Area * 3 + Math.Max(W, H)",
        ["Label"] = "Name.ToUpper() + \"-\" + Cost",
    };

    // Model instances hand the engine their stored input JSON as deserialized JsonElements.
    private static Dictionary<string, object> Inputs(string json) =>
        JsonSerializer.Deserialize<Dictionary<string, object>>(json)!;

    [Fact]
    public async Task Dependent_rules_evaluate_in_order_to_the_right_values()
    {
        // The inputs arrive as JsonElement values, yet the results must compare equal to plain
        // doubles and strings; H=3.5 makes the numeric results doubles.
        var result = await _engine.EvaluateAsync(BoxRules, Inputs("""{"W": 2, "H": 3.5, "Name": "box"}"""));

        Assert.True(result.IsSuccess, string.Join("; ", result.Errors.Select(e => e.Message)));
        Assert.Equal(7.0, result.Results["Area"]);
        Assert.Equal(24.5, result.Results["Cost"]);
        Assert.Equal("BOX-24.5", result.Results["Label"]);
        var order = result.EvaluationOrder;
        // Only relative positions are checked, so any order that respects the dependencies passes.
        Assert.True(order.IndexOf("Area") < order.IndexOf("Cost") && order.IndexOf("Cost") < order.IndexOf("Label"));
    }

    [Fact]
    public async Task A_cancelled_evaluation_ends_in_cancellation_not_in_rule_errors()
    {
        // The token is already cancelled before the call, so the engine must throw rather than
        // record the cancellation as per-rule errors in the result.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            _engine.EvaluateAsync(BoxRules, Inputs("""{"W": 2, "H": 3.5, "Name": "box"}"""), new CancellationToken(true)));
    }

    [Fact]
    public async Task Incremental_evaluation_reruns_only_rules_downstream_of_the_changed_input()
    {
        // Shout depends only on Name, so a change to H must leave it out of the rerun while its
        // earlier value "box!" is still carried into the new results.
        var rules = new Dictionary<string, string>(BoxRules) { ["Shout"] = "Name + \"!\"" };
        var first = await _engine.EvaluateAsync(rules, new() { ["W"] = 2L, ["H"] = 3L, ["Name"] = "box" });

        // With H now 4, Area is 2*4 = 8, Cost is 8*3 + Max(2,4) = 28 and Label is "BOX-28". The
        // inputs here are longs, so Area stays a long.
        var next = await _engine.EvaluateIncrementalAsync(rules, first, new() { ["H"] = 4L });

        Assert.True(next.IsSuccess, string.Join("; ", next.Errors.Select(e => e.Message)));
        Assert.Equal(["Area", "Cost", "Label"], next.EvaluationOrder);
        Assert.Equal(8L, next.Results["Area"]);
        Assert.Equal("BOX-28", next.Results["Label"]);
        Assert.Equal("box!", next.Results["Shout"]);
    }

    [Fact]
    public async Task Dependency_cycle_is_reported_and_nothing_is_evaluated()
    {
        // A and B feed each other, and C is independent, yet the test requires that C is not
        // evaluated either once a cycle is found.
        var rules = new Dictionary<string, string> { ["A"] = "B + 1", ["B"] = "A + 1", ["C"] = "W" };

        var result = await _engine.EvaluateAsync(rules, new() { ["W"] = 1L });

        var error = Assert.Single(result.Errors);
        Assert.Equal("CyclicDependency", error.ErrorType);
        // VariableName names the rules caught in the cycle, so both members must appear in it.
        Assert.Contains("A", error.VariableName);
        Assert.Contains("B", error.VariableName);
        Assert.Empty(result.EvaluationOrder);
        Assert.False(result.Results.ContainsKey("C"));
    }

    [Fact]
    public async Task Rule_reaching_for_a_file_is_refused_every_time()
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, "secret");
        try
        {
            // The file path arrives as an ordinary input, so the refusal has to come from checking
            // the expression itself.
            var rules = new Dictionary<string, string> { ["Leak"] = "System.IO.File.ReadAllText(Path)" };
            // A refused script never enters the cache: were it cached, the second run would execute it.
            for (var run = 0; run < 2; run++)
            {
                var result = await _engine.EvaluateAsync(rules, new() { ["Path"] = path });

                var error = Assert.Single(result.Errors);
                // A refusal is reported as a RuntimeError for that rule, and no result is recorded
                // for it.
                Assert.Equal("RuntimeError", error.ErrorType);
                Assert.Contains("Rule refused", error.Message);
                Assert.False(result.Results.ContainsKey("Leak"));
            }
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public async Task Names_that_cannot_be_declared_stay_reachable_through_Get_and_break_nothing()
    {
        // my-width is not an identifier, class is a keyword and Variables clashes with the
        // globals' own Variables dictionary, so they are read through Get<long> or that
        // dictionary: 7*2*3 + 5 = 47.
        var inputs = new Dictionary<string, object> { ["my-width"] = 2L, ["class"] = 3L, ["Variables"] = 5L, ["W"] = 7L };
        var result = await _engine.EvaluateAsync(
            new() { ["R"] = "W * Get<long>(\"my-width\") * Get<long>(\"class\") + (long)Variables[\"Variables\"]" }, inputs);

        Assert.True(result.IsSuccess, string.Join("; ", result.Errors.Select(e => e.Message)));
        Assert.Equal(47L, result.Results["R"]);
    }

    /// <summary>
    /// Each case must succeed and box a value of exactly the expected type. 4 is an int from two
    /// int terms, 10L is a long because the int sum is multiplied by the long W, and IF picks
    /// CLAMP(2, 0, 1.5) = 1.5.
    /// </summary>
    [Theory]
    [InlineData("Math.Round(W / 3.0, 2, MidpointRounding.AwayFromZero)", 0.67)]
    [InlineData("Name.Substring(0, 2).Length + Name.IndexOf('c')", 4)]
    [InlineData("new[] { 1, 2, 3 }.Where(x => x > 1).Sum() * W", 10L)]
    [InlineData("IF(W > 1, CLAMP(W, 0, 1.5), 0.0)", 1.5)]
    [InlineData("double.Parse(\"2.5\", CultureInfo.InvariantCulture) + new List<int> { 1 }.Count", 3.5)]
    public async Task Sandbox_lets_numbers_strings_Math_LINQ_and_the_globals_through(string expression, object expected)
    {
        var result = await _engine.EvaluateAsync(new() { ["R"] = expression }, new() { ["W"] = 2L, ["Name"] = "abc" });

        Assert.True(result.IsSuccess, string.Join("; ", result.Errors.Select(e => e.Message)));
        Assert.Equal(expected, result.Results["R"]);
    }

    /// <summary>
    /// Each expression must be refused as a whole with a single "Rule refused" error. Several cases
    /// start with "1;" so that statements or declarations follow an otherwise valid expression.
    /// </summary>
    [Theory]
    [InlineData("W.GetType()")] // runtime-bound member on a variable
    [InlineData("((Func<object>)Variables.GetType)()")] // object.GetType
    [InlineData("Environment.GetEnvironmentVariable(\"PATH\")")] // System type outside the list
    [InlineData("((Func<int>)(() => 1)).DynamicInvoke()")] // reflection-based Delegate member behind an allowed Func
    [InlineData("1; [System.Runtime.InteropServices.DllImport(\"libc\")] static extern int system(string c); return system(\"true\")")]
    [InlineData("1; unsafe { long x = 1; long* p = &x; }")] // pointer
    [InlineData("1\n#r \"System.Diagnostics.Process\"\n")] // directive
    public async Task Sandbox_refuses_reflection_environment_native_and_pointer_access(string expression)
    {
        var result = await _engine.EvaluateAsync(new() { ["R"] = expression }, new() { ["W"] = 2L });

        var error = Assert.Single(result.Errors);
        Assert.Contains("Rule refused", error.Message);
        Assert.False(result.Results.ContainsKey("R"));
    }
}
