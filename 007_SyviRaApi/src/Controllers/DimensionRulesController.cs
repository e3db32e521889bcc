/*
 * Admin-only HTTP endpoints that manage per-project expressions attached to captured dimensions
 * and test them with the rule engine. GET joins each of the project's dimensions with its rule, if
 * one exists. PUT creates or replaces one dimension's expression. POST test builds a variable
 * context from request overrides or parsed defaults and evaluates every non-null expression under
 * the key __dim_{alias}. It then writes each outcome back onto its rule and returns the results
 * keyed by the plain alias. Because the outcome is stored in LastTestResult and LastTestedAt,
 * later GET and PUT responses echo the last test run.
 */
using SyviRa.Api.DTOs.Common;
using SyviRa.Api.Localization;
using SyviRa.Core.Entities;
using SyviRa.Infrastructure.Data;
using SyviRa.Rules;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;

namespace SyviRa.Api.Controllers;

/// <summary>
/// Every action requires the Admin role, and the route accepts only a GUID projectId, so a
/// malformed id never reaches the actions.
/// </summary>
[ApiController]
[Route("api/projects/{projectId:guid}/dimension-rules")]
[Produces("application/json")]
[Authorize(Roles = "Admin")]
public class DimensionRulesController : LocalizedControllerBase
{
    private readonly AppDbContext _db;
    private readonly IRuleEngine  _ruleEngine;
    private readonly ILogger<DimensionRulesController> _logger;

    public DimensionRulesController(
        AppDbContext db,
        IRuleEngine  ruleEngine,
        ILogger<DimensionRulesController> logger)
    {
        _db = db; _ruleEngine = ruleEngine; _logger = logger;
    }

    /// <summary>
    /// Falls back to an empty string when the NameIdentifier claim is absent, so UpdatedBy is never
    /// null.
    /// </summary>
    private string UserId =>
        User.FindFirstValue(ClaimTypes.NameIdentifier) ?? string.Empty;

    // ── GET /api/projects/{projectId}/dimension-rules ─────────────────────────

    /// <summary>
    /// Returns all captured dimensions for the project, with their rule (if any).
    /// Alphabetical list of dimensions grouped by model.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(ApiResponse<List<DimensionRuleDto>>), 200)]
    public async Task<ActionResult<ApiResponse<List<DimensionRuleDto>>>> GetRules(Guid projectId)
    {
        // Checking the project first makes an unknown id return 404 instead of an empty list.
        if (!await _db.Projects.AnyAsync(p => p.Id == projectId))
            return NotFound(ApiResponse<List<DimensionRuleDto>>.ErrorResult(
                Text(ApiTexts.ProjectNotFound)));

        var dimensions = await _db.CapturedDimensions
            .Include(d => d.CapturedModel)
            .Where(d => d.CapturedModel.ProjectId == projectId)
            .AsNoTracking()
            .ToListAsync();

        // Keying by CapturedDimensionId expects at most one rule per dimension in the project,
        // because ToDictionaryAsync throws on a duplicate key.
        var rules = await _db.DimensionRules
            .Where(r => r.ProjectId == projectId)
            .AsNoTracking()
            .ToDictionaryAsync(r => r.CapturedDimensionId);

        // Sorting runs in memory after projection, by model display name and then by alias, so
        // dimensions of the same model stay together.
        var result = dimensions
            .Select(d =>
            {
                // When a dimension has no rule, TryGetValue leaves rule null and every rule field
                // in the DTO becomes null.
                rules.TryGetValue(d.Id, out var rule);
                return new DimensionRuleDto
                {
                    DimensionId       = d.Id,
                    ModelDisplayName  = d.CapturedModel?.DisplayName ?? string.Empty,
                    Alias             = d.Alias,
                    SwName            = d.SwName,
                    DefaultValue      = d.DefaultValue,
                    Unit              = d.Unit,
                    RuleId            = rule?.Id,
                    Expression        = rule?.Expression,
                    LastTestResult    = rule?.LastTestResult,
                    LastTestedAt      = rule?.LastTestedAt
                };
            })
            .OrderBy(r => r.ModelDisplayName)
            .ThenBy(r => r.Alias)
            .ToList();

        return Ok(ApiResponse<List<DimensionRuleDto>>.SuccessResult(result));
    }

