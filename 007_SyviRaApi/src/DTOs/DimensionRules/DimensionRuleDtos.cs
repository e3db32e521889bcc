namespace SyviRa.Api.Controllers;

/// <summary>
/// One captured dimension with its rule; the rule fields are null while it has none.
/// </summary>
public class DimensionRuleDto
{
    public Guid DimensionId { get; set; }
    public string ModelDisplayName { get; set; } = string.Empty;
    public string Alias { get; set; } = string.Empty;
    public string SwName { get; set; } = string.Empty;
    public double DefaultValue { get; set; }
    public string Unit { get; set; } = "mm";
    public Guid? RuleId { get; set; }
    public string? Expression { get; set; }
    public string? LastTestResult { get; set; }
    public DateTime? LastTestedAt { get; set; }
}

public class UpsertDimensionRuleRequest
{
    public string? Expression { get; set; }
}

public class TestRulesRequest
{
    public Dictionary<string, object>? VariableOverrides { get; set; }
}

public class TestRulesResult
{
    public Dictionary<string, string> Results { get; set; } = new();
    public List<RuleTestError> Errors { get; set; } = new();
    public List<string> EvaluationOrder { get; set; } = new();
}

public class RuleTestError
{
    public string Alias { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
}
