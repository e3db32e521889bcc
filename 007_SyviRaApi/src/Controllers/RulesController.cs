/*
 * Administrator endpoints that hand named formulas and input values to an IRuleEngine: a full
 * evaluation, an incremental re-evaluation from earlier results plus changed inputs, and a cache
 * reset. Request values arrive as JsonElement and are turned into long, double, string, bool or
 * null before the engine sees them; previous results get the same conversion. Missing or empty
 * request parts get a 400 with localized text, while engine errors still come back as 200 carrying
 * the result.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SyviRa.Api.Localization;
using SyviRa.Rules;

namespace SyviRa.Api.Controllers;

/// <summary>
/// Lets administrators test formulas without standing up a project and product.
/// </summary>
[ApiController]
[Authorize(Roles = "Admin")]
[Route("api/[controller]")]
public class RulesController : LocalizedControllerBase
{
    private readonly IRuleEngine _ruleEngine;
    private readonly ILogger<RulesController> _logger;

    public RulesController(IRuleEngine ruleEngine, ILogger<RulesController> logger)
    {
        _ruleEngine = ruleEngine;
        _logger = logger;
    }

    /// <summary>
    /// Evaluate a set of named formulas against the given inputs.
    /// </summary>
    [HttpPost("evaluate")]
    [ProducesResponseType(typeof(RuleEvaluationResult), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<RuleEvaluationResult>> Evaluate(
        [FromBody] RuleEvaluationRequest request,
        CancellationToken cancellationToken = default)
    {
        // The null-conditional also catches a missing body, so both a null request and an empty
        // rule dictionary are rejected before anything is logged or evaluated.
        if (request?.Rules == null || request.Rules.Count == 0)
        {
            return BadRequest(Text(ApiTexts.RulesEmpty));
        }

        _logger.LogInformation(
            "Evaluating {RuleCount} rules with {InputCount} inputs",
            request.Rules.Count, request.Inputs?.Count ?? 0);

        // The inputs arrive as JsonElement; ConvertJsonElement turns them into plain values for the engine's
        // arithmetic and comparisons.
        var inputs = ConvertJsonElements(request.Inputs ?? new Dictionary<string, object>());

        var result = await _ruleEngine.EvaluateAsync(request.Rules, inputs, cancellationToken);

        // A failed evaluation does not change the HTTP status; the errors are only logged here and
        // travel to the caller inside the result.
        if (!result.IsSuccess)
        {
            _logger.LogWarning("Rule evaluation completed with {ErrorCount} errors", result.Errors.Count);
        }

        return Ok(result);
    }

    /// <summary>
    /// Builds a new dictionary rather than changing the request's one. Keys are copied as they are
    /// and only top-level values are converted, so values inside JSON objects or arrays stay as
    /// JsonElement.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, object?> ConvertJsonElements(
        System.Collections.Generic.Dictionary<string, object?> inputs)
    {
        var result = new System.Collections.Generic.Dictionary<string, object?>();
        foreach (var input in inputs)
        {
            result[input.Key] = ConvertJsonElement(input.Value);
        }
        return result;
    }

    /// <summary>
    /// Whole numbers that fit in Int64 become long and all other numbers become double, so 3
    /// becomes 3L, while 2.5 or 1e20 become double. Objects, arrays and undefined elements are
    /// returned as the original JsonElement.
    /// </summary>
    private object? ConvertJsonElement(object? value)
    {
        if (value is System.Text.Json.JsonElement element)
        {
            return element.ValueKind switch
            {
                System.Text.Json.JsonValueKind.Number =>
                    element.TryGetInt64(out var l) ? (object)l : element.GetDouble(),
                System.Text.Json.JsonValueKind.String => element.GetString(),
                System.Text.Json.JsonValueKind.True => true,
                System.Text.Json.JsonValueKind.False => false,
                System.Text.Json.JsonValueKind.Null => null,
                _ => value
            };
        }
        // Values that are not JsonElement, including null, pass through unchanged.
        return value;
    }

    /// <summary>
    /// Uses a record 'with' expression, so the caller's result is not modified. The cast needs
    /// Results to actually be a Dictionary at runtime; any other dictionary type throws
    /// InvalidCastException here.
    /// </summary>
    private RuleEvaluationResult ConvertJsonElementsInResult(RuleEvaluationResult result)
    {
        return result with { Results = ConvertJsonElements((System.Collections.Generic.Dictionary<string, object?>)result.Results) };
    }

    /// <summary>
    /// Re-evaluate rules based on the previous results and the inputs that have changed.
    /// </summary>
    [HttpPost("evaluate/incremental")]
    [ProducesResponseType(typeof(RuleEvaluationResult), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<RuleEvaluationResult>> EvaluateIncremental(
        [FromBody] IncrementalEvaluationRequest request,
        CancellationToken cancellationToken = default)
    {
        // The checks run in order: rules, then previous results, then changed inputs. Only the
        // first failing check is reported.
        if (request?.Rules == null || request.Rules.Count == 0)
        {
            return BadRequest(Text(ApiTexts.RulesEmpty));
        }

        if (request.PreviousResults == null)
        {
            return BadRequest(Text(ApiTexts.PreviousResultsRequired));
        }

        if (request.ChangedInputs == null || request.ChangedInputs.Count == 0)
        {
            return BadRequest(Text(ApiTexts.ChangedInputsEmpty));
        }

        _logger.LogInformation(
            "Incremental evaluation: {RuleCount} rules, {ChangedCount} changed inputs",
            request.Rules.Count, request.ChangedInputs.Count);

        // Both the changed inputs and the earlier results are converted, so the engine compares
        // plain values on both sides instead of a mix of JsonElement and plain values.
        var changedInputs = ConvertJsonElements(request.ChangedInputs);
        var previousResults = ConvertJsonElementsInResult(request.PreviousResults);

        var result = await _ruleEngine.EvaluateIncrementalAsync(
            request.Rules, previousResults, changedInputs, cancellationToken);

        if (!result.IsSuccess)
        {
            _logger.LogWarning("Incremental evaluation completed with {ErrorCount} errors", result.Errors.Count);
        }

        return Ok(result);
    }

    /// <summary>
    /// Clear the rule engine cache.
    /// </summary>
    [HttpPost("cache/clear")]
    [ProducesResponseType(204)]
    public IActionResult ClearCache()
    {
        _logger.LogInformation("Clearing rule engine cache");
        // Runs synchronously and returns 204 with no body; the next evaluation starts without any
        // cached state.
        _ruleEngine.ClearCache();
        return NoContent();
    }
}

/// <summary>
/// Request to evaluate rules.
/// </summary>
public record RuleEvaluationRequest
{
    /// <summary>
    /// Dictionary of rule names to formulas.
    /// </summary>
    public required Dictionary<string, string> Rules { get; init; }

    /// <summary>
    /// Dictionary of input values.
    /// </summary>
    public Dictionary<string, object>? Inputs { get; init; }
}

/// <summary>
/// Request for incremental evaluation.
/// </summary>
public record IncrementalEvaluationRequest
{
    /// <summary>
    /// Dictionary of rule names to formulas.
    /// </summary>
    public required Dictionary<string, string> Rules { get; init; }

    /// <summary>
    /// Previous evaluation results.
    /// </summary>
    public required RuleEvaluationResult PreviousResults { get; init; }

    /// <summary>
    /// Inputs that have changed.
    /// </summary>
    public required Dictionary<string, object> ChangedInputs { get; init; }
}