    // ── PUT /api/projects/{projectId}/dimension-rules/{dimensionId} ───────────

    /// <summary>
    /// Create or update the rule for a specific captured dimension.
    /// Upsert by (projectId, capturedDimensionId).
    /// Passing null or empty expression clears the rule's expression.
    /// </summary>
    [HttpPut("{dimensionId:guid}")]
    [ProducesResponseType(typeof(ApiResponse<DimensionRuleDto>), 200)]
    public async Task<ActionResult<ApiResponse<DimensionRuleDto>>> UpsertRule(
        Guid projectId,
        Guid dimensionId,
        [FromBody] UpsertDimensionRuleRequest request)
    {
        // Verify dimension belongs to this project
        var dimension = await _db.CapturedDimensions
            .Include(d => d.CapturedModel)
            .FirstOrDefaultAsync(d =>
                d.Id == dimensionId &&
                d.CapturedModel.ProjectId == projectId);

        // A single 404 covers both a dimension that does not exist and one that belongs to another
        // project's model.
        if (dimension is null)
            return NotFound(ApiResponse<DimensionRuleDto>.ErrorResult(
                Text(ApiTexts.DimensionNotInProject)));

        var rule = await _db.DimensionRules
            .FirstOrDefaultAsync(r =>
                r.ProjectId == projectId && r.CapturedDimensionId == dimensionId);

        if (rule is null)
        {
            // A new rule starts with no test result; it is tracked once added, so the same
            // SaveChangesAsync below inserts it.
            rule = new DimensionRule
            {
                Id                 = Guid.NewGuid(),
                ProjectId          = projectId,
                CapturedDimensionId = dimensionId,
                UpdatedBy          = UserId
            };
            _db.DimensionRules.Add(rule);
        }

        // Whitespace-only input becomes null, and other input is trimmed, so "  W*2 " is stored as
        // "W*2". The previous LastTestResult is kept even when the expression changes.
        rule.Expression = string.IsNullOrWhiteSpace(request.Expression)
            ? null : request.Expression.Trim();
        rule.UpdatedBy  = UserId;

        // One save either inserts the new rule or updates the tracked existing one.
        await _db.SaveChangesAsync();

        _logger.LogInformation(
            "DimensionRule upserted for dimension {DimId} in project {ProjectId}",
            dimensionId, projectId);

        return Ok(ApiResponse<DimensionRuleDto>.SuccessResult(new DimensionRuleDto
        {
            DimensionId      = dimension.Id,
            ModelDisplayName = dimension.CapturedModel?.DisplayName ?? string.Empty,
            Alias            = dimension.Alias,
            SwName           = dimension.SwName,
            DefaultValue     = dimension.DefaultValue,
            Unit             = dimension.Unit,
            RuleId           = rule.Id,
            Expression       = rule.Expression,
            LastTestResult   = rule.LastTestResult,
            LastTestedAt     = rule.LastTestedAt
        }));
    }

    // ── POST /api/projects/{projectId}/dimension-rules/test ───────────────────

