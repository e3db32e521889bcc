namespace SyviRa.Rules;

/// <summary>
/// Result of evaluating rules
/// </summary>
public record RuleEvaluationResult
{
    public required Dictionary<string, object> Results { get; init; }
    public required List<string> EvaluationOrder { get; init; }
    public required List<RuleError> Errors { get; init; }

    /// <summary>
    /// Success means no errors were recorded; Results may still hold partial values.
    /// </summary>
    public bool IsSuccess => Errors.Count == 0;
}

/// <summary>
/// Error encountered during rule evaluation
/// </summary>
public record RuleError
{
    public required string VariableName { get; init; }
    public required string Message { get; init; }
    public required string ErrorType { get; init; }
    /// <summary>
    /// Set only for compilation errors from a full evaluation.
    /// </summary>
    public string? Location { get; init; }
}
