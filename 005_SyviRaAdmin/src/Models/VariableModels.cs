namespace SyviRa.Admin.Models;

/// <summary>
/// A project variable. Type is the API's VariableType as its number (0 String, 1 Int, 2 Decimal,
/// 3 Bool, 4 DateTime, 5 List); TypeName carries its name.
/// </summary>
public sealed class VariableDto
{
    public Guid Id { get; set; }
    public Guid ProjectId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int Type { get; set; }
    public string TypeName { get; set; } = string.Empty;
    public string? DefaultValue { get; set; }
    public string? Expression { get; set; }
    public bool IsReadOnly { get; set; }
    public bool IsRequired { get; set; }
    public int EvaluationOrder { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public sealed class CreateVariableRequest
{
    public string Name { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int Type { get; set; }
    public string? DefaultValue { get; set; }
    public string? Expression { get; set; }
    public bool IsRequired { get; set; }
    public int EvaluationOrder { get; set; }
}

public sealed class UpdateVariableRequest
{
    public string Label { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int Type { get; set; }
    public string? DefaultValue { get; set; }
    public string? Expression { get; set; }
    public bool IsRequired { get; set; }
    public int EvaluationOrder { get; set; }
    /// <summary>
    /// The last update the client knows of, so the API can refuse a concurrent edit.
    /// </summary>
    public DateTime? ExpectedUpdatedAt { get; set; }
}

/// <summary>
/// Rule names with their formulas, and the input values to evaluate them with.
/// </summary>
public sealed class RuleEvaluationRequest
{
    public Dictionary<string, string> Rules { get; set; } = new();
    public Dictionary<string, object>? Inputs { get; set; }
}

public sealed class RuleEvaluationResult
{
    public Dictionary<string, object> Results { get; set; } = new();
    public List<string> EvaluationOrder { get; set; } = new();
    public List<RuleEvaluationError> Errors { get; set; } = new();
    /// <summary>
    /// True when no error was recorded; Results may still hold partial values otherwise.
    /// </summary>
    public bool IsSuccess { get; set; }
}

public sealed class RuleEvaluationError
{
    public string VariableName { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string ErrorType { get; set; } = string.Empty;
    public string? Location { get; set; }
}