    /// <summary>
    /// Evaluates all saved rules against a set of variable values.
    /// If no variable values are provided, uses the default values of project variables.
    /// Results are persisted on each DimensionRule (LastTestResult / LastTestedAt).
    /// </summary>
    [HttpPost("test")]
    [ProducesResponseType(typeof(ApiResponse<TestRulesResult>), 200)]
    public async Task<ActionResult<ApiResponse<TestRulesResult>>> TestRules(
        Guid projectId,
        [FromBody] TestRulesRequest? request = null)
    {
        if (!await _db.Projects.AnyAsync(p => p.Id == projectId))
            return NotFound(ApiResponse<TestRulesResult>.ErrorResult(
                Text(ApiTexts.ProjectNotFound)));

        // Build context from request overrides or project variable defaults
        var variables = await _db.Variables
            .Where(v => v.ProjectId == projectId)
            .AsNoTracking()
            .ToListAsync();

        // Only the project's own variables enter the context, so an override whose name matches no
        // variable is ignored.
        var context = new Dictionary<string, object?>();
        foreach (var v in variables)
        {
            object? raw = request?.VariableOverrides?.GetValueOrDefault(v.Name);
            // A missing or null override falls through ?? to the parsed default. The enum name
            // from Type.ToString() selects the parser in ParseDefaultValue.
            context[v.Name] = raw ?? ParseDefaultValue(v.DefaultValue, v.Type.ToString());
        }

        // Load all rules for this project with dimension info
        var rules = await _db.DimensionRules
            .Include(r => r.CapturedDimension)
            .Where(r => r.ProjectId == projectId && r.Expression != null)
            .ToListAsync();

        // With no expressions to run, the action returns empty collections and writes nothing to
        // the database.
        if (rules.Count == 0)
            return Ok(ApiResponse<TestRulesResult>.SuccessResult(new TestRulesResult
            {
                Results         = new Dictionary<string, string>(),
                Errors          = new List<RuleTestError>(),
                EvaluationOrder = new List<string>()
            }));

        // Build rule dictionary keyed by __dim_{alias} (the placeholder convention)
        var ruleDict = rules.ToDictionary(
            r => $"__dim_{r.CapturedDimension.Alias}",
            r => r.Expression!);

        // The engine's Results, Errors and EvaluationOrder all use the same __dim_ keys that the
        // loop below looks up.
        var evalResult = await _ruleEngine.EvaluateAsync(ruleDict, context);

        // Persist results back to each rule
        var now = DateTime.UtcNow;
        // All rules share one timestamp. A computed value is stored through ToString, so 12.5
        // becomes "12.5". A matching error is stored as "ERROR: " plus its message. A key that
        // appears in neither Results nor Errors leaves the result null.
        foreach (var r in rules)
        {
            var key = $"__dim_{r.CapturedDimension.Alias}";
            if (evalResult.Results.TryGetValue(key, out var computed))
            {
                r.LastTestResult = computed?.ToString();
                r.LastTestedAt   = now;
            }
            else
            {
                var err = evalResult.Errors.FirstOrDefault(e => e.VariableName == key);
                r.LastTestResult = err is not null ? $"ERROR: {err.Message}" : null;
                r.LastTestedAt   = now;
            }
        }

        // The rules were loaded with tracking, so this saves every LastTestResult and LastTestedAt
        // change from the loop.
        await _db.SaveChangesAsync();

        // Map results back: alias → value (strip the __dim_ prefix for human display)
        var aliasResults = rules.ToDictionary(
            r => r.CapturedDimension.Alias,
            r => r.LastTestResult ?? string.Empty);

        // Results hold the stored strings, so failures appear there as "ERROR: …" text and null
        // becomes an empty string. Replace removes every "__dim_" occurrence in a key, not only
        // the prefix.
        return Ok(ApiResponse<TestRulesResult>.SuccessResult(new TestRulesResult
        {
            Results = aliasResults,
            Errors  = evalResult.Errors.Select(e => new RuleTestError
            {
                Alias   = e.VariableName.Replace("__dim_", ""),
                Message = e.Message
            }).ToList(),
            EvaluationOrder = evalResult.EvaluationOrder
                .Select(k => k.Replace("__dim_", ""))
                .ToList()
        }));
    }

    // ── Helpers ───────────────────────────────────────────────────────────────

    private static object? ParseDefaultValue(string? raw, string typeName)
    {
        // A missing default gives a null context value rather than a parse attempt.
        if (raw is null) return null;
        // "Decimal" is parsed as a double using the invariant culture and NumberStyles.Any, so
        // "1,000.5" gives 1000.5, while "Int" uses int.TryParse's default culture. Text that fails
        // to parse becomes null, for example "abc" for Int. Any other type name passes the raw
        // string through unchanged.
        return typeName switch
        {
            "Int"     => int.TryParse(raw, out var i) ? (object)i : null,
            "Decimal" => double.TryParse(raw, System.Globalization.NumberStyles.Any,
                             System.Globalization.CultureInfo.InvariantCulture, out var d) ? (object)d : null,
            "Bool"    => bool.TryParse(raw, out var b) ? (object)b : null,
            _         => raw
        };
    }
}
